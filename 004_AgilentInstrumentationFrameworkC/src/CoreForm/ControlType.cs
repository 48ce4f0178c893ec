namespace Agilent.Instrumentation.Framework.Core.CoreForm
{
    /// <summary>
    /// What CoreForm last brought up: a form in a container, a dialog or a message box.
    /// </summary>
    public enum ControlType
    {
        Form,
        Dialog,
        MsgBox
    }
}
