using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;

namespace Agilent.Instrumentation.Framework.UI.UILabel
{
    /// <summary>
    /// A layer used for text only.
    /// </summary>
    public class UILabel : Agilent.Instrumentation.Framework.UI.UILayer.UILayer
    {
        public UILabel(UITitleLayerProperties p)
            : base(p)
        {
        }
    }
}
