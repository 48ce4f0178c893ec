/*
 * Shows an instruction text passed in by the previous form on the lyrInstruction layer, and closes
 * with DialogResult.OK when the OK button is clicked.
 */
using System;
using System.Linq;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UILayer;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    /// <summary>
    /// Prompt user some type of setup guide in demo of probe prefixation in the Set panel app
    /// </summary>
    class DemoSetupGuide : AppBase
    {
        #region AppBase Override methods
        /// <summary>
        /// Get the instruction text from the previous form.
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Only the first parameter is read, and it must be a string; without parameters the
            // layer keeps whatever text it already had.
            if (objParams != null && objParams.Length > 0)
            {
                string instruction = (string)objParams[0];
                UILayer textMessage = (UILayer) base.colControls["lyrInstruction"];
                textMessage.MainText = instruction;
            }

            base.OnDataFromPreviousForm(objParams);
        }

        #endregion AppBase Override methods

        #region UIEvent Handlers

        [EventSubscription("DemoSetupGuide.btnOK.Click", typeof(UserInterface))]
        public void OK_OnClick(object sender, EventArgs e)
        {
            try
            {
                 this.CloseDialog(DialogResult.OK);
            }
            catch (Exception ex)
            {
                // Any exception from closing is passed to HandleException.Process with the event
                // name as context, so it does not escape the click handler.
                HandleException.Process("DemoSetupGuide.btnOK.Click", ex);
            }
        }
        #endregion
    }
}
