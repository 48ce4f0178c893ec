namespace Agilent.Instrumentation.Framework.Core.UI
{
    /// <summary>
    /// Which text box of a layer a text fills: the main caption or one of the two sub texts.
    /// </summary>
    public enum LTextType
    {
        MAIN,
        SUB1,
        SUB2
    }
}
