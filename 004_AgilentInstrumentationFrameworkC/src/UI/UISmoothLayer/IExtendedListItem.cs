using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer
{
    /// <summary>
    /// A list item that SmoothListbox tells about its selection, the pointer on it, a long press
    /// (RightClicked) and its position in the list.
    /// </summary>
    public interface IExtendedListItem
    {
        void SelectedChanged(bool isSelected);
        void SelectedMouseDown(MouseEventArgs e);
        void SelectedMouseMove(MouseEventArgs e);
        void SelectedMouseUp(MouseEventArgs e);
        void RightClicked();
        void PositionChanged(int index);
    }
}
