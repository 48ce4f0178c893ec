using System;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;

namespace Agilent.Instrumentation.Framework.UI
{
    using Control = System.Windows.Forms.Control;

    /// <summary>
    /// Load, Reload and Unload shared by the properties classes of this assembly, after the
    /// pattern of UIMainLayerProperties: the control is built once by Create, given the common
    /// settings and registered with the event broker; Reload forgets it and Unload disposes it.
    /// </summary>
    public abstract class UIControlProperties<T> : UIPropertiesBase where T : UIBase
    {
        private T _control = null;
        private bool _cLoaded = false;

        /// <summary>
        /// Builds the control from the settings read by InitializerThis.
        /// </summary>
        protected abstract T Create();

        public override Control Load()
        {
            if (!_cLoaded)
            {
                _control = Create();
                ApplyCommon(_control, this);
                InitializeEvent(_control);
                _cLoaded = true;
            }
            return _control;
        }

        public override void Reload()
        {
            _cLoaded = false;
            _control = null;
        }

        public override void Unload()
        {
            try
            {
                _control.DisposeBase();
                _control = null;
                _cLoaded = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("Exception: " + GetType().Name + " - Unload() : " + ex.Message);
            }
        }

        /// <summary>
        /// Location, size, name, colour, tab order and visibility, inside one layout pass.
        /// </summary>
        internal static void ApplyCommon(UIBase control, UIPropertiesBase p)
        {
            control.SuspendLayout();
            control.Location = p.Location;
            control.Size = p.Size;
            control.Name = p.Name;
            control.BackColor = p.BackColor;
            control.TabIndex = p.TabIndex;
            control.UIVisible = p.Visible;
            control.ResumeLayout();
        }
    }
}
