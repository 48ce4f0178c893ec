/*
 * Runs a demo page for the instrument. When the page receives data from the previous form, it
 * turns the chiller on in the background and then polls the chiller temperature every five
 * seconds. Each demo button (chiller toggle, UV, shaker and magnet, lid, pipetting, barcode scan,
 * mixing, auto teaching) runs its hardware sequence on its own worker thread. Click handlers run
 * on the UI thread: they set ComponentLock, disable every button, then start the worker. Workers
 * reach controls only through Invoke on the title layer. Each finishes either through
 * UpdateControlsAfterOperation, which re-enables the buttons, or through RequestClosingPage, which
 * leaves only Close and Setup Guide usable. Closing stops the polling, turns the chiller off,
 * restores the status light, unlocks the door and loads the CanTest form.
 */
using System;
using System.Threading;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.UI.UIComboBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIPictureBox;
using Agilent.Instrumentation.Framework.UI.UIProgressBar;
using Agilent.Instrumentation.Framework.UI.UIRadioButton;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using InstrumentStatus = Agilent.Instrumentation.Framework.Bluejay.Bar.InstrumentStatus;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.SelfTests;
using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;
using MessageBoxButtons = Agilent.Instrumentation.Framework.Core.Forms.ButtonType;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings {

    /// <summary>
    /// A page class driven by the AppBase lifecycle (OnLoad, OnDataFromPreviousForm, OnDispose) and
    /// by click topics delivered through EventSubscriptionAttribute. Hardware work never runs in
    /// the handlers themselves; it runs on threads started per click, so the UI thread stays free
    /// to run the Invoke calls those threads make.
    /// </summary>
    internal class Demo : AppBase {

        #region Fields ------------------------------------

        /// <summary>
        /// The control fields stay null until OnLoad resolves them by key from colControls. Every
        /// other method dereferences them without a null check, so nothing may run before OnLoad.
        /// </summary>
        private UILayer m_lyrTitle = null;
        private UIButton m_btnSetupGuide = null;
        private UIButton m_btnChiller = null;
        private UIButton m_btnUV = null;
        private UIButton m_btnHSM = null;
        private UIButton m_btnPCR = null;
        private UIButton m_btnGantryPipette = null;
        private UIButton m_btnGantryBarcodeScanner = null;
        private UIButton m_btnMixing = null;
        private UIButton m_btnAutoTeaching = null;
        private UIButton m_btnClose = null;
        /// <summary>
        /// Shows progress text during an operation. ShowDemoDescription makes it visible;
        /// UpdateControlsAfterOperation, RequestClosingPage and TeachAndVerify hide it again.
        /// </summary>
        private UILayer m_lyrDemoDescription = null;
        /// <summary>
        /// Made visible once PerformChillerOn finishes its prompt. PerformChillerTemperature
        /// rewrites its text on each poll, and Close_OnClick hides it.
        /// </summary>
        private UILayer m_lyrChillerTemperature = null;

        /// <summary>
        /// Chiller state as last reported by the hardware calls. PerformChillerOn stores the
        /// TurnOnChiller result here, and PerformChiller changes it only when a toggle call
        /// succeeds. PerformFormLoadingSetup stores the negated TurnOffChiller result, so true
        /// still means "on" after a failed turn-off. The chiller button label is derived from this
        /// value.
        /// </summary>
        private bool m_isChillerOn = false;
        /// <summary>
        /// Loop condition of the polling thread, shared across threads. It starts true, and only
        /// Close_OnClick sets it false. The loop checks it before each read, so polling stops
        /// within one five-second sleep after the close click.
        /// </summary>
        private bool m_isUpdateChillerTemperature = true;
        /// <summary>
        /// Created together with the page with the argument true. It is used only by the auto
        /// teaching worker and TeachAndVerify, which bracket their work with InitAutoTeachSettings
        /// and DeInitAutoTeachSettings.
        /// </summary>
        private AutoTeachingSelfTest m_autoTeaching = new AutoTeachingSelfTest(true);

        /// <summary>
        /// Passed as the single parameter when the DemoSetupGuide dialog is loaded.
        /// </summary>
        private const string DEMO_SETUP_INSTRUCTION = "Click OK to close this dialog.";
        /// <summary>
        /// Shown by RequestClosingPage when a door lock or hardware initialization reports failure,
        /// as opposed to an exception.
        /// </summary>
        private const string CLOSE_PAGE = "Close the Demo page.";
        /// <summary>
        /// Shown by RequestClosingPage after a worker catches an exception.
        /// </summary>
        private const string ERROR_DETECTED_CLOSE_PAGE = "Error detected. Close the Demo page.";

        #endregion

        #region Overridden Methods ------------------------

        /// <summary>
        /// Each lookup is cast to the expected control type, so a control registered under one of
        /// these keys with a different type throws InvalidCastException here.
        /// </summary>
        public override void OnLoad()
        {
            m_lyrTitle = (UILayer)(base.colControls["lyrTitle"]);
            m_btnSetupGuide = (UIButton)(base.colControls["btnSetupGuide"]);
            m_btnChiller = (UIButton)(base.colControls["btnChiller"]);
            m_btnUV = (UIButton)(base.colControls["btnUV"]);
            m_btnHSM = (UIButton)(base.colControls["btnHSM"]);
            m_btnPCR = (UIButton)(base.colControls["btnPCR"]);
            m_btnGantryPipette = (UIButton)(base.colControls["btnGantryPipette"]);
            m_btnGantryBarcodeScanner = (UIButton)(base.colControls["btnGantryBarcodeScanner"]);
            m_btnMixing = (UIButton)(base.colControls["btnMixing"]);
            m_btnAutoTeaching = (UIButton)(base.colControls["btnAutoTeaching"]);
            m_btnClose = (UIButton)(base.colControls["btnClose"]);
            m_lyrDemoDescription = (UILayer)(base.colControls["lyrDemoDescription"]);
            m_lyrChillerTemperature = (UILayer)(base.colControls["lyrChillerTemperature"]);

            // base.OnLoad runs only after every field is assigned, so any base logic that leads on
            // to handlers in this class finds the controls set.
            base.OnLoad();
        }

        /// <summary>
        /// Entry point after navigation. The page is locked first. The progress dialog and status
        /// bar are handled synchronously; the chiller start-up runs on its own thread, which later
        /// clears the lock and starts temperature polling.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Enable component lock.
            base.ComponentLock = true;
            // Close progress dialog on the previous page.
            StaticControl.Instance.CloseProgressDialog();
            // Disable the status bar.
            StaticControl.Instance.DisableStatusBar();
            // Create thread to turn on Chiller.
            Thread thrTurnOnChiller = new Thread(new ThreadStart(this.PerformChillerOn));
            // Start thread.
            thrTurnOnChiller.Start();
            // The base call runs as soon as the thread has started, without waiting for the
            // chiller. Chiller start-up and the rest of page activation therefore run
            // concurrently.
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Only the reference to the auto teaching object is dropped here; no method is called on
        /// it.
        /// </summary>
        public override void OnDispose()
        {
            //Disposed Auto Teaching 
            if (m_autoTeaching != null)
            {
                m_autoTeaching = null;
            }
            base.OnDispose();
        }
        #endregion

        #region Event Handling ----------------------------

        /// <summary>
        /// Runs on the UI thread and blocks it while the dialog loads. Any exception is routed to
        /// HandleException.Process under a method tag instead of escaping the event broker.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnSetupGuide.Click", typeof(UserInterface))]
        public void SetupGuide_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Show setup instruction.
                base.LoadDialog("DemoSetupGuide", new object[] { DEMO_SETUP_INSTRUCTION });
            }
            catch (Exception ex)
            {
                // The tag names the page and method so the logged exception can be traced back to
                // this handler.
                HandleException.Process("Demo-SetupGuide_OnClick", ex);
            }
        }

        /// <summary>
        /// Reacts to a module exception by first disabling all ten buttons and then re-enabling
        /// only Close and Setup Guide. The eight operation buttons stay disabled until
        /// PerformButtonsEnabling runs again. ComponentLock is left as it was.
        /// </summary>
        [EventSubscriptionAttribute("ModuleExceptionReceived", typeof(UserInterface))]
        public void OnExceptionReceived(object sender, CANDataReceivedEventArgs e)
        {
            // Disable all buttons except Close and Setup Guide.
            this.PerformButtonsDisabling();
            // Enable the Close Button.
            this.m_btnClose.UIEnabled = true;
            // Enable the Setup Guide Button.
            this.m_btnSetupGuide.UIEnabled = true;
        }

        /// <summary>
        /// The eight operation handlers share one pattern. They lock the page, disable every button
        /// while still on the UI thread, start a worker and return at once. The worker later clears
        /// the lock and restores buttons through UpdateControlsAfterOperation or
        /// RequestClosingPage.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnChiller.Click", typeof(UserInterface))]
        public void Chiller_OnClick(object sender, EventArgs e)
        {
            // The lock is set before the buttons are disabled and the worker is started, so the
            // page is locked before any hardware call runs.
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread for turning on chiller.
            Thread thrChiller = new Thread(new ThreadStart(this.PerformChiller));
            // Start thread.
            thrChiller.Start();
        }

        /// <summary>
        /// Starts PerformUV, which holds UV on for five seconds before turning it off.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnUV.Click", typeof(UserInterface))]
        public void UV_OnClick(object sender, EventArgs e)
        {
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread to turn on UV.
            Thread thrUV = new Thread(new ThreadStart(this.PerformUV));
            // Start thread.
            thrUV.Start();
        }

        /// <summary>
        /// Starts PerformHSM, which shakes and then moves the magnet up and back.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnHSM.Click", typeof(UserInterface))]
        public void HSM_OnClick(object sender, EventArgs e)
        {
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread to turn on HSM.
            Thread thrHSM = new Thread(new ThreadStart(this.PerformHSM));
            // Start thread.
            thrHSM.Start();
        }

        /// <summary>
        /// Starts PerformPCR, which closes and then reopens the thermal cycler lid.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnPCR.Click", typeof(UserInterface))]
        public void PCR_OnClick(object sender, EventArgs e)
        {
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread to turn on PCR.
            Thread thrPCR = new Thread(new ThreadStart(this.PerformPCR));
            // Start thread.
            thrPCR.Start();
        }

        /// <summary>
        /// Starts PerformGantryPipette, which picks up a tip, aspirates, dispenses and drops the
        /// tip.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnGantryPipette.Click", typeof(UserInterface))]
        public void GantryPipette_OnClick(object sender, EventArgs e)
        {
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread to turn on Gantry & Pipette.
            Thread thrGantryPipette = new Thread(new ThreadStart(this.PerformGantryPipette));
            // Start thread.
            thrGantryPipette.Start();
        }

        /// <summary>
        /// Starts PerformGantryBarcodeScanner, which parks the gantry, scans and homes it.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnGantryBarcodeScanner.Click", typeof(UserInterface))]
        public void GantryBarcodeScanner_OnClick(object sender, EventArgs e)
        {
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread to turn on Gantry & Barcode Scanner.
            Thread thrGantryBarcodeScanner = new Thread(new ThreadStart(this.PerformGantryBarcodeScanner));
            // Start thread.
            thrGantryBarcodeScanner.Start();
        }

        /// <summary>
        /// Starts PerformMixing, which runs a pipette mix while the shaker is running.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnMixing.Click", typeof(UserInterface))]
        public void Mixing_OnClick(object sender, EventArgs e)
        {
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread to turn on Gantry, Pipette, HSM, & PCR.
            Thread thrMixing = new Thread(new ThreadStart(this.PerformMixing));
            // Start thread.
            thrMixing.Start();
        }

        /// <summary>
        /// Starts PerformAutoTeaching, which teaches two deck stations in turn and prompts the user
        /// between door unlocks.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnAutoTeaching.Click", typeof(UserInterface))]
        public void AutoTeaching_OnClick(object sender, EventArgs e)
        {
            this.ComponentLock = true;

            // Disable all buttons.
            this.PerformButtonsDisabling();
            // Create thread to perform auto teaching.
            Thread thrAutoTeaching = new Thread(new ThreadStart(this.PerformAutoTeaching));
            // Start thread.
            thrAutoTeaching.Start();
        }

        /// <summary>
        /// Unlike the operation handlers, this handler leaves the buttons enabled. It undoes
        /// OnDataFromPreviousForm: the temperature layer is hidden, the status bar is re-enabled,
        /// and polling is told to stop. The chiller turn-off and page change are then handed to
        /// PerformFormLoadingSetup.
        /// </summary>
        [EventSubscriptionAttribute("Demo.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            // The lock stays set until the finally block of PerformFormLoadingSetup clears it,
            // just before the next form loads.
            this.ComponentLock = true;
            //Hide chiller temp layer
            this.m_lyrChillerTemperature.UIVisible = false;
            // Enable the status bar.
            StaticControl.Instance.EnableStatusBar();
            // Ensure that the update chiller temperature thread is stopped.
            this.m_isUpdateChillerTemperature = false;
            // Create thread for closing this page.
            Thread thrDemoSetup = new Thread(new ThreadStart(this.PerformFormLoadingSetup));
            // Start thread.
            thrDemoSetup.Start();
        }

        #endregion

        #region Private Methods ---------------------------

        /// <summary>
        /// Error exit used by the operation workers. On the UI thread it shows the message, clears
        /// the lock, and enables only Close and Setup Guide. The other eight buttons stay as the
        /// click handler left them, disabled, so the user can only read the guide or leave the
        /// page.
        /// </summary>
        private void RequestClosingPage(string message)
        {
            this.m_lyrTitle.Invoke(new Action(() =>
            {
                // The message box is shown inside the Invoke, so its call and the control updates
                // after it run on the UI thread, in that order.
                this.ShowMessageBox(message, MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                this.ComponentLock = false;
                this.m_btnClose.UIEnabled = true;
                this.m_btnSetupGuide.UIEnabled = true;
                this.m_lyrDemoDescription.UIVisible = false;
            }));
        }

        /// <summary>
        /// Normal exit used by the operation workers. Everything runs inside one Invoke, so the
        /// description is hidden, the lock is cleared and the status is read on the UI thread in
        /// that order.
        /// </summary>
        private void UpdateControlsAfterOperation()
        {
            this.m_lyrTitle.Invoke(new Action(() =>
            {
            // Turn off demo description layer.
                this.m_lyrDemoDescription.UIVisible = false;
            // Disable component lock.
                this.ComponentLock = false;
            // Perform buttons enabling if there is no error during the instrument status update.
                if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
                {
                    // If the status is Error, all ten buttons stay disabled as the click handler
                    // left them, and the page offers no button until the status changes and some
                    // later path enables them.
                    PerformButtonsEnabling();
                }
            }));
        }

        /// <summary>
        /// Called from worker threads. It marshals to the UI thread and sets the text before making
        /// the layer visible, so the layer appears with the new text.
        /// </summary>
        private void ShowDemoDescription(string description)
        {
            this.m_lyrTitle.Invoke(new Action(() =>
                                        {
                                            // UISuspendLayout is set true before the text and
                                            // visibility change and false after them, so both
                                            // changes are applied together.
                                            this.m_lyrDemoDescription.UISuspendLayout = true;
                                            this.m_lyrDemoDescription.MainText = description;
                                            this.m_lyrDemoDescription.UIVisible = true;
                                            this.m_lyrDemoDescription.UISuspendLayout = false;
                                        }
                                    ));
        }

        /// <summary>
        /// Sets UIEnabled directly without Invoke. The click handlers call it on the UI thread
        /// before starting their workers, and OnExceptionReceived calls it before re-enabling Close
        /// and Setup Guide.
        /// </summary>
        private void PerformButtonsDisabling()
        {
            // Disable Chiller button.
            this.m_btnChiller.UIEnabled = false;
            // Disable UV button.
            this.m_btnUV.UIEnabled = false;
            // Disable HSM button.
            this.m_btnHSM.UIEnabled = false;
            // Disable PCR button.
            this.m_btnPCR.UIEnabled = false;
            // Disable Gantry & Pipette button.
            this.m_btnGantryPipette.UIEnabled = false;
            // Disable Gantry & Barcode Scanner button.
            this.m_btnGantryBarcodeScanner.UIEnabled = false;
            // Disable Mixing button.
            this.m_btnMixing.UIEnabled = false;
            // Disable Auto Teaching button.
            this.m_btnAutoTeaching.UIEnabled = false;
            // Disable Close button.
            this.m_btnClose.UIEnabled = false;
            // Disable Setup Guide button.
            this.m_btnSetupGuide.UIEnabled = false;
        }

        /// <summary>
        /// Its only caller is UpdateControlsAfterOperation, inside an Invoke, so these direct
        /// UIEnabled writes run on the UI thread.
        /// </summary>
        private void PerformButtonsEnabling()
        {
            // Enable Chiller button.
            this.m_btnChiller.UIEnabled = true;
            // Enable UV button.
            this.m_btnUV.UIEnabled = true;
            // Enable HSM button.
            this.m_btnHSM.UIEnabled = true;
            // Enable PCR button.
            this.m_btnPCR.UIEnabled = true;
            // Enable Gantry & Pipette button.
            this.m_btnGantryPipette.UIEnabled = true;
            // Enable Gantry & Barcode Scanner button.
            this.m_btnGantryBarcodeScanner.UIEnabled = true;
            // Enable Mixing button.
            this.m_btnMixing.UIEnabled = true;
            // Enable Auto Teaching button.
            this.m_btnAutoTeaching.UIEnabled = true;
            // Enable Close button.
            this.m_btnClose.UIEnabled = true;
            // Enable Setup Guide button.
            this.m_btnSetupGuide.UIEnabled = true;
        }

        #region --- Form Loading Setup, Chiller, UV, HSM, PCR, GantryPipette, GantryBarcodeScanner, Mixing & AutoTeaching ---

        /// <summary>
        /// Worker started by OnDataFromPreviousForm. The light is set to white only when the
        /// instrument is not in Error, so an existing error indication is kept. The chiller result
        /// is stored in m_isChillerOn and reported on the UI thread. The temperature polling thread
        /// is started whether or not the chiller came on.
        /// </summary>
        private void PerformChillerOn()
        {
            try
            {
                // Turn on LightBar Light.
                if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
                {
                    // Runs before the chiller call, so the light changes even if TurnOnChiller
                    // later throws.
                    CoreIntergration.Instance.SetLightColor(StatusLightColor.White);
                }

                // Turn on Chiller.
                m_isChillerOn = CoreIntergration.Instance.TurnOnChiller();

                // Update Chiller button text and show alert message according to Chiller state.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // The label offers the opposite action.
                                                // TurnOnChiller returning true gives m_isChillerOn
                                                // true, the label "Off Chiller" and the message
                                                // "Chiller has been turned on."; false gives "On
                                                // Chiller" and "Chiller failed to be turned on."
                                                this.m_btnChiller.MainText = this.m_isChillerOn ? "Off Chiller" : "On Chiller";
                                                String message = this.m_isChillerOn ? "Chiller has been turned on." : "Chiller failed to be turned on.";
                                                this.ShowMessageBox(message, MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                // This is where the lock set in
                                                // OnDataFromPreviousForm is cleared on the normal
                                                // path.
                                                this.ComponentLock = false;
                                                // Show Chiller temperature layer
                                                this.m_lyrChillerTemperature.UIVisible = true;
                                            }
                                        ));

                // Instantiate a thread to get chiller's current temperature when chiller is on.
                Thread thrGetCurrentChillerTemperature = new Thread(new ThreadStart(this.PerformChillerTemperature));
                // Start the thread.
                thrGetCurrentChillerTemperature.Start();
            }
            catch (Exception ex)
            {
                // Any exception from the light, the chiller or the Invoke ends up here. The
                // polling thread is then not started, and the temperature layer stays hidden.
                HandleException.Process("Demo-PerformChillerOn", ex);
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                this.ShowMessageBox("Exception thrown.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                // The lock is cleared on this path too, so an
                                                // exception still returns control of the page to the
                                                // user.
                                                this.ComponentLock = false;
                                            }
                                        ));
            }
        }

        /// <summary>
        /// Polling loop run on its own thread. Each pass reads the temperature, marshals the new
        /// text to the layer, then sleeps five seconds. Clearing m_isUpdateChillerTemperature ends
        /// it at the next check, so a close click is followed by at most one sleep.
        /// </summary>
        private void PerformChillerTemperature()
        {
            try
            {
                // Declared outside the loop and captured by the lambda, so the lambda reads
                // whatever value the variable holds when the Invoke runs it.
                double chillerTemperature = 0;

                // Perform update chiller temperature constantly.
                while (this.m_isUpdateChillerTemperature)
                {
                    // Get current chiller temperature.
                    chillerTemperature = CoreIntergration.Instance.GetCurrentChillerTemp();

                    // Update Chiller temperature text.
                    this.m_lyrTitle.Invoke(new Action(() =>
                                                        {
                                                            // Convert.ToString formats the double with the
                                                            // current culture. A reading of 4.5 shows as
                                                            // "Chiller Temperature: 4.5°C" under a culture that
                                                            // uses a dot as the decimal separator.
                                                            this.m_lyrChillerTemperature.MainText = string.Format("Chiller Temperature: {0}°C", Convert.ToString(chillerTemperature));
                                                        }
                                                    ));

                    // Sleep 5000ms.
                    Thread.Sleep(5000);
                }
            }
            catch (Exception ex)
            {
                // An exception ends polling for good; this method does not restart the loop. The
                // lock is also cleared, which can release a lock set by a click that is still in
                // progress.
                HandleException.Process("Demo-PerformChillerTemperature", ex);
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                this.ShowMessageBox("Exception thrown.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                this.ComponentLock = false;
                                            }
                                        ));
            }
        }

        /// <summary>
        /// Close path started by Close_OnClick. It turns the chiller off, reports the result,
        /// refreshes the status light and unlocks the door. Whatever happens, the finally block
        /// clears the lock and loads the CanTest form, so the page is always left.
        /// </summary>
        private void PerformFormLoadingSetup()
        {
            try
            {
                // Turn off Chiller.
                m_isChillerOn = !CoreIntergration.Instance.TurnOffChiller();

                // Shows operation result as a message box.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // m_isChillerOn holds the negated TurnOffChiller
                                                // result. A false result gives true and "Chiller
                                                // failed to be turned off."; a true result gives
                                                // false and "Chiller has been turned off."
                                                String message = this.m_isChillerOn ? "Chiller failed to be turned off." : "Chiller has been turned off.";
                                                this.ShowMessageBox(message, MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                            }
                                        ));

                // Perform update instrument status to turn on LightBar Light according to modules' status.
                StaticControl.Instance.UpdateStatusLightColor();
                // Perform unlock door.
                StaticControl.Instance.UnLockDoor();
            }
            catch (Exception ex)
            {
                // An exception here skips the light update and door unlock that come later in the
                // try, but the finally block still navigates away.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformFormLoadingSetup");
                this.m_lyrTitle.Invoke(new Action(() =>
                                                {
                                                    this.ShowMessageBox("Error detected.", MessageBoxCaption.None,
                                                                        MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                }
                                                ));
            }
            finally
            {
                // Runs after the try or the catch, so CanTest loads even after an error. It runs
                // on the UI thread because LoadForm and the lock both belong to the page.
                this.m_lyrTitle.Invoke(new Action(() =>
                                                  {
                                                       this.ComponentLock = false;
                                                       this.LoadForm("CanTest", false);
                                                  }
                                                  ));
            }
        }

        /// <summary>
        /// Toggles the chiller based on m_isChillerOn. The flag and button label change only when
        /// the hardware call returns true; a false result leaves both and only shows a message.
        /// Both outcomes then restore the controls. Exceptions are logged and the page asks to be
        /// closed.
        /// </summary>
        private void PerformChiller()
        {
            try
            {
                // Example: after a successful start the flag is true. This branch calls
                // TurnOffChiller; on true the flag becomes false and the label becomes "On
                // Chiller".
                if (m_isChillerOn)
                {
                    // Turn off Chiller.
                    if (!CoreIntergration.Instance.TurnOffChiller())
                    {
                        // Failed to turn off Chiller. Show operation result as a message box.
                        this.m_lyrTitle.Invoke(new Action(() =>
                                                    {
                                                        this.ShowMessageBox("Chiller failed to be turned off.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                    }
                                                ));
                    }
                    else
                    {
                        // Update Chiller state.
                        m_isChillerOn = false;
                        // Chiller has been turned off. Show operation result as a message box.
                        this.m_lyrTitle.Invoke(new Action(() =>
                                                    {
                                                        // The label change and message run in one Invoke, so
                                                        // the label is updated before the message box
                                                        // appears.
                                                        this.m_btnChiller.MainText = "On Chiller";
                                                        this.ShowMessageBox("Chiller has been turned off.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                    }
                                                ));
                    }
                }
                else
                {
                    // Turn on Chiller.
                    if (!CoreIntergration.Instance.TurnOnChiller())
                    {
                        // Failed to turn on Chiller. Show operation result as a message box.
                        this.m_lyrTitle.Invoke(new Action(() =>
                                                    {
                                                        this.ShowMessageBox("Chiller failed to be turned on.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                    }
                                                ));
                    }
                    else
                    {
                        // Update Chiller state.
                        m_isChillerOn = true;
                        // Chiller has been turned on. Show operation result as a message box.
                        this.m_lyrTitle.Invoke(new Action(() =>
                                                    {
                                                        // Mirrors the turn-off branch. On success the label
                                                        // offers turning the chiller off next.
                                                        this.m_btnChiller.MainText = "Off Chiller";
                                                        this.ShowMessageBox("Chiller has been turned on.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                    }
                                                ));
                    }
                }

                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
            }
            catch (Exception ex)
            {
                // LogError replaces HandleException.Process here, and RequestClosingPage leaves
                // only Close and Setup Guide enabled.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformChiller");
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }

        /// <summary>
        /// UV demo. If UV fails to turn on, the method reports it, restores the controls and
        /// returns. Otherwise UV stays on for five seconds and is then turned off. A successful
        /// turn-off changes the description text and holds it for 2.5 seconds before the controls
        /// are restored and the description is hidden.
        /// </summary>
        private void PerformUV()
        {
            try
            {
                // Turn on UV.
                if (!CoreIntergration.Instance.TurnOnUV())
                {
                    // Failed to turn on UV. Show operation result as a message box.
                    this.m_lyrTitle.Invoke(new Action(() =>
                                                    {
                                                        this.ShowMessageBox("UV failed to be turned on.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                    }
                                                ));

                    // This early exit has to restore the controls itself, because the click
                    // handler left the buttons disabled and the lock set.
                    this.UpdateControlsAfterOperation();
                    return;
                }

                // Display demo description.
                this.ShowDemoDescription("UV has been turned on.");

                // Sleep 5000ms.
                Thread.Sleep(5000);

                // Declare an empty string as error message for turning off UV.
                string errorMessage = String.Empty;

                // Turn off UV.
                if (!CoreIntergration.Instance.TurnOffUV(out errorMessage))
                {
                    // Failed to turn off UV. Show operation result as a message box.
                    this.m_lyrTitle.Invoke(new Action(() =>
                                                {
                                                    this.ShowMessageBox("UV failed to be turned off.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                }
                                            ));
                }
                else
                {
                    // Display demo description.
                    this.m_lyrTitle.Invoke(new Action(() =>
                                                {
                                                    // The layer is already visible from
                                                    // ShowDemoDescription, so only the text is replaced.
                                                    this.m_lyrDemoDescription.MainText = "UV has been turned off.";
                                                }
                                            ));
                    // Sleep 2500ms.
                    Thread.Sleep(2500);
                }
                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
            }
            catch (Exception ex)
            {
                // An exception after TurnOnUV succeeds skips the turn-off call; the page only logs
                // and asks to be closed.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformUV");
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }

        /// <summary>
        /// Shaker and magnet demo on the HSM, run in a fixed order: shake for five seconds, stop,
        /// move the magnet up, wait five seconds, move it down, and send it back to origin on the X
        /// axis. The description text changes before each step, so it names the step about to run.
        /// </summary>
        private void PerformHSM()
        {
            try
            {
                // Display demo description.
                this.ShowDemoDescription("Shaker on.");

                // Shake from HSM.
                CoreIntergration.Instance.ModuleController.HSM.OnShake(1000, ClockDirection.OneDirection);

                // Sleep 5000ms.
                Thread.Sleep(5000);

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Later text updates write MainText directly because
                                                // ShowDemoDescription already made the layer
                                                // visible.
                                                this.m_lyrDemoDescription.MainText = "Shaker off.";
                                            }
                                        ));

                // Stop shaking from HSM.
                CoreIntergration.Instance.ModuleController.HSM.OffShake();

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // The text is set before the magnet move starts, so
                                                // the user sees it while the move runs.
                                                this.m_lyrDemoDescription.MainText = "Magnet moving to column 5 and up.";
                                            }
                                        ));

                // Move HSM's magnet to be up to column 5.
                CoreIntergration.Instance.ModuleController.HSM.MoveUpMagnet(5);

                // Sleep 5000ms.
                Thread.Sleep(5000);

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // The magnet is lowered before it is moved along X
                                                // to origin, and the calls follow that order.
                                                this.m_lyrDemoDescription.MainText = "Magnet moving down and back to origin.";
                                            }
                                        ));

                // Move HSM's magnet downward.
                CoreIntergration.Instance.ModuleController.HSM.MoveDownMagnet();
                // Move HSM's magnet back to origin.
                CoreIntergration.Instance.ModuleController.HSM.MagnetGoto(SteppperMotorDimension.X, 0);

                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
            }
            catch (Exception ex)
            {
                // If any hardware step throws, the steps after it are not run; the page logs the
                // error and asks to be closed.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformHSM");
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }

        /// <summary>
        /// Lid demo. The lid is closed and then reopened with no pause, and the description changes
        /// between the two calls. How long each step takes depends on how long CloseLid and OpenLid
        /// block.
        /// </summary>
        private void PerformPCR()
        {
            try
            {
                // Display demo description.
                this.ShowDemoDescription("Lid closing.");

                // Close lid from thermal cycler.
                CoreIntergration.Instance.ModuleController.ThermalCycler.CloseLid();

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Changed only after CloseLid returns, so "Lid
                                                // opening." appears when the close call has
                                                // finished.
                                                this.m_lyrDemoDescription.MainText = "Lid opening.";
                                            }
                                        ));

                // Open lid from thermal cycler.
                CoreIntergration.Instance.ModuleController.ThermalCycler.OpenLid();

                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
            }
            catch (Exception ex)
            {
                // An exception during CloseLid skips OpenLid.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformPCR");
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }

        /// <summary>
        /// Pipetting demo. The gantry is raised first, and the liquid class is loaded from the
        /// settings file on every run. It is assigned to the pipette before any pipette command, so
        /// the commands that follow use it. The tip is then loaded, liquid is aspirated and
        /// dispensed, the tip is ejected, and the gantry is sent home.
        /// </summary>
        private void PerformGantryPipette()
        {
            try
            {
                // Move Gantry to SAFE point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(Dimension.Z, 0);

                // Get liquid class setting from file.
                string filePath = string.Format("{0}/Settings/LiquidClass.xml", PathCollection.CurrentAppPath);
                // The path is the app path with "/Settings/LiquidClass.xml" appended. With
                // CurrentAppPath "\App" it becomes "\App/Settings/LiquidClass.xml".
                LiquidClassManager liquidClass = ProtocolConfigurationUtility.LoadLiquidClass(filePath);

                // Set liquid class to be used by pipette command. (Liquid Profile)
                CoreIntergration.Instance.ModuleController.Pipette.LiquidProfile = liquidClass;

                // Display demo description.
                this.ShowDemoDescription("Tip on.");
                // Put a tip on to pipette on HSM.
                CoreIntergration.Instance.ModuleController.Pipette.OnTips(DeckStation.HSM, "H", 12, "H");

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Shown after OnTips returns and before Aspirate
                                                // starts.
                                                this.m_lyrDemoDescription.MainText = "Aspirating in progress.";
                                            }
                                        ));

                // Perform aspirating of liquid.
                CoreIntergration.Instance.ModuleController.Pipette.Aspirate(DeckStation.Buffers_Wash_Elution, "H", 12, "H",
                                                                            150, 0, 0, "Water", 3, TipTouchSide.None,
                                                                            0, 0, 0, 0, false);

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Shown after Aspirate returns and before Dispense
                                                // starts.
                                                this.m_lyrDemoDescription.MainText = "Dispensing in progress.";
                                            }
                                        ));

                // Perform disensing of liquid.
                CoreIntergration.Instance.ModuleController.Pipette.Dispense(DeckStation.SampleStorage, "H", 12, "H",
                                                                            150, false, 3, "Water", 3,
                                                                            TipTouchSide.None, 0, 0, 0, 0, false);

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Shown after Dispense returns and before OffTips
                                                // starts.
                                                this.m_lyrDemoDescription.MainText = "Tip off.";
                                            }
                                        ));

                // Put off the tip from Pipette on the HSM plate.
                CoreIntergration.Instance.ModuleController.Pipette.OffTips(DeckStation.HSM, "H", 12, "H");

                // Move Gantry to HOME point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(0, 0);

                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
            }
            catch (Exception ex)
            {
                // An exception mid-sequence skips the steps that follow, such as tip ejection and
                // homing; the page logs and asks to be closed.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformGantryPipette");
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }

        /// <summary>
        /// Barcode demo. The gantry moves to the safe Z position, the barcode is read at the
        /// barcode station, and the gantry is homed. The read result is not used; only an exception
        /// changes the outcome.
        /// </summary>
        private void PerformGantryBarcodeScanner()
        {
            try
            {
                // Move Gantry to SAFE point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(Dimension.Z, 0);

                // Display demo description.
                this.ShowDemoDescription("Barcode being scanned.");

                // Start barcode scanning.
                CoreIntergration.Instance.ModuleController.Barcode.RetrieveBarcodeAt(DeckStation.Barcode_superblock,
                                                                                     true);

                // Move Gantry to HOME point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(0, 0);

                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
            }
            catch (Exception ex)
            {
                // Homing is skipped if the scan throws.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformGantryBarcodeScanner");
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }

        /// <summary>
        /// Mixing demo that combines the pipetting and shaker steps. The liquid class is loaded and
        /// a tip fitted as in the pipetting demo. The shaker is started before Mix and stopped only
        /// after Mix returns, so the shaking overlaps the whole mix. The tip is then ejected and
        /// the gantry homed.
        /// </summary>
        private void PerformMixing()
        {
            try
            {
                // Move Gantry to SAFE point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(Dimension.Z, 0);

                // Get liquid class setting from file.
                string filePath = string.Format("{0}/Settings/LiquidClass.xml", PathCollection.CurrentAppPath);
                // Loaded from the same file and assigned the same way as in PerformGantryPipette,
                // before any pipette command in this sequence.
                LiquidClassManager liquidClass = ProtocolConfigurationUtility.LoadLiquidClass(filePath);

                // Set liquid class to be used by pipette command. (Liquid Profile)
                CoreIntergration.Instance.ModuleController.Pipette.LiquidProfile = liquidClass;

                // Display demo description.
                this.ShowDemoDescription("Tip on.");
                // Put a tip on to pipette on HSM.
                CoreIntergration.Instance.ModuleController.Pipette.OnTips(DeckStation.HSM, "H", 12, "H");

                // Shake from HSM.
                CoreIntergration.Instance.ModuleController.HSM.OnShake(500, ClockDirection.TwoDirections);

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Set after the shaker has started, just before Mix
                                                // is called.
                                                this.m_lyrDemoDescription.MainText = "Mixing in progress.";
                                            }
                                        ));

                // Perform mixing of liquid.
                CoreIntergration.Instance.ModuleController.Pipette.Mix(DeckStation.Barrel_Mastermix_PCRsample, "H", 12,
                                                                        "H",
                                                                        150, 0, 1, 6, "Water", 2, 0, TipTouchSide.None,
                                                                        0, 0, 0, 0, false);

                // Stop shaking from HSM.
                CoreIntergration.Instance.ModuleController.HSM.OffShake();

                // Display demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Shown after the shaker is stopped and before the
                                                // tip is ejected.
                                                this.m_lyrDemoDescription.MainText = "Tip off.";
                                            }
                                        ));

                // Put off the tip from Pipette on the HSM plate.
                CoreIntergration.Instance.ModuleController.Pipette.OffTips(DeckStation.HSM, "H", 12, "H");

                // Move Gantry to HOME point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(0, 0);

                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
            }
            catch (Exception ex)
            {
                // An exception during Mix skips OffShake, tip ejection and homing.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformMixing");
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }

        /// <summary>
        /// Auto teaching demo. Settings are initialized, and two deck stations are taught and
        /// verified in order; the second runs only if the first returns true. Every false return
        /// from TeachAndVerify has already deinitialized the settings and either requested closing
        /// or restored the controls, so this method just returns. After both succeed, the user
        /// restores the deck with the door unlocked, and the hardware is reinitialized.
        /// </summary>
        private void PerformAutoTeaching()
        {
            try
            {
                // Initialize auto teaching settings.
                m_autoTeaching.InitAutoTeachSettings();
                // First station. The message tells the user what to remove before teaching starts.
                // TeachAndVerify shows it while the door is unlocked.
                if(!TeachAndVerify(DeckStation.Barrel_Mastermix_PCRsample,"Auto teaching for HSM plate in progress.","Remove\n1) HSM plate\n2) tip box\n3) tip\nThen close the doors (chiller and main) and click OK to proceed."))
                {
                    return;
                }
                // Runs only after the first station was taught and verified.
                if(!TeachAndVerify(DeckStation.Plate_Buffers_Wash_ElutionBeads,"Auto teaching for beads/buffers plate in progress.","Remove the tip. Then close the doors (chiller and main) and click OK to proceed."))
                {
                    return;
                }
                // Deinitialize auto teaching settings.
                m_autoTeaching.DeInitAutoTeachSettings();

                // Perform unlock door.
                StaticControl.Instance.UnLockDoor();

                // Demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                this.ShowMessageBox("Remove the tip and restore the original deck layout. Then close the doors (chiller and main) and click OK to proceed.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                            }
                                        ));

                // Perform lock door.
                if (!StaticControl.Instance.LockDoor() || !StaticControl.Instance.HardwareInitialization(true))
                {
                    this.RequestClosingPage(CLOSE_PAGE);
                    return;
                }

                // Perform update instrument status to turn on LightBar Light according to modules' status.
                if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
                {
                    // As in PerformChillerOn, the light is set to white only when the instrument
                    // is not in Error.
                    CoreIntergration.Instance.SetLightColor(StatusLightColor.White);
                }

                // Update Controls after operation.
                this.UpdateControlsAfterOperation();
                
            }
            catch (Exception ex)
            {
                // Deinitialization in the catch has its own try, so a second failure is logged
                // under its own tag and still lets RequestClosingPage run.
                CoreIntergration.Instance.LogError(ex, "Demo-PerformAutoTeaching");
                try
                {
                    // Deinitialize auto teaching settings.
                    m_autoTeaching.DeInitAutoTeachSettings();
                }
                catch (Exception ex2)
                {
                    // The second tag separates a cleanup failure from the failure that led here.
                    CoreIntergration.Instance.LogError(ex2, "Demo-PerformAutoTeaching2");
                }
                // Runs whether or not the cleanup succeeded.
                this.RequestClosingPage(ERROR_DETECTED_CLOSE_PAGE);
            }
        }
        /// <summary>
        /// Teaches one deck station and has the user check it. TeachAndVerify has no try of its
        /// own, so exceptions reach the catch in PerformAutoTeaching. The door is unlocked before
        /// each prompt and locked after it, and a failed lock ends the method with false after
        /// cleanup. It returns true only when teaching succeeded and all three lock calls after a
        /// prompt succeeded.
        /// </summary>
        private bool TeachAndVerify(DeckStation deckStation, string description, string message)
        {
                // Move Gantry to SAFE point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(Dimension.Z, 0);

                // Perform unlock door.
                StaticControl.Instance.UnLockDoor();

                // Demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // The prompt is shown between the unlock and the
                                                // lock, so the user is asked to change the deck
                                                // while the door is unlocked.
                                                this.ShowMessageBox(message, MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                            }
                                        ));

                // Perform lock door.
                if (!StaticControl.Instance.LockDoor())
                {
                    // Deinitialize auto teaching settings.
                    m_autoTeaching.DeInitAutoTeachSettings();
                    // Close current page.
                    this.RequestClosingPage(CLOSE_PAGE);
                    // Cleanup is done here, and the caller relies on that: PerformAutoTeaching
                    // returns without further cleanup on false.
                    return false;
                }

                // Demo description.
                this.ShowDemoDescription(description);

                // Perform auto teaching of the deck station.
                bool autoTeachResult = m_autoTeaching.PerformTeaching(deckStation,
                                                                           TeachAction.Gantry, 0, 0, 0, false,
                                                                           CoreIntergration.Instance.IsIntergratedPlate);

                // Demo description
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // Hidden after teaching whether it succeeded or
                                                // failed, before the result is checked.
                                                this.m_lyrDemoDescription.UIVisible = false;
                                            }
                                        ));

                // Verify if teaching is successful.
                if (!autoTeachResult)
                {
                    // Deinitialize auto teaching settings.
                    m_autoTeaching.DeInitAutoTeachSettings();

                    // Perform unlock door.
                    StaticControl.Instance.UnLockDoor();

                    // Demo description.
                    this.m_lyrTitle.Invoke(new Action(() =>
                                                {
                                                    // On failure the door is unlocked so the user can
                                                    // restore the deck before hardware reinitialization.
                                                    this.ShowMessageBox("Auto teaching failed. Restore the original deck layout. Then close the doors (chiller and main) and click OK to proceed.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                                }
                                            ));

                    // Perform lock door.
                    if (!StaticControl.Instance.LockDoor() || !StaticControl.Instance.HardwareInitialization(true))
                    {
                        this.RequestClosingPage(CLOSE_PAGE);
                        // As in PerformAutoTeaching, HardwareInitialization is skipped when the
                        // lock fails.
                        return false;
                    }

                    // Perform update instrument status to turn on LightBar Light according to modules' status.
                    if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
                    {
                        CoreIntergration.Instance.SetLightColor(StatusLightColor.White);
                    }

                    // Update Controls after operation.
                    this.UpdateControlsAfterOperation();
                    // A teaching failure still returns false after the controls have been
                    // restored, so the caller stops and the second station is not taught.
                    return false;
                }                                         
                // Move Gantry to SAFE point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(Dimension.Z, 0);

                // Perform unlock door.
                StaticControl.Instance.UnLockDoor();

                // Demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // After a successful teach, the user places a tip
                                                // before the gantry moves to the taught point for
                                                // visual checking.
                                                this.ShowMessageBox("Place a tip at barrel H. Then close the doors (chiller and main) and click OK to proceed.",
                                                                    MessageBoxCaption.None, MessageBoxIcon.Exclamation,
                                                                    MessageBoxButtons.OK, true, true);
                                            }
                                        ));

                // Perform lock door.
                if (!StaticControl.Instance.LockDoor())
                {
                    // Deinitialize auto teaching settings.
                    m_autoTeaching.DeInitAutoTeachSettings();
                    // Close current page.
                    this.RequestClosingPage(CLOSE_PAGE);
                    // Same lock-failure cleanup as the first prompt, so every false return has
                    // deinitialized the settings.
                    return false;
                }

                // Move Gantry to the teaching point at safe height.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(
                    m_autoTeaching.NewTeachPointsDictionary[deckStation].HomeX,
                    m_autoTeaching.NewTeachPointsDictionary[deckStation].HomeY);
                // The gantry first moves in X and Y to the taught HomeX and HomeY at safe height,
                // then lowers in Z to the taught DistanceFromHomeZ. The descent therefore happens
                // only above the taught point.
                CoreIntergration.Instance.ModuleController.GantryXYZ.SafeGoto(Dimension.Z,
                                                                              m_autoTeaching.
                                                                                  NewTeachPointsDictionary[deckStation].
                                                                                  DistanceFromHomeZ);

                // Perform unlock door.
                StaticControl.Instance.UnLockDoor();

                // Demo description.
                this.m_lyrTitle.Invoke(new Action(() =>
                                            {
                                                // The door is unlocked while the gantry is at the
                                                // taught position, so the user can inspect it.
                                                this.ShowMessageBox("Open the door and verify the teaching result.\nThen close the doors (chiller and main) and click OK to proceed.", MessageBoxCaption.None, MessageBoxIcon.Exclamation, MessageBoxButtons.OK, true, true);
                                            }
                                        ));

                // Perform lock door.
                if (!StaticControl.Instance.LockDoor())
                {
                    // Deinitialize auto teaching settings.
                    m_autoTeaching.DeInitAutoTeachSettings();
                    // Close current page.
                    this.RequestClosingPage(CLOSE_PAGE);
                    // Returns false after the same cleanup as the other lock failures.
                    return false;
                }
                // Reached only when teaching succeeded and all three lock calls after a prompt
                // succeeded. The settings stay initialized for the next station or for the
                // deinitialize step in PerformAutoTeaching.
                return true;
        }

        #endregion

        #endregion

    }
}
