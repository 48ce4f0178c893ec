namespace Agilent.Instrumentation.Framework.Core.UIImaging
{
    /// <summary>
    /// Pixel format of a loaded image, with the same values as System.Drawing.Imaging.PixelFormat.
    /// </summary>
    public enum PixelFormatID
    {
        PixelFormatUndefined = 0,
        PixelFormat24bppRGB = 0x00021808,
        PixelFormat32bppRGB = 0x00022009,
        PixelFormat32bppARGB = 0x0026200A
    }
}
