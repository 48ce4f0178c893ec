using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Core
{
#if WINCE
    using Microsoft.WindowsCE.Forms;
#endif

    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone = 0,
        BufferDisposalFlagGlobalFree = 1,
        BufferDisposalFlagCoTaskMemFree = 2,
        BufferDisposalFlagUnmapView = 3
    }

}
