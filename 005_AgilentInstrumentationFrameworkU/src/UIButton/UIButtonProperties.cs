using Agilent.Instrumentation.Framework.UI.UILayer;

namespace Agilent.Instrumentation.Framework.UI.UIButton
{
    /// <summary>
    /// A button has the settings of a layer.
    /// </summary>
    public class UIButtonProperties : UILayerProperties
    {
        protected override Agilent.Instrumentation.Framework.UI.UILayer.UILayer CreateLayer()
        {
            return new UIButton(this);
        }
    }
}
