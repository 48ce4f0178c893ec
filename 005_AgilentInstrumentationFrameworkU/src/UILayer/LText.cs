namespace Agilent.Instrumentation.Framework.UI.UILayer
{
    /// <summary>
    /// One text of a layer: caption, colour, font, alignment and its box. The fields are those of
    /// the core title layer's text, which the layer properties read from the dialog file.
    /// </summary>
    public class LText : Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.LText
    {
    }
}
