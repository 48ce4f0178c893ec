namespace Agilent.Instrumentation.Framework.UI.UIScrollListBox
{
    /// <summary>
    /// One text of a list row; the first is the main text, the next two the sub texts.
    /// </summary>
    public class LBText
    {
        private string m_ActualText = string.Empty;

        public string ActualText
        {
            get { return m_ActualText; }
            set { m_ActualText = value; }
        }
    }
}
