/*
 * Shows a confirmation message that the user must acknowledge. OnLoad binds the checkbox, title,
 * text, image and OK button by name, and OnDataFromPreviousForm fills them from a
 * ConfirmationMessage passed as the first parameter. The checkbox state enables or disables OK,
 * and clicking OK closes the dialog with DialogResult.OK. The image is resolved against the
 * selected protocol folder and shown only if that file exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UICheckBox;


namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    /// <summary>
    /// Class for "ConfirmationMessageDialog"
    /// </summary>
    internal class ConfirmationMessageDialog : AppBase
    {
        // Constants
        private const string CHECKBOX = "CheckBox";
        /// <summary>
        /// These are keys into colControls; a name that does not match leaves a null field after
        /// the as casts in OnLoad.
        /// </summary>
        private const string TITLE = "Title";
        private const string TEXT = "Text";
        private const string IMAGE = "Image";
        private const string OK_BUTTON = "OKButton";

        private UICheckBox m_checkBox = null;
        private UILayer m_title = null;
        private UILayer m_text = null;
        private UILayer m_image = null;
        private UIButton m_OKButton = null;

        public override void OnLoad()
        {
            m_checkBox = this.colControls[CHECKBOX] as UICheckBox;
            m_title = this.colControls[TITLE] as UILayer;
            m_text = this.colControls[TEXT] as UILayer;
            m_image = this.colControls[IMAGE] as UILayer;
            m_OKButton = this.colControls[OK_BUTTON] as UIButton;

            //Call the base on load - important!
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            if ((objParams != null) && (objParams.Length > 0))
            {
                // A first item of any other type throws InvalidCastException. Title and Message
                // must be non-null, because Trim is called on both.
                ConfirmationMessage message = (ConfirmationMessage)objParams[0];
                m_title.MainText = message.Title.Trim();
                m_text.MainText = message.Message.Trim();
                // Image is a path relative to the selected protocol folder. When it is null or the
                // file is absent, the image control is left untouched, with no change to its
                // visibility.
                if ((message.Image != null) && (File.Exists(Path.Combine(CoreIntergration.Instance.SelectedProtocolFolderPath, message.Image))))
                {
                    m_image.ImagePath = Path.Combine(CoreIntergration.Instance.SelectedProtocolFolderPath, message.Image);
                    m_image.UIVisible = true;
                }
            }

            // Close the progress dialog
            StaticControl.Instance.CloseProgressDialog();
            
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnDispose()
        {
            // The field is checked and then set to null, so a second OnDispose call does not
            // dispose the image twice.
            if (m_image != null)
            {
                m_image.Dispose();
                m_image = null;
            }
            
            base.OnDispose();
        }

        #region Event Handlers

        [EventSubscription("ConfirmationMessageDialog.CheckBox.StateChanged", typeof(UserInterface))]
        public void CheckBox_StateChanged(object sender, EventArgs e)
        {
            // OK can be clicked only while the box is checked, because each state change copies
            // UIChecked into UIEnabled.
            if (m_checkBox.UIChecked)
            {
                //Enable OK button
                m_OKButton.UIEnabled = true;
            }
            else
            {
                //Disable OK Button
                m_OKButton.UIEnabled = false;
            }
        }

        [EventSubscription("ConfirmationMessageDialog.OKButton.Click", typeof(UserInterface))]
        public void OKButton_OnClick(object sender, EventArgs e)
        {
            CloseDialog(DialogResult.OK);
        }
        #endregion
    }
}
