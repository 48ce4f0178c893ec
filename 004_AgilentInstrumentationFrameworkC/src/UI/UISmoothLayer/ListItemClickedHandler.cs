namespace Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer
{
    /// <summary>
    /// Raised by SmoothListbox when an item is clicked, with the item and whether it is now
    /// selected.
    /// </summary>
    public delegate void ListItemClickedHandler(object sender, System.Windows.Forms.Control listItem, bool isSelected);
}
