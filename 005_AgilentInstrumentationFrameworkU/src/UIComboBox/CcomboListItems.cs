namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// One entry of the combo list given in the dialog file.
    /// </summary>
    public class CcomboListItems
    {
        private Cpicture m_Picture = null;
        private string m_Text = string.Empty;
        private string m_Subtext = string.Empty;

        public Cpicture Picture
        {
            get { return m_Picture; }
            set { m_Picture = value; }
        }

        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public string Subtext
        {
            get { return m_Subtext; }
            set { m_Subtext = value; }
        }
    }
}
