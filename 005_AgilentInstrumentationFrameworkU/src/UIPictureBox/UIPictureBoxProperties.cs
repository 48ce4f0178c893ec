using System;
using System.Windows.Forms;
using System.Xml;
using Agilent.Instrumentation.Framework.Core;

namespace Agilent.Instrumentation.Framework.UI.UIPictureBox
{
    /// <summary>
    /// Reads "image.path" (under the application folder) and "image.sizemode" (a
    /// PictureBoxSizeMode name).
    /// </summary>
    public class UIPictureBoxProperties : UIControlProperties<UIPictureBox>
    {
        private string m_Path = string.Empty;
        private PictureBoxSizeMode m_SizeMode = PictureBoxSizeMode.Normal;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            m_Path = UIAttributes.GetImagePath(node, "image.path");
            string mode = CXML.GetAttributeData(node, "image.sizemode");
            // An empty value keeps Normal. Parsing ignores case, and a value that is not a
            // PictureBoxSizeMode member throws.
            if (mode != "")
            {
                m_SizeMode = (PictureBoxSizeMode)Enum.Parse(typeof(PictureBoxSizeMode), mode, true);
            }
        }

        protected override UIPictureBox Create()
        {
            // Always a file path, so a configured image is never read from resources.
            UIPictureBox picture = new UIPictureBox(this, m_Path, false);
            picture.SizeMode = m_SizeMode;
            return picture;
        }
    }
}
