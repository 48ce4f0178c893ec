namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    /// <summary>
    /// Values for BlendFunction.
    /// </summary>
    public static class NativeConstants
    {
        /// <summary>
        /// BlendOp value, the only blend operation defined.
        /// </summary>
        public const byte AC_SRC_OVER = 0x00;
        /// <summary>
        /// AlphaFormat flag meaning the source has per-pixel alpha.
        /// </summary>
        public const byte AC_SRC_ALPHA = 0x01;
    }
}
