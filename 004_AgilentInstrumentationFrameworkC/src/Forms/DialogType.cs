namespace Agilent.Instrumentation.Framework.Core.Forms
{
    /// <summary>
    /// Kind of dialog usrDialog/frmDialog builds: a plain form, a text message, a message box form
    /// or a list view.
    /// </summary>
    public enum DialogType
    {
        Normal,
        Message,
        MessageBox,
        ListView
    }
}
