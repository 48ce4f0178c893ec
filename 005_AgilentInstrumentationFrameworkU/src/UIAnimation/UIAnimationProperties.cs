using System.Xml;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.UI.UILayer;

namespace Agilent.Instrumentation.Framework.UI.UIAnimation
{
    /// <summary>
    /// A layer whose &lt;bgitem&gt; pictures are the frames, shown in turn every
    /// "animation.interval" milliseconds (100 when absent).
    /// </summary>
    public class UIAnimationProperties : UILayerProperties
    {
        private int m_Interval = 100;

        public int Interval
        {
            get { return m_Interval; }
        }

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            // An empty value keeps 100. int.Parse throws on text that is not a number. UIAnimation
            // raises 0 or less to 1.
            string value = CXML.GetAttributeData(node, "animation.interval");
            if (value != "")
            {
                m_Interval = int.Parse(value);
            }
        }

        protected override Agilent.Instrumentation.Framework.UI.UILayer.UILayer CreateLayer()
        {
            return new UIAnimation(this);
        }
    }
}
