using System.Xml;
using Agilent.Instrumentation.Framework.UI.UIComboBox;
using Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton;

namespace Agilent.Instrumentation.Framework.UI.UIRadioButton
{
    /// <summary>
    /// The settings of a rectangle radio button, with the caption also read as a &lt;label/&gt;
    /// element (as the combo box reads it) into CtrlLabel.
    /// </summary>
    public class UIRadioButtonProperties : UIRectangleRadioButtonProperties
    {
        private Clabel m_CtrlLabel = new Clabel();

        public Clabel CtrlLabel
        {
            get { return m_CtrlLabel; }
        }

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            if (node.SelectSingleNode("label") != null)
            {
                m_CtrlLabel = UIComboBoxProperties.ReadLabel(node.SelectSingleNode("label"));
            }
            if (m_CtrlLabel.Text == string.Empty)
            {
                m_CtrlLabel.Text = Caption;
            }
            Caption = m_CtrlLabel.Text;
        }

        protected override Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton.UIRectangleRadioButton Create()
        {
            return new UIRadioButton(this);
        }
    }
}
