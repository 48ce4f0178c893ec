namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    /// <summary>
    /// How AlphaBlend mixes the source over the destination: BlendOp AC_SRC_OVER, a constant
    /// alpha for the whole source, and AlphaFormat AC_SRC_ALPHA when the source carries
    /// per-pixel (premultiplied) alpha.
    /// </summary>
    public struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
