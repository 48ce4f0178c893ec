/*
 * Drives an instrument firmware update from a dialog page and reports its progress.
 * OnDataFromPreviousForm chooses the mode: with a fourth parameter of "SWUpdate" it only prepares
 * the UI and the path packet. Otherwise, if the folder holds index.xml, a background thread reads
 * the index, fills in the packet header and sends the packet on Connection1. Replies come back
 * through event-broker subscriptions on Connection2; their handlers update the status label, echo
 * lines to the remote channel when remote control is on, log failures and close the dialog.
 * getupdateFilesByte must run before getDependencyList, because the file count it accumulates
 * sizes the dependency array.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Comm.Connection;
using Agilent.Instrumentation.Framework.Comm.Protocol;
using Agilent.Instrumentation.Framework.Core.Remote;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Bluejay.Interop;
using Agilent.Instrumentation.Framework.Bluejay.DataEngine;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.UI.UIAnimation;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using System.Runtime.InteropServices;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Xml;


namespace Agilent.Instrumentation.Framework.Bluejay
{
    internal class SoftwareUpdateDialogPage : AppBase
    {
        // DLL STATIC ROUTINES -----------------------------------------------


        [DllImport(@"LobsterLib.dll", EntryPoint = "RebootSystem", CallingConvention=CallingConvention.StdCall)]
        // Function prototype.
        public static extern UInt16 RebootSystem();


        [EventPublication("FirmwareUpadate.Error")]
        public event EventHandler FirmwareUpdateErrEvent;

        private UI.UIAnimation.UIAnimation progressCirle = null;
        /// <summary>
        /// Dot phase for the timer's waiting text: 0, 1 and 2 add one, two and three dots, then the
        /// phase wraps back to 0.
        /// </summary>
        private int state = 0;

        private string FPGA_LP2 = "1000";
        /// <summary>
        /// Number of header bytes in front of the path in m_folderData: the command byte, the
        /// file-flag byte and a zero byte.
        /// </summary>
        private byte m_preFix = 3;
        /// <summary>
        /// Incremented for each Binary entry that getupdateFilesByte selects. It sizes
        /// dependencyList, and minus dependencyFileNum it gives the file total shown to the user.
        /// </summary>
        private int m_totalFileNum = 0;

        private bool m_remoteControl = false;
        /// <summary>
        /// Counts in-progress replies for non-dependency files and supplies the "n" of "n of
        /// total"; an error that carries a message resets it to 0.
        /// </summary>
        private int fileNumUpgrading = 0;
        private int dependencyFileNum = 0;
        /// <summary>
        /// Fetched from ConnectionLoader each time an update is triggered and used only for that
        /// send.
        /// </summary>
        static ConnectionBase Conn;
        /// <summary>
        /// Set to index.xml inside the chosen folder on the non-SWUpdate path; getDependencyList
        /// later loads this file.
        /// </summary>
        private string m_xmlPath = string.Empty;
        /// <summary>
        /// Packet sent on Connection1: byte 0 is the command, byte 1 the file flags, byte 2 a zero,
        /// followed by the ASCII path and a closing zero.
        /// </summary>
        private byte[] m_folderData;
        private bool m_updateInProgress;
        private ProgressBar statusProgressBar;
        private System.Windows.Forms.Timer updateTimer;
        private string updatePathString;
        private static SoftwareUpdateDialogPage m_Instance = null;
        /// <summary>
        /// Non-empty dependency attributes from index.xml; in-progress replies for these names are
        /// neither counted nor shown.
        /// </summary>
        private string[] dependencyList;

        #region Construct

         public static SoftwareUpdateDialogPage Instance
        {
            get
            {
                // Creates the single page on first access; later calls return the same object.
                if (m_Instance == null)
                {
                    m_Instance = new SoftwareUpdateDialogPage();
                }
                return m_Instance;
            }
        }
        #endregion

        public override void OnLoad()
        {
            try
            {
                // The bar is created hidden in PanelBrowse with a range of 0 to 100, which
                // updateTimer_Tick and the FPGA handler rely on when they set Value.
                statusProgressBar = new ProgressBar();
                statusProgressBar.Visible = false;
                statusProgressBar.Location = new System.Drawing.Point(0, 0);
                statusProgressBar.Size = new System.Drawing.Size(410, 40);
                statusProgressBar.Parent = colControls["PanelBrowse"];
                statusProgressBar.Maximum = 100; //Total Percentage
                statusProgressBar.Minimum = 0;

                // Created disabled at 40 ms; the NK.bin tick handler lengthens the interval to one
                // second once the bar is nearly full.
                updateTimer = new System.Windows.Forms.Timer();
                updateTimer.Enabled = false;
                updateTimer.Interval = 40;
                updateTimer.Tick += new EventHandler(updateTimer_Tick);

                // The cast throws if the Circle control has another type; the catch reports it,
                // progressCirle stays null so startPrograssCircle skips it, and base.OnLoad is
                // skipped too.
                this.progressCirle = (UI.UIAnimation.UIAnimation)this.colControls["Circle"];

                this.progressCirle.UIVisible = false;
                this.progressCirle.UIEnabled = false;

                base.OnLoad();
            }
            catch (Exception err)
            {
                MessageBox.Show("Error SoftwareUpdateDialogPage.OnLoad : " + err.Message);
            }

        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // Advances one percent per tick up to Maximum - 1. At 40 ms the bar climbs from 0 to
            // 99 in 99 ticks, about 3.96 seconds, and never reaches 100 on its own.
            if (statusProgressBar.Value < statusProgressBar.Maximum - 1)
            {
                statusProgressBar.Value++;
                colControls["LabelStatus"].MainText = String.Format("Copy NK.bin : {0}%", statusProgressBar.Value);
            }
            else
            {
                // Once the bar is at 99, the timer slows to one second and the label cycles
                // through one, two and three trailing dots to show the copy is still running.
                updateTimer.Interval = 1000;
                if (state == 0)
                {
                    colControls["LabelStatus"].MainText = String.Format("Copy NK.bin : {0}% .", statusProgressBar.Value);
                    state = 1;
                }
                else if (state == 1)
                {
                    colControls["LabelStatus"].MainText = String.Format("Copy NK.bin : {0}% ..", statusProgressBar.Value);
                    state = 2;
                }
                else if (state == 2)
                {
                    colControls["LabelStatus"].MainText = String.Format("Copy NK.bin : {0}% ...", statusProgressBar.Value);
                    state = 0;
                }
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                Bar.StaticControl.Instance.CloseProgressDialog();

                if (objParams != null)
                {
                    // Expects objParams[0] to be the folder path and objParams[2] the
                    // remote-control flag. Fewer than three items, or items of other types, throw,
                    // and the catch turns that into a message box.
                    updatePathString = (string)objParams[0];
                    m_remoteControl = (bool)objParams[2];

                    colControls["LabelStatus"].MainText = "";
                    

                    // A fourth item selects the mode: "SWUpdate" only switches the page to its
                    // upgrade view and builds the path packet, while any other value cancels the
                    // dialog at once.
                    if (objParams.Length > 3)
                    {
                        if ((string)objParams[3] == "SWUpdate")
                        {
                            colControls["Title"].MainText = "Upgrading Firmware...";
                            colControls["LabelWarning"].UIVisible = true;
                            colControls["LabelWarning"].MainText = "Please Do Not Shut Down!";

                            colControls["PanelBrowse"].UIVisible = false;

                            colControls["LabelStatus"].UIVisible = false;

                            m_updateInProgress = true;
                            AssignFolderData();

                        }
                        else
                            CloseDialog(DialogResult.Cancel);
                    }
                    else
                    {
                        // Without a fourth item the update starts here. The global update flag is
                        // raised before index.xml is checked, and if the file is absent no thread
                        // is started.
                        CoreIntergration.Instance.IsSoftwareUpdate = true;
                        colControls["LabelStatus"].UIVisible = true;
                        m_updateInProgress = true;

                        m_xmlPath = Path.Combine(updatePathString, "index.xml");

                        if (File.Exists(m_xmlPath))
                        {

                            startPrograssCircle(true);

                            // The firmware work runs on a background thread at below-normal
                            // priority so the UI can keep showing the circle; as a background
                            // thread it does not keep the process alive.
                            ThreadStart delUpdateFirmwareThread = delegate
                            {
                                delUpdateFirmware("");
                            };
                            Thread updateThread = new Thread(delUpdateFirmwareThread) { IsBackground = true, Priority = ThreadPriority.BelowNormal };
                            updateThread.Start();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("Error SoftwareUpdateDialogPage.OnDataFromPreviousForm : " + err.Message);
            }
        }

        public override void OnDispose()
        {
            try
            {
                // statusProgressBar is created in OnLoad; if OnLoad failed before that point, this
                // line throws and the catch skips base.OnDispose.
                statusProgressBar.Dispose();
                base.OnDispose();
            }
            catch (Exception err)
            {
                MessageBox.Show("Error SoftwareUpdateDialogPage.OnDispose : " + err.Message);
            }
        }

        // Function for Reboot the System.
        public void CallReboot()
        {
            // Calls the native RebootSystem export of LobsterLib.dll with the stdcall convention
            // and ignores its UInt16 result.
            RebootSystem();
        }

        private void delUpdateFirmware(string strPath)
        {
            // Waits a second before building and sending the packet; any exception is only written
            // to the firmware log, and the page is left as it was.
            Thread.Sleep(1000);

            try
            {
                // AssignFolderData must run first, because TriggerCheratingUpdate writes its
                // header into the array this call allocates.
                AssignFolderData();
                TriggerCheratingUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogFWDebug("fwUpdate_Log", "Catch Err SoftwareUpdateDialogPage.delUpdateFirmware() - exMessage: " + ex.Message);
            }
        }

        private void AssignFolderData()
        {
            // ASCII encoding turns each non-ASCII character into '?'. For the path "SD" the array
            // has 2 + 3 + 1 = 6 bytes: 0, 0, 0, 'S', 'D', 0. Bytes 1 and 2 keep their default zero
            // until the header is filled.
            byte[] str = System.Text.ASCIIEncoding.ASCII.GetBytes(updatePathString);
            m_folderData = new byte[str.Length + m_preFix + 1];
            m_folderData[0] = (byte)0;
            for (int i = 0; i < str.Length; i++)
            {
                m_folderData[i + m_preFix] = str[i];
            }
            m_folderData[str.Length + m_preFix] = (byte)0;
        }

        #region FIRMWARE UPDATE

        private void TriggerCheratingUpdate()
        {
            // Command byte 7 matches the first byte that the NK.bin reply handler checks for; byte
            // 1 gets the file flags and byte 2 stays zero.
            m_folderData[0] = (byte)7;
            m_folderData[1] = getupdateFilesByte();
            m_folderData[2] = (byte)0;

            // Must follow getupdateFilesByte, which has just accumulated the m_totalFileNum that
            // sizes dependencyList.
            getDependencyList();
            // The logged text starts after the three header bytes and includes the closing zero
            // byte.
            string file = System.Text.ASCIIEncoding.ASCII.GetString(m_folderData, m_preFix, m_folderData.Length - m_preFix);
            
            Logger.LogFWDebug("fwUpdate_Log","SoftwareUpdateDialogPage.TriggerCheratingUpdate() - " + file);
            
            // When a \USER\ directory exists, a FwUpdate.txt file is created under the relative
            // USER path before the packet is sent.
            if (Directory.Exists("\\USER\\"))
                File.Create("USER\\FwUpdate.txt");
            Conn = ConnectionLoader.Connection["Connection1"];
            // The whole packet, path included, is handed to Connection1's sender and sent under
            // message code 258.
            Conn.Protocol.Sender.Buffer = m_folderData;
            Conn.Protocol.Sender.Handler.Send(258);
        }


        private byte getupdateFilesByte()
        {
            string s, s1;
            byte bytes = 0;
            bool checkMain = false;

            // Returns 0, with no change to the count, when the folder is missing. Otherwise each
            // Binary element's lowercased name picks a bit: xip.bin 1, cherating_main_top.bin 2,
            // cherating_acq_top.bin 4, motor.bin 8. bootimage_b0.nb0 is counted but sets no bit.
            // An index listing bootimage_b0.nb0 and xip.bin yields 1 and adds 2 to m_totalFileNum.
            if (Directory.Exists(updatePathString))
            {
                string sFileName = Path.Combine(updatePathString, "index.xml");

                XmlReader xmlFile;
                xmlFile = XmlReader.Create(sFileName);
                while (xmlFile.Read())
                {
                    if (xmlFile.NodeType == XmlNodeType.Element)
                    {
                        if (xmlFile.Name == "Binary")
                        {
                            // A Binary element without a name attribute makes ToLower throw, and
                            // that exception reaches the catch in delUpdateFirmware.
                            s = xmlFile.GetAttribute("name").ToLower();
                            s1 = xmlFile.GetAttribute("version");
                            switch (s)
                            {
                                case "bootimage_b0.nb0":
                                    m_totalFileNum++;
                                    break;
                                case "xip.bin":
                                    bytes |= 1;
                                    m_totalFileNum++;
                                    break;
                                case "cherating_main_top.bin":
                                    if (checkUpgradeFile(s, s1))
                                    {
                                        bytes |= 2;
                                        m_totalFileNum++;
                                        checkMain = true;
                                    }
                                    break;
                                case "cherating_acq_top.bin":
                                    // The acquisition FPGA is counted only if the main FPGA entry
                                    // was accepted earlier in document order; if it is listed
                                    // before that entry, it is skipped.
                                    if (checkMain)
                                    {
                                        bytes |= 4;
                                        m_totalFileNum++;
                                    }
                                    break;
                                case "motor.bin":
                                    if (checkUpgradeFile(s, s1))
                                    {
                                        bytes |= 8;
                                        m_totalFileNum++;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            return bytes;
        }

        private bool checkUpgradeFile(string upgradeName, string upgradeVer)
        {
            bool bUpgradeNeeded = false;
            return bUpgradeNeeded;
        }

        private void getDependencyList()
        {
            try
            {
                int i = 0;
                string sz = string.Empty;
                string szName= string.Empty;
                XmlDocument xmldoc = new XmlDocument();
                // A null resolver keeps Load from fetching any external DTD or entity the index
                // might reference.
                xmldoc.XmlResolver = null;
                xmldoc.Load(m_xmlPath);

                XmlNode mainNode = xmldoc.SelectSingleNode("/FWUpdates");
                XmlNodeList nodeList = mainNode.SelectNodes("Binary");

                // Sized from m_totalFileNum, not from the number of nodes. More dependency entries
                // than slots, a missing attribute or a missing /FWUpdates root all throw into the
                // empty catch, and whatever was done before the failure stands.
                dependencyList = new string[m_totalFileNum];
                dependencyFileNum = 0;

                foreach (XmlNode node in nodeList)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        szName = node.Attributes.GetNamedItem("name").Value;
                        sz = node.Attributes.GetNamedItem("version").Value;

                        // Only entries with a non-empty dependency attribute are stored; leftover
                        // slots stay null.
                        if ((node.Attributes.GetNamedItem("dependency").Value) != "")
                        {
                            dependencyList[i++] = node.Attributes.GetNamedItem("dependency").Value;
                            dependencyFileNum++;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void startPrograssCircle(bool Visible)
        {
            // Visibility and enabled state always change together; the null check covers an OnLoad
            // that failed before the circle was assigned.
            if (Visible)
            {
                if (this.progressCirle != null)
                {
                    this.progressCirle.UIVisible = true;
                    this.progressCirle.UIEnabled = true;
                }
            }
            else
            {
                if (this.progressCirle != null)
                {
                    this.progressCirle.UIVisible = false;
                    this.progressCirle.UIEnabled = false;
                }
            }
        }
    #endregion
    #region EventProcess

        /// <summary>
        /// Handles NK.bin update replies from Connection2. A first byte other than 7 is only logged
        /// under code 7005, and parsing goes on. If SoftwareUpdateEventArgs cannot be built, the
        /// failure is logged and mArgs stays null, so nothing else happens.
        /// </summary>
        [EventSubscription("Connection2.UpdateNKBin.Receive", typeof(UserInterface))]
        public void GetUpdateNKBIn_Receive(object sender, EventArgs e)
        {
            try
            {
                // The cast throws if e is not a ProtocolBuffer; the outer catch then logs the
                // error and shows a message box.
                ProtocolBuffer mBuf = (ProtocolBuffer)e;
                SoftwareUpdateEventArgs mArgs = null;

                try
                {
                    if (mBuf != null)
                    {
                        if (mBuf.Bytes[0] != 0x7)
                        {
                            Core.Logger.DebugLogger.Instance.AddDebug("", "7005", "SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive -" + mBuf.Bytes[0].ToString(), "");
                        }
                    }

                    mArgs = new SoftwareUpdateEventArgs(mBuf.Bytes);

                    Logger.LogFWDebug("fwUpdate_Log","SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive() - " + mArgs.FileNameUpgrading + "," + mArgs.StatusStr + ":" + mArgs.ErrorMessage);
                }
                catch (Exception argsEx)
                {
                    Logger.LogFWDebug("fwUpdate_Log", "Catch args SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive() - exMsg: " + argsEx.Message + " mBuf:" + mBuf.Bytes.ToString());
                }

                if (mArgs != null)
                {
                    // Dependency files are left out of the total: with five selected entries, two
                    // of them dependencies, progress reads "of 3 files".
                    int totalFiles = m_totalFileNum - dependencyFileNum;
                    bool txtShouldDisplay = true;

                    switch (mArgs.Status)
                    {
                        case SoftwareUpdateStatusEnum.TransferInProgress:
                            colControls["LabelStatus"].UIVisible = true;
                            // A reply whose file name matches any dependency entry is neither
                            // counted nor shown. The loop breaks on the first match, so the flag
                            // ends true only when nothing matched.
                            if (dependencyList.Length > 0)
                            {
                                for (int i = 0; i < dependencyList.Length; i++)
                                {
                                    if (dependencyList[i] == mArgs.FileNameUpgrading)
                                    {
                                        txtShouldDisplay = false;
                                        break;
                                    }
                                    else
                                    {
                                        txtShouldDisplay = true;
                                    }
                                    
                                }
                            }

                            if (txtShouldDisplay)
                            {
                                // For the first shown file of three this gives "Upgrading xip.bin
                                // - 1 of 3 files" and, under remote control, the line
                                // "\nPASS|fw|UpgradeStatus:1of3\r".
                                fileNumUpgrading++;
                                colControls["LabelStatus"].MainText = "Upgrading " + mArgs.FileNameUpgrading + " - " + fileNumUpgrading + " of " + (totalFiles) + " files";
                                colControls["LabelStatus"].Refresh();
                            
                                if (m_remoteControl)
                                {
                                    string responseMessage = "\nPASS|fw|UpgradeStatus:" +
                                               fileNumUpgrading +
                                                "of" + 
                                                (totalFiles) +
                                                "\r";

                                    RemoteAccessLoader.remote.SendRemoteDataOut(responseMessage);
                                }
                            }

                            break;

                        case SoftwareUpdateStatusEnum.Success:
                            // On success the local user gets a message box while a remote client
                            // gets an UpdateSuccessfully line instead; the progress UI and the
                            // update flags are reset either way.
                            startPrograssCircle(false);
                            
                           

                            colControls["LabelStatus"].UIVisible = true;

                            colControls["LabelStatus"].MainText = "All files have been updated successfully.";

                            Logger.LogFWDebug("fwUpdate_Log","SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive() - All files have been updated successfully.");

                            CloseDialog(DialogResult.Cancel);

                            if (m_remoteControl)
                            {
                                string responseMessage = "\nPASS|fw|UpgradeStatus:UpdateSuccessfully" + "\r";
                                RemoteAccessLoader.remote.SendRemoteDataOut(responseMessage);
                            }
                            else
                            {
                                MessageBox.Show("All files have been updated successfully.");
                            }

                            statusProgressBar.Visible = false;
                            colControls["LabelStatus"].UIVisible = false;
                            m_updateInProgress = false;

                            CoreIntergration.Instance.IsSoftwareUpdate = false;
                            CloseDialog(DialogResult.Cancel);
                            break;

                        case SoftwareUpdateStatusEnum.Reboot:
                            // A reboot reply is reported like a success but without a message box;
                            // this handler does not call CallReboot.
                            startPrograssCircle(false);
                            

                            colControls["LabelStatus"].UIVisible = true;
                            
                            colControls["LabelStatus"].MainText = "Rebooting";

                            Logger.LogFWDebug("fwUpdate_Log","SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive() - Rebooting");

                            if (m_remoteControl)
                            {
                                string responseMessage = "\nPASS|fw|UpgradeStatus:Rebooting" + "\r";
                                RemoteAccessLoader.remote.SendRemoteDataOut(responseMessage);
                            }

                            statusProgressBar.Visible = false;
                            colControls["LabelStatus"].UIVisible = false;
                            m_updateInProgress = false;
                            
                            CoreIntergration.Instance.IsSoftwareUpdate = false;
                            CloseDialog(DialogResult.Cancel);
                            break;

                        default:
                            // Any other status ends the update. Only a non-empty error message
                            // triggers the user or remote report and the error-log entry, while
                            // the teardown below runs in both cases.
                            if (mArgs.ErrorMessage != string.Empty)
                            {
                                fileNumUpgrading = 0;
                                startPrograssCircle(false);
                                
                                if (m_remoteControl)
                                {
                                    string szString = "\nFAIL|fw|UpgradeStatus:" + mArgs.ErrorMessage + "\r";
                                    RemoteAccessLoader.remote.SendRemoteDataOut(szString);
                                }
                                else
                                {

                                    ShowMessageBox(string.Format("If this is the first failure, please perform the update process again. If the update fails again, please contact Technical Support. {0}", mArgs.ErrorMessage), MessageBoxCaption.Warning,MessageBoxIcon.Warning, ButtonType.Ok);
                                }
                                //send to event log
                                Interop.ControlLayerPacketStruct.errorMsg_t errMsg = Interop.ControlLayerPacketStruct.errorMsg_t.FIRMWARE_UPGRADE_FAILURE; //default
                                // The file name picks the logged error code; any name other than
                                // the four listed, compared case-sensitively, keeps
                                // FIRMWARE_UPGRADE_FAILURE.
                                switch (mArgs.FileNameUpgrading)
                                {
                                    case "xip.bin":
                                    case "bootimage_b0.nb0":
                                        errMsg = Interop.ControlLayerPacketStruct.errorMsg_t.FIRMWARE_UPGRADE_FAILURE;
                                        break;
                                    case "cherating_main_top.bin":
                                        errMsg = Interop.ControlLayerPacketStruct.errorMsg_t.MAIN_TOP_FPGA_UPGRADE_FAILURE;
                                        break;
                                    case "cherating_acq_top.bin":
                                        errMsg = Interop.ControlLayerPacketStruct.errorMsg_t.ACQ_TOP_FPGA_UPGRADE_FAILURE;
                                        break;
                                    case "motor.bin":
                                        errMsg = Interop.ControlLayerPacketStruct.errorMsg_t.MOTOR_UPGRADE_FAILURE;
                                        break;
                                }

                                string desc = CoreIntergration.Instance.GetStringValue(errMsg);
                                // The error log receives the numeric code as text, its description
                                // from CoreIntergration and the ERROR type name.
                                Core.Logger.ErrorLogger.Instance.AddError(((Int32)errMsg).ToString(), desc, "", Interop.ControlLayerPacketStruct.errorType_t.ERROR.ToString());
                            }

                            statusProgressBar.Visible = false;
                            colControls["LabelStatus"].UIVisible = false;
                            m_updateInProgress = false;
                            
                            CoreIntergration.Instance.IsSoftwareUpdate = false;
                            Logger.LogFWDebug("fwUpdate_Log","SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive() - Error");
                            CloseDialog(DialogResult.Cancel);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the argument parsing, such as a failed cast, are logged and
                // also shown to the user.
                Logger.LogFWDebug("fwUpdate_Log","Catch Err SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive() - exMessage: " + ex.Message);
                MessageBox.Show("Error SoftwareUpdateDialogPage.GetUpdateNKBIn_Receive(): " + ex.Message);
            }
        }

        /// <summary>
        /// Handles FPGA copy replies from Connection2 without any try/catch, so a null buffer, a
        /// failed parse or a Percentage outside the bar's 0 to 100 range throws out of this method.
        /// A first byte other than 8 is only logged.
        /// </summary>
        [EventSubscription("Connection2.UpdateFPGABin.Receive", typeof(UserInterface))]
        public void GetUpdateFPGABin_Receive(object sender, EventArgs e)
        {
            ProtocolBuffer mBuf = (ProtocolBuffer)e;
            if (mBuf != null)
            {
                if (mBuf.Bytes[0] != 0x8)
                {
                    Core.Logger.DebugLogger.Instance.AddDebug("", "7005", "SoftwareUpdateDialogPage.GetUpdateFPGABin_Receive -" + mBuf.Bytes[0].ToString(), "");
                }
            }

            SoftwareUpdateEventArgs mArgs = new SoftwareUpdateEventArgs(mBuf.Bytes);

            switch (mArgs.Status)
            {
                case SoftwareUpdateStatusEnum.TransferInProgress:
                    statusProgressBar.Value = mArgs.Percentage;
                    colControls["LabelStatus"].MainText = String.Format("Copy FPGA : {0}%", statusProgressBar.Value);
                    break;

                case SoftwareUpdateStatusEnum.Success:
                    // Success fills the bar, hides it, stops the timer and clears the update
                    // flags, but leaves the dialog open.
                    statusProgressBar.Value = 100;
                    colControls["LabelStatus"].UIVisible = false;
                    statusProgressBar.Visible = false;
                    updateTimer.Enabled = false;
                    m_updateInProgress = false;
                    CoreIntergration.Instance.IsSoftwareUpdate = false;
                    break;

                default:
                    // Other statuses show the error text only when there is some, then hide the
                    // progress UI the same way.
                    if (mArgs.ErrorMessage != string.Empty)
                    {
                        this.ShowMessageBox(mArgs.ErrorMessage, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok);
                    }

                    statusProgressBar.Visible = false;
                    colControls["LabelStatus"].UIVisible = false;
                    updateTimer.Enabled = false;
                    m_updateInProgress = false;
                    CoreIntergration.Instance.IsSoftwareUpdate = false;
                    break;
            }
        }

    #endregion

        #region EventSubscriptions
        /// <summary>
        /// Cancel only closes the dialog; it sends nothing on the connection and leaves the update
        /// flags as they are.
        /// </summary>
        [EventSubscription("SoftwareUpdateDialogPage.Cancel.Click", typeof(UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.CloseDialog(DialogResult.Cancel);
            }
            catch (Exception err)
            {
                MessageBox.Show("Error SoftwareUpdateDialogPage.Cancel : " + err.Message);
            }
        }

        #endregion
    }
}
