using System.Drawing;

namespace Agilent.Instrumentation.Framework.UI.UIScrollListBox
{
    /// <summary>
    /// The picture at the left of a list row: a file path (null or empty for none) and the size
    /// it is drawn at.
    /// </summary>
    public class LBImage
    {
        private string m_Path = null;
        private Size m_Size = new Size(32, 32);

        public string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        public Size Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }
    }
}
