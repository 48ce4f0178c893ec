using System;
using System.Drawing;

namespace Agilent.Instrumentation.Framework.Core.UIImaging
{
    /// <summary>
    /// An image that draws itself into a device context. dstRect carries left, top, right and
    /// bottom in its X, Y, Width and Height slots, as the layers pass it.
    /// </summary>
    public interface IImage : IDisposable
    {
        uint Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);
        uint GetImageInfo(out ImageInfo info);
    }
}
