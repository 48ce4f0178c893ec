// Stand-in for Microsoft.WindowsCE.Forms.LogFont (.NET Compact Framework): a LOGFONT that
// System.Drawing.Font.FromLogFont can marshal, so the fields keep the native order and sizes.
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Logical font description (LOGFONT). Height is in logical units (negative = character
    /// height); Escapement and Orientation are in tenths of a degree.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class LogFont
    {
        public int Height;
        public int Width;
        public int Escapement;
        public int Orientation;
        public LogFontWeight Weight;
        public byte Italic;
        public byte Underline;
        public byte StrikeOut;
        public byte CharSet;
        public byte OutPrecision;
        public byte ClipPrecision;
        public byte Quality;
        public byte PitchAndFamily;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string FaceName;
    }
}
