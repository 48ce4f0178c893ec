namespace Agilent.Instrumentation.Framework.Core.UI.UIListBoxItem
{
    /// <summary>
    /// How a UIListBoxItem behaves in its list: a check list, a radio list or a plain list view.
    /// </summary>
    public enum ListBoxType
    {
        CheckList,
        RadioList,
        ListView
    }
}
