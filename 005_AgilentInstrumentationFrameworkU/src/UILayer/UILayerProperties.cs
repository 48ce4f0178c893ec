/*
 * Builds one layer control from the settings the core title layer reads, and manages its life.
 * Load makes it lazily through the overridable CreateLayer, applies the shared settings and
 * registers events, then returns the same instance on later calls. Reload or Unload clears it so
 * the next Load builds a new one.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;

namespace Agilent.Instrumentation.Framework.UI.UILayer
{
    using Control = System.Windows.Forms.Control;

    /// <summary>
    /// Settings of a layer as the core title layer reads them: &lt;border/&gt;, &lt;fill/&gt;,
    /// &lt;text/&gt; elements and &lt;background imagepath=""&gt;&lt;bgitem/&gt;&lt;/background&gt;.
    /// Buttons, labels and animations are layers too and build their own control in CreateLayer.
    /// </summary>
    public class UILayerProperties : UITitleLayerProperties
    {
        private UILayer _layer = null;
        private bool _cLoaded = false;

        public UILayerProperties()
        {
        }

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
        }

        /// <summary>
        /// Buttons, labels and animations override this to return their own layer type. Load calls
        /// it at most once per load cycle.
        /// </summary>
        protected virtual UILayer CreateLayer()
        {
            return new UILayer(this);
        }

        public override Control Load()
        {
            if (!_cLoaded)
            {
                _layer = CreateLayer();
                // Runs after construction, so these common values replace any the layer's
                // constructor set.
                UIControlProperties<UILayer>.ApplyCommon(_layer, this);
                InitializeEvent(_layer);
                _cLoaded = true;
            }
            return _layer;
        }

        public override void Reload()
        {
            // Drops the reference without disposing it, so the next Load builds a fresh layer
            // while the old control stays with whoever holds it.
            _cLoaded = false;
            _layer = null;
        }

        public override void Unload()
        {
            try
            {
                // With no layer loaded, the exception from this call goes to
                // HandleException.Process and both fields keep their values.
                _layer.DisposeBase();
                _layer = null;
                _cLoaded = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("Exception: " + GetType().Name + " - Unload() : " + ex.Message);
            }
        }
    }
}
