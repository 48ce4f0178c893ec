// Stand-in for Microsoft.WindowsCE.Forms.LogFontWeight (.NET Compact Framework): LOGFONT weights.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Font weight of a LogFont; DontCare lets the font mapper choose.
    /// </summary>
    public enum LogFontWeight
    {
        DontCare = 0
    }
}
