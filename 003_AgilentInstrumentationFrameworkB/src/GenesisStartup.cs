/*
 * Runs startup checks for the application and watches the keyboard for chord sequences that unlock
 * service and debug settings. The constructor sets the SBUtils license key and then checks that
 * the application root folder exists. If the folder is missing, it shows a startup-failure message
 * in an endless loop, picking the message by whether the USER/FwUpdate.txt marker is present.
 * Otherwise it deletes that marker and hides the taskbar. KeyDown is subscribed through the event
 * broker and keeps boolean flags between calls, so that Ctrl, Shift, a letter and then a final
 * letter pressed in order toggle the taskbar or set DebugMode switches.
 */
#region Class and namespaces usage

using System;
using Agilent.Instrumentation.Framework.Bluejay.CustomComponents;
using Agilent.Instrumentation.Framework.Core.Settings;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Comm;
using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using SBUtils;
using System.IO;
using System.Runtime.InteropServices;
#endregion Class and namespaces usage


namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// Setup App to perform the necessary setting and initialization for the entire Genesis Framework
    /// </summary>
    /// 
    class GenesisStartup
    {
        #region Constants
        // Constants
        private const string AppSettingXmlPath = @"/Settings/SystemSetting.xml";
        #endregion

        /// <summary>
        /// HDD_DIR is a field initializer, so it is already built when this body runs. Any
        /// exception thrown inside the try is swallowed, so a failing check or delete also skips
        /// hiding the taskbar.
        /// </summary>
        public GenesisStartup()
        {
           
            try
            {
                

                #region License
                SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
				#endregion

                // The root folder is tested as an absolute path: an AppRootFolder of Data gives
                // /Data/. When it is missing, neither branch below ever returns, so startup goes
                // no further.
                if(!Directory.Exists(HDD_DIR))
				{
                    // The marker separates a failure right after a software update from a general
                    // one. It is deleted before looping, so a later boot with the folder still
                    // missing shows the general message unless the marker is written again.
                    if (File.Exists(@"USER/FwUpdate.txt"))
                    {
                        File.Delete(@"USER/FwUpdate.txt");
                        // Calls LoadMessage repeatedly with no exit, so the constructor never
                        // returns from here.
                        while (true)
                        {
                            Core.CoreForm.CoreForm.LoadMessage("Instrument is unable to locate necessary files for startup after Instrument Software Update. \nSystem reboot is required for changes take effect.");
                        }
                    }
                    else
                    {
                        while (true)
                        {
                            Core.CoreForm.CoreForm.LoadMessage("Instrument is unable to locate necessary files for startup. System Reboot is required. \nIf the issue persists, please contact Technical Support.");
                        }
                    }
				}
			
                // On a normal start the update marker is removed, so it cannot change the message
                // chosen on a later failed boot.
                if (File.Exists(@"USER/FwUpdate.txt"))
                    File.Delete(@"USER/FwUpdate.txt");

                // Hide both Taskbar and statusbar
                Win32.hideTaskbar();
            }
            catch (Exception)
            {	
		    }

        }

        #region Constructor and overridden, handler, other methods

        /// <summary>
        /// Native imports from the Windows CE core library; EventFlags supplies the func codes
        /// passed to EventModify.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("coredll")]
        static extern bool EventModify(IntPtr hEvent, int func);


        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Chord state kept between KeyDown calls. isCtrlKey and isShiftKey record the first two
        /// keys, and isBKey, isCKey, isDKey and isEKey record which third letter was seen.
        /// displayTaskbar tracks the current taskbar state for toggling.
        /// </summary>
        bool isCtrlKey = false;
        bool displayTaskbar = false;
        bool isShiftKey = false;
        bool isBKey = false;
        bool isCKey = false;
        bool isDKey = false;
        bool isEKey = false;

        string HDD_DIR = "/" + AppSetting.AppRootFolder + "/";
		string subDir = String.Empty;

       
        #endregion

        #region Enum
        /// <summary>
        /// Function codes for the func argument of EventModify: pulse, reset and set.
        /// </summary>
        enum EventFlags
        {
            EVENT_PULSE = 1,
            EVENT_RESET = 2,
            EVENT_SET = 3
        };
        #endregion


        /// <summary>
        /// Handles the key combinations that unlock the service and debug modes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("Form.Key.Down", typeof(Background))]
        public void KeyDown(Object sender, System.EventArgs e)
        {
            // The broker passes a plain EventArgs; the cast assumes it is a KeyDownEvent and
            // throws InvalidCastException otherwise.
            Core.UI.UISmoothLayer.KeyDownEvent e1 = (Core.UI.UISmoothLayer.KeyDownEvent)e;
            Keys code = e1.mKey;
            // Branches are tested in order, so each key press advances at most one step. A Ctrl
            // press always sets isCtrlKey again without clearing any letter flag.
            if (code == Keys.ControlKey)
            {
                isCtrlKey = true;
            }
            else if (isCtrlKey && code == Keys.ShiftKey)
            {
                isShiftKey = true;
            }
            else if (isCtrlKey && isShiftKey && code == Keys.T)
            {
                isBKey = true;
            }
            else if (isBKey == true &&
                     isCtrlKey == true &&
                     isShiftKey == true &&
                     code == Keys.B)
            {
                // Completing Ctrl+Shift+T then B unlocks the base and dialog components; these
                // locks are not set again when the taskbar is hidden.
                Core.CoreForm.CoreForm.LockBaseComponent = false;
                Core.CoreForm.CoreForm.LockDialogComponent = false;
                // Toggle example: the first completion shows the taskbar and shifts BottomPanel by
                // (0, -20). The next completion hides it and shifts by (0, 20), so two completions
                // leave the panel where it started.
                if (displayTaskbar == false)
                {
                    Win32.showTaskbar();
                    displayTaskbar = true;
                    Agilent.Instrumentation.Framework.Bluejay.Bar.StaticControl.Instance.ShiftContainer("BottomPanel", 0, -20);
                }
                else
                {
                    if (displayTaskbar == true)
                    {
                        Win32.hideTaskbar();
                        displayTaskbar = false;
                        Agilent.Instrumentation.Framework.Bluejay.Bar.StaticControl.Instance.ShiftContainer("BottomPanel", 0, 20);
                    }
                }

                // Cleared so the next toggle needs the full four-key sequence again.
                isBKey = false;
                isCtrlKey = false;
                isShiftKey = false;
            }
            else if (isCtrlKey && isShiftKey && code == Keys.H)
            {
                isCKey = true;
            }
            else if (isCKey == true &&
                     isCtrlKey == true &&
                     isShiftKey == true &&
                     code == Keys.C)
            {
                // Ctrl+Shift+H then C. This branch is tested before the isDKey one, so a C press
                // comes here whenever isCKey is set.
                Agilent.Instrumentation.Framework.Core.DebugMode.Instance.isBypassSelftest = true;
                isCKey = false;

                isCtrlKey = false;
                isShiftKey = false;
            }
            else if (isCtrlKey && isShiftKey && code == Keys.S)
            {
                isDKey = true;
            }
            else if (isCtrlKey && isShiftKey && code == Keys.E)
            {
                isEKey = true;
            }
            else if (isDKey == true &&
                     isCtrlKey == true &&
                     isShiftKey == true &&
                     code == Keys.C)
            {
                // Ctrl+Shift+S then C, reached only when isCKey is not set.
                Agilent.Instrumentation.Framework.Core.DebugMode.Instance.isStressCanMode = true;
                isDKey = false;

                isCtrlKey = false;
                isShiftKey = false;
            }
            else if (isEKey == true &&
                     isCtrlKey == true &&
                     isShiftKey == true &&
                     code == Keys.L)
            {
                // Ctrl+Shift+E then L.
                Agilent.Instrumentation.Framework.Core.DebugMode.Instance.isEnableErrorDialogSystemCanLog = true;
                isEKey = false;

                isCtrlKey = false;
                isShiftKey = false;
            }
            else
            {
                // Any other key abandons the current sequence. isDKey and isEKey are left as they
                // are, so after Ctrl+Shift+S, a later Ctrl, Shift, C still completes that
                // sequence.
                isBKey = false;
                isCKey = false;
                isCtrlKey = false;
                isShiftKey = false;
            }

        }
    }
}
