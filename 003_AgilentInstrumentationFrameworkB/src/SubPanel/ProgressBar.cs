/*
 * Shows a wait panel with a title and an animation. OnLoad maps both controls and disables the
 * animation. OnContainerVisible then sets the title from the first parameter, or Please Wait...
 * when none is given, and shows and enables the animation only while the container is visible.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    using System;
    using Agilent.Instrumentation.Framework.Core.App;
    using Agilent.Instrumentation.Framework.UI.UIAnimation;
    using Agilent.Instrumentation.Framework.UI.UIButton;
    using Agilent.Instrumentation.Framework.UI.UILayer;

    class ProgressBar : AppBase
    {
        const string DEFAULT_TEXT = "Please Wait...";

        private UIAnimation progressCirle = null;
        private UILayer m_title = null;

        /// <summary>
        /// On Container Visible.
        /// </summary>
        /// <param name="Visible">Visible</param>
        /// <param name="objParams">Object parameter</param>
        public override void OnContainerVisible(bool Visible, params object[] objParams)
        {
            // A non-string first parameter makes the cast throw. m_title must already be set by
            // OnLoad.
            if (objParams != null && objParams.Length > 0)
            {
                m_title.MainText = (string)objParams[0];
            }
            else
            {
                m_title.MainText = DEFAULT_TEXT;
            }


            // Visibility and enabled state are set together, so a hidden animation is also
            // disabled.
            if (Visible)
            {
                if (null != progressCirle)
                {
                    progressCirle.UIVisible = true;
                    progressCirle.UIEnabled = true;
                }
            }
            else
            {
                if (null != progressCirle)
                {
                    progressCirle.UIVisible = false;
                    progressCirle.UIEnabled = false;
                }
            }

            base.OnContainerVisible(Visible); 
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnRecall_FromHistory(params object[] args)
        {
            base.OnRecall_FromHistory(args);
        }

        public override void OnLoad()
        {
            // variable Mapping
            // Make a map to control
            m_title = (UILayer)base.colControls["Title"]; 
            progressCirle = (UIAnimation)base.colControls["Circle"];
            // The animation stays disabled until the container is first shown.
            progressCirle.UIEnabled = false;
            base.OnLoad();
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }
    }
}
