namespace Agilent.Instrumentation.Framework.Core.Forms
{
    /// <summary>
    /// Buttons a dialog or message box shows. The numbering matches the message box forms, which
    /// receive the value boxed; the other spellings callers use share the value of the set they
    /// stand for.
    /// </summary>
    public enum ButtonType
    {
        None = 0,
        OK,
        OKCancel,
        Cancel,
        YesNo,
        YesNoCancel,
        RetryCancel,

        Ok = OK,
        Okay = OK,
        OKOnly = OK,
        Ok_Only = OK,
        One = OK,
        Accepted = OK,
        CancelAndOK = OKCancel,
        Yes_No = YesNo,
        YESNO = YesNo
    }
}
