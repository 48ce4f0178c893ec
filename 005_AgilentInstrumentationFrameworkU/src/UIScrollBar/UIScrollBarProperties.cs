namespace Agilent.Instrumentation.Framework.UI.UIScrollBar
{
    /// <summary>
    /// Scroll bar settings of a list: a custom bar drawn with an image (VImagePath, under the
    /// application's Images folder) or none.
    /// </summary>
    public class UIScrollBarProperties
    {
        private bool m_CustomBar = false;
        private EScrollType m_Type = EScrollType.None;
        private int m_ItemHeight = 40;
        private string m_VImagePath = string.Empty;

        public bool CustomBar
        {
            get { return m_CustomBar; }
            set { m_CustomBar = value; }
        }

        public EScrollType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public int ItemHeight
        {
            get { return m_ItemHeight; }
            set { m_ItemHeight = value; }
        }

        public string VImagePath
        {
            get { return m_VImagePath; }
            set { m_VImagePath = value; }
        }
    }
}
