using Agilent.Instrumentation.Framework.UI.UILayer;

namespace Agilent.Instrumentation.Framework.UI.UILabel
{
    /// <summary>
    /// A label has the settings of a layer.
    /// </summary>
    public class UILabelProperties : UILayerProperties
    {
        protected override Agilent.Instrumentation.Framework.UI.UILayer.UILayer CreateLayer()
        {
            return new UILabel(this);
        }
    }
}
