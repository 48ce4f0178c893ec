/*
 * Displays a configurable message box. OnLoad binds the title, text, icon and three button
 * controls by name, and OnDataFromPreviousForm fills them from a six-item parameter array and
 * picks a button layout. Each click handler then closes the dialog with a DialogResult worked out
 * from the clicked button's caption. The captions therefore carry the result, so InitButton,
 * SetButtonInfo and GetDialogResult must agree on the same strings. The lock flag passed in is
 * copied into ComponentLock after a click, and while it is set the click handlers do nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay.MessageBox
{
    /// <summary>
    /// Class for "DefaultMessageBox"
    /// </summary>
    internal class DefaultMessageBox : AppBase
    {
        /// <summary>
        /// Selects the button layout in InitButton. None, and any value without a case there, hides
        /// all three buttons.
        /// </summary>
        public enum ButtonType
        {
            None = 0,
            OK,
            OKCancel,
            Cancel,
            YesNo,
            YesNoCancel,
            RetryCancel
        }

        private UILayer m_text = null;
        private UILayer m_title = null;
        private UILayer m_icon = null;
        private UIButton m_leftButton = null;
        private UIButton m_middleButton = null;
        private UIButton m_rightButton = null;

        /// <summary>
        /// These are keys into colControls and must match the stored control names; otherwise the
        /// as casts in OnLoad give null fields.
        /// </summary>
        private const string TEXT = "Text";
        private const string TITLE = "Title";
        private const string ICON = "Icon";
        private const string LEFT_BUTTON = "LeftButton";
        private const string MIDDLE_BUTTON = "MiddleButton";
        private const string RIGHT_BUTTON = "RightButton";

        /// <summary>
        /// These are button captions that GetDialogResult also reads back, so changing one of these
        /// strings changes both the text shown and the result a click returns.
        /// </summary>
        private const string OK = "OK";
        private const string CANCEL = "Cancel";
        private const string YES = "Yes";
        private const string NO = "No";
        private const string RETRY = "Retry";

        private bool m_buttonLock = false;
        /// <summary>
        /// Copied into ComponentLock after each click. True stops the click handlers from acting
        /// again; false leaves them active.
        /// </summary>
        public bool ButtonLock
        {
            get 
            {
                return m_buttonLock;
            }
            set
            {
                if (m_buttonLock != value)
                {
                    m_buttonLock = value;
                }
            }
        }

        public override void OnLoad()
        {
            // The as casts give null for a missing or differently typed control. The later writes
            // in OnDataFromPreviousForm and SetButtonInfo would then throw NullReferenceException.
            m_text = this.colControls[TEXT] as UILayer;
            m_title = this.colControls[TITLE] as UILayer;
            m_icon = this.colControls[ICON] as UILayer;
            m_leftButton = this.colControls[LEFT_BUTTON] as UIButton;
            m_middleButton = this.colControls[MIDDLE_BUTTON] as UIButton;
            m_rightButton = this.colControls[RIGHT_BUTTON] as UIButton;
         
            //Call the base on load - important!
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Close the progress dialog
            StaticControl.Instance.CloseProgressDialog();

            // The expected order is text, title, title colour, icon path, ButtonType and lock
            // flag. A call with fewer than six items is skipped by this check, and a wrong
            // type throws InvalidCastException.
            if ((objParams != null) && (objParams.Length >= 6))
            {
                // Text
                m_text.MainText = (string)objParams[0];

                // Title
                m_title.MainText = (string)objParams[1];
                m_title.BackColor = (Color)objParams[2];

                // Icon
                string imagePath = (string)objParams[3];
                // A null or empty path hides the icon explicitly, so an icon set by an earlier
                // call does not stay visible.
                if (!string.IsNullOrEmpty(imagePath))
                {
                    m_icon.ImagePath = imagePath;
                    m_icon.UIVisible = true;
                }
                else
                {
                    m_icon.UIVisible = false;
                }

                // Button
                this.InitButton((ButtonType)objParams[4]);

                // Button lock
                this.ButtonLock = (bool)objParams[5];
            }
           
            //Call the base - important!
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Two-button layouts use the left and right buttons and hide the middle one, while
        /// single-button layouts use only the middle button. For example, YesNoCancel shows Yes, No
        /// and Cancel from left to right.
        /// </summary>
        private void InitButton(ButtonType buttonType)
        {
            switch (buttonType)
            {
                case ButtonType.OKCancel:
                    this.SetButtonInfo(OK, string.Empty, CANCEL, true, false, true);

                    break;
                case ButtonType.YesNo:
                    this.SetButtonInfo(YES, string.Empty, NO, true, false, true);

                    break;
                case ButtonType.YesNoCancel:
                    this.SetButtonInfo(YES, NO, CANCEL, true, true, true);

                    break;
                case ButtonType.Cancel:
                    this.SetButtonInfo(string.Empty, CANCEL, string.Empty, false, true, false);

                    break;
                case ButtonType.RetryCancel:
                    this.SetButtonInfo(RETRY, string.Empty, CANCEL, true, false, true);

                    break;
                case ButtonType.OK:
                    this.SetButtonInfo(string.Empty, OK, string.Empty, false, true, false);

                    break;
                default:
                    this.SetButtonInfo(string.Empty, string.Empty, string.Empty, false, false, false);

                    break;
            }
        }

        /// <summary>
        /// Hidden buttons also get their caption set, which is an empty string in every hidden
        /// case, and GetDialogResult would map that to OK.
        /// </summary>
        private void SetButtonInfo(string leftButtonText, string middleButtonText, string rightButtonText, bool leftButtonVisibility, bool middleButtonVisibility, bool rightButtonVisibility)
        {
            m_leftButton.MainText = leftButtonText;
            m_leftButton.UIVisible = leftButtonVisibility;

            m_middleButton.MainText = middleButtonText;
            m_middleButton.UIVisible = middleButtonVisibility;

            m_rightButton.MainText = rightButtonText;
            m_rightButton.UIVisible = rightButtonVisibility;
        }

        /// <summary>
        /// Any caption not listed, including an empty one, yields OK. In an OKCancel layout the
        /// right button reads Cancel, so clicking it returns DialogResult.Cancel.
        /// </summary>
        private DialogResult GetDialogResult(string buttonText)
        {
            switch (buttonText)
            {
                case YES:
                    return DialogResult.Yes;

                case NO:
                    return DialogResult.No;

                case CANCEL:
                    return DialogResult.Cancel;

                case RETRY:
                    return DialogResult.Retry;

                default: // OK
                    return DialogResult.OK;
            }
        }

        [EventSubscription("DefaultMessageBox.LeftButton.Click", typeof(UserInterface))]
        public void LeftButton_OnClick(object sender, EventArgs e)
        {
            // The click is ignored while ComponentLock is set. After closing, the lock takes the
            // ButtonLock value, so when that flag is true a repeated click does not call
            // CloseDialog again.
            if (!this.ComponentLock)
            {
                this.CloseDialog(this.GetDialogResult(m_leftButton.MainText));
                this.ComponentLock = this.ButtonLock;
            }
        }

        [EventSubscription("DefaultMessageBox.MiddleButton.Click", typeof(UserInterface))]
        public void MiddleButton_OnClick(object sender, EventArgs e)
        {
            // Uses the same guard and lock sequence as the left button, but reads the middle
            // button's caption.
            if (!this.ComponentLock)
            {
                this.CloseDialog(this.GetDialogResult(m_middleButton.MainText));
                this.ComponentLock = this.ButtonLock;
            }
        }

        [EventSubscription("DefaultMessageBox.RightButton.Click", typeof(UserInterface))]
        public void RightButton_OnClick(object sender, EventArgs e)
        {
            // Same as above, using the right button's caption.
            if (!this.ComponentLock)
            {
                this.CloseDialog(this.GetDialogResult(m_rightButton.MainText));
                this.ComponentLock = this.ButtonLock;
            }
        }
    }
}
