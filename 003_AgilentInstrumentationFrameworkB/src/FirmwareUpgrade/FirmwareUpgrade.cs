using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using Ionic.Zip;

using System.Runtime.InteropServices;
using System.Windows.Forms;

using Agilent.Common.Compact.IO;

using Agilent.Instrumentation.Framework.Comm.Connection;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.NativeMethod;
using Agilent.Instrumentation.Framework.Core.Container;
using Container = Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.FileIO;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Comm;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.EventBroker;

using Directory = System.IO.Directory;
using File = System.IO.File;
using BlueJayModuleID = Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.CoreIntergration.BlueJayModuleID;

namespace Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade
{
    /// <summary>
    /// Derives from AppBase, which supplies the ComponentLock, ShowMessageBox and ShowContainer
    /// members used below. Progress of one upgrade lives partly in the instance fields of this
    /// class and partly in the shared StaticControl.Instance state (FWState, FWTotalBlock,
    /// FWCurrentBlock), which the progress UI can read while the transfer runs.
    /// </summary>
    internal class FirmwareUpgrade : AppBase
    {
        // Constant variables
        private const bool CAN2_PROTOCOL = true;
        /// <summary>
        /// Passed as the destination byte of every frame built in SendCANMessage, together with
        /// SET_VAR as the set byte and TOUCH_SCREEN as the source address.
        /// </summary>
        private const byte FIRMWARE_UPGRADE = 0x20;
        /// <summary>
        /// Set byte that SendCANMessage hands to GetCANFormat for each firmware-upgrade frame.
        /// </summary>
        private const byte SET_VAR = 0x04;
        /// <summary>
        /// Source address of every frame sent here; LogCANData uses source 0x01 to print a line as
        /// outgoing ("&gt;&gt;") rather than incoming ("&lt;&lt;").
        /// </summary>
        private const byte TOUCH_SCREEN = 0x01;
        private const int PRIORITY_LEVEL = 2;
        /// <summary>
        /// Number of firmware bytes carried by one block. GetFirmwareVersion also uses it as the
        /// multiplier 256 to join a high and a low byte into one number.
        /// </summary>
        private const int DATA_BLOCK_SIZE = 0x100;
        /// <summary>
        /// One block plus its 4-byte header: 4 + 256 = 260 bytes, the span the block CRC is
        /// computed over.
        /// </summary>
        private const int DATA_HEADER_BLOCK_SIZE = 0x104;
        /// <summary>
        /// One block with header and trailing 4-byte CRC: 260 + 4 = 264 bytes, which is exactly 33
        /// frames of 8 bytes.
        /// </summary>
        private const int DATA_HEADER_CRC_BLOCK_SIZE = 0x108;
        /// <summary>
        /// Payload bytes per CAN frame; blocks are cut into slices of this size before
        /// SendCANMessage.
        /// </summary>
        private const int DATA_PACKET_SIZE = 8;
        private const int HEADER_PACKET_SIZE = 4;
        private const int CRC_PACKET_SIZE = 4;
        /// <summary>
        /// Added to the remainder length in the DownloadLast step to form the length written into
        /// the first two bytes of LAST_DATA_DOWNLOAD; for a 232-byte remainder that gives 238.
        /// </summary>
        private const int HEADER_CRC_PACKET_SIZE = 6;
        /// <summary>
        /// 264 bytes per block divided by 8 bytes per frame, so each full block goes out as 33
        /// frames before one reply is awaited.
        /// </summary>
        private const int DATA_PACKET_PER_BLOCK = 33;
        /// <summary>
        /// Child indexes under the FirmwareUpgrade node of AppSetting.xml: index 0 lists the
        /// modules with Name and Enable, index 1 holds the four delay values, index 2 holds the
        /// send and receive logging switches.
        /// </summary>
        private const int XML_MODULE_NODE = 0;
        private const int XML_DELAY_NODE = 1;
        private const int XML_DEBUG_MODE = 2;
        /// <summary>
        /// The CRC-32 generator polynomial in MSB-first form; GenerateCRC32Table uses the same
        /// literal when building the lookup table.
        /// </summary>
        private const uint CRC32_POLYNOMIAL = 0x04C11DB7;
        // Path variables
        private const string APP_SETTING_FILE_PATH = @"/Settings/AppSetting.xml";
        // XML Path variable
        private const string FIRMWARE_UPGRADE_NODE = ".//FirmwareUpgrade";
        /// <summary>
        /// Children of this node carry a Name attribute holding a numeric hardware version and an
        /// InstrumentVer attribute naming the instrument kind ("PreLP" or "LP" are accepted later).
        /// </summary>
        private const string INSTRUMENT_NAME_NODE = ".//InstrumentName"; // ".//InstrumentName/Instrument(NAME)"
        /// <summary>
        /// Section names in the manifest XML: one holds the per-module firmware versions, the other
        /// holds the DLL version entry keyed by XML_ATTRIBUTES_EXQ_NAME.
        /// </summary>
        private const string APP_MANIFEST_FW_NODE = "FwVersion";
        private const string APP_MANIFEST_EXQ_NODE = "ExquisitorVersion";
        // XML Attribute Name
        private const string XML_ATTRIBUTES_NAME = "Name";
        private const string XML_ATTRIBUTES_ENABLE = "Enable";
        private const string XML_ATTRIBUTES_VALUE = "Value";
        /// <summary>
        /// Attributes read from each InstrumentName child in GetActiveDevice; the Name value is
        /// parsed as an int and compared with m_pcrVersion.
        /// </summary>
        private const string XML_ATTRIBUTES_NAME_PCR = "Name";
        private const string XML_ATTRIBUTES_VERSION_PCR = "InstrumentVer";
        /// <summary>
        /// Dictionary key under which the DLL version from index.xml is written into the
        /// APP_MANIFEST_EXQ_NODE section of the manifest.
        /// </summary>
        private const string XML_ATTRIBUTES_EXQ_NAME = "ExquisitorDLL";
        //Error message
        private const string ERROR_MESSAGE = "Error:{0} - Firmware upgrade state:{1} \nResponsed Modules:{2}";
        //Upgrade Files name or folder name and path
        private const string APP_FODLER_NAME = "Agilent.Instrumentation.Framework.Core";
        /// <summary>
        /// Entries expected directly inside the unzipped release folder: the boot image, the
        /// RemoteCAN folder and the firmware binary sent over CAN.
        /// </summary>
        private const string NK_FILE_NAME = "NK.NB0";
        private const string REMOTE_CAN_FOLDER_NAME = "RemoteCAN";
        private const string FW_BIN_FILE_NAME = "fw.bin";
        /// <summary>
        /// Sub-folder of the temp path that receives the extracted package; it is wiped before
        /// every extraction and deleted after a successful run.
        /// </summary>
        private const string TEMP_FOLDER_NAME = "TempUnzip";
        // Destination address 
        private const string APP_MAIN_FOLDER = "agilent.instrumentation.framework.core";
        /// <summary>
        /// Files inside the new application folder whose four-part file version must equal the DLL
        /// version given in index.xml; the RemoteCAN executable is checked against the RemoteCAN
        /// version instead.
        /// </summary>
        private const string COMMMON_DLL_IO = "Agilent.Common.Compact.IO.dll";
        private const string COMPACT_DLL_BLUEJAY = "Agilent.Exquisitor.Compact.BlueJay.dll";
        private const string COMPACT_DLL_INFRASTRUCTURE = "Agilent.Exquisitor.Compact.Infrastructure.dll";
        private const string COMPACT_DLL_PROTOCOL_SERVICES = "Agilent.Exquisitor.Compact.ProtocolServices.dll";
        private const string COMPACT_DLL_LOGGING = "Agilent.Common.Compact.Logging.dll";
        private const string REMOTE_CAN_EXE = "Agilent.Exquisitor.Compact.RemoteCAN.exe";

        //Time Out 
        private const int REBOOT_TIMEOUT_MSEC = 6000; // Delay upon reboot 6 seconds

		/// <summary>
		/// Flag given to the native SetSystemPowerState; on Windows CE this value requests a system
		/// reset.
		/// </summary>
		private const int POWER_STATE_RESET = 0x00800000;
        /// <summary>
        /// Handler to deinit Hardware Init Green Action after completion of Firmware upgrade
        /// </summary>
        public EventHandler SetHardwareInitFlag;

        // Initiate CAN2 Bus
        private ConnectionBase conn = ConnectionLoader.Connection["CANBus"];
        
        // Signalled when all expected modules have acknowledged
        private AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Serialises runs of the CAN receive handler so the reply count and responded-module list
        /// are updated by one reply at a time.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// Last frame received from the bus, matching or not; the Abort step only tries its abort
        /// handshake when this is non-null, meaning at least one module has answered since start-up
        /// of this instance.
        /// </summary>
        private CANData canDataResponse = null;

        /// <summary>
        /// Each command below is a fixed 8-byte payload paired with the exact 8 bytes a module must
        /// send back; the receive handler compares whole arrays with SequenceEqual, so every byte
        /// must match. Here the expected reply has the same bytes as the command.
        /// </summary>
        private byte[] PROCESS_START = new byte[] { 0x06, 0x00, 0xFA, 0x00, 0x1B, 0x7D, 0x69, 0xDE };
        private byte[] PROCESS_START_ACK = new byte[] { 0x06, 0x00, 0xFA, 0x00, 0x1B, 0x7D, 0x69, 0xDE };

        /// <summary>
        /// For this step the expected reply differs from the command bytes, so an echoed command
        /// does not count as an acknowledgement.
        /// </summary>
        private byte[] DOWNLOAD_START = new byte[] { 0x06, 0x00, 0xF3, 0xE0, 0xEC, 0xD9, 0x91, 0x43 };
        private byte[] DOWNLOAD_START_ACK = new byte[] { 0x06, 0x00, 0xF3, 0x7A, 0xA4, 0x34, 0x06, 0x49 };

        /// <summary>
        /// Four-byte header placed in front of each 256-byte block; the block CRC covers header and
        /// data together.
        /// </summary>
        private byte[] DATA_DOWNLOAD = new byte[] { 0x06, 0x01, 0xF3, 0xE1 };
        private byte[] DATA_DOWNLOAD_ACK = new byte[] { 0x06, 0x00, 0xF3, 0x7B, 0x13, 0x29, 0xC7, 0x4D, };

        /// <summary>
        /// Header used when the file length is an exact multiple of 256 and the final full block is
        /// sent in the DownloadLast step.
        /// </summary>
        private byte[] LAST_DATA_DOWNLOAD_NO_REMAINDER = new byte[] { 0x06, 0x01, 0xF3, 0xE2 };
        /// <summary>
        /// Header for a short final block; its first two bytes are overwritten at run time with the
        /// length (low byte, then high byte), and because it is an instance field the new bytes
        /// stay for later runs.
        /// </summary>
        private byte[] LAST_DATA_DOWNLOAD = new byte[] { 0x00, 0x00, 0xF3, 0xE2 };
        /// <summary>
        /// Template for the final reply: bytes 4 to 7 are overwritten with the total firmware
        /// length during DownloadLast, and the CRC of the patched array becomes m_crcVerified, the
        /// reply the handler actually counts in that step.
        /// </summary>
        private byte[] LAST_DATA_DOWNLOAD_ACK = new byte[] { 0x0A, 0x00, 0xF3, 0x7C, 0x00, 0x00, 0x00, 0x00 };

        private byte[] DOWNLOAD_END = new byte[] { 0x06, 0x00, 0xF3, 0xE3, 0x35, 0xFF, 0xD2, 0x4E };
        private byte[] DOWNLOAD_END_ACK = new byte[] { 0x06, 0x00, 0xF3, 0x7D, 0xA1, 0x64, 0x41, 0x57 };

        /// <summary>
        /// Reboot and process-end replies have the same bytes as their commands; the abort reply
        /// differs from its command.
        /// </summary>
        private byte[] REBOOT = new byte[] { 0x06, 0x00, 0xFE, 0x00, 0xB2, 0x5C, 0x4D, 0x9B };
        private byte[] REBOOT_ACK = new byte[] { 0x06, 0x00, 0xFE, 0x00, 0xB2, 0x5C, 0x4D, 0x9B };

        private byte[] PROCESS_END = new byte[] { 0x06, 0x00, 0xFB, 0x00, 0xC7, 0xBC, 0x70, 0x0C };
        private byte[] PROCESS_END_ACK = new byte[] { 0x06, 0x00, 0xFB, 0x00, 0xC7, 0xBC, 0x70, 0x0C };

        private byte[] ABORT = new byte[] { 0x06, 0x00, 0xF3, 0xE4, 0x30, 0xAF, 0x95, 0x50 };
        private byte[] ABORT_ACK = new byte[] { 0x06, 0x00, 0xF3, 0x80, 0x7B, 0x1F, 0x34, 0xEF };

        /// <summary>
        /// High and low byte of the final-block length written into LAST_DATA_DOWNLOAD; kept as
        /// fields but only used inside the DownloadLast step.
        /// </summary>
        private byte downloadEndHi = 0;
        private byte downloadEndLo = 0;

        /// <summary>
        /// Install location of the RemoteCAN folder under the application root;
        /// UpgradeRemoteCANFile replaces it with the folder from the package.
        /// </summary>
        private string REMOTE_CAN_DESTINATION_FOLDER = Path.Combine(@"/" + AppSetting.AppRootFolder, "RemoteCAN");
        /// <summary>
        /// Manifest path; VerifyFirmwareVersion requires the file to exist and WriteToManifestXml
        /// rewrites its version sections.
        /// </summary>
        private string XML_MANIFEST_FILE = BluejaySettings.PathCollection.AppManifestFileFullPath;

        /// <summary>
        /// Temp unzip directory
        /// </summary>
        private string m_tempUnzipFilePath = Path.Combine(BluejaySettings.PathCollection.TempPath, "TempUnzip");

        /// <summary>
        /// Temp directory
        /// </summary>
        private string m_tempFilePath = BluejaySettings.PathCollection.TempPath;

        /// <summary>
        /// Selected file name
        /// </summary>
        private string m_selectedFileName = string.Empty;

        /// <summary>
        /// Selected file SourcePath
        /// </summary>
        private string m_selectedFilePath = string.Empty;

        /// <summary>
        /// Sotfware version
        /// </summary>
        private string m_selectedSWVersion = string.Empty;

        /// <summary>
        /// FW version
        /// </summary>
        private string m_selectedFWVersion = string.Empty;

        /// <summary>
        /// Exquisitor version
        /// </summary>
        private string m_selectedExqVersion = string.Empty;

        /// <summary>
        /// RemoteCAN version
        /// </summary>
        private string m_selectedRemoteCANVersion = string.Empty;

        /// <summary>
        /// Software file size
        /// </summary>
        private long m_selectedSWSize = 0;

        /// <summary>
        /// FW file size
        /// </summary>
        private long m_selectedFWSize = 0;

        /// <summary>
        /// NK file size
        /// </summary>
        private long m_selectedNKSize = 0;

        /// <summary>
        /// Remote CAN folder size
        /// </summary>
        private long m_selectedRmtCANSize = 0;

        /// <summary>
        /// Location of the new application folder inside the unzipped release folder; set in
        /// UpgradeFirmware and moved into place by UpgradeAppGuiFile.
        /// </summary>
        private string m_newAppGuiFileFolder = string.Empty;

        /// <summary>
        /// Path of the new boot image inside the release folder, consumed by UpgradeNKFile.
        /// </summary>
        private string m_newNKFile = string.Empty;

        /// <summary>
        /// Path of the new RemoteCAN folder inside the release folder, moved by
        /// UpgradeRemoteCANFile when index.xml lists a RemoteCAN entry.
        /// </summary>
        private string m_newRemoteCANFolder = string.Empty;

        /// <summary>
        /// Pipe-separated source addresses that acknowledged the current step, for example
        /// "16|32|"; LogErrorMessage prints it so a timeout shows which modules did answer.
        /// </summary>
        private StringBuilder m_responsedModules = new StringBuilder();

        /// <summary>
        /// Text of the last formatted error, built in LogErrorMessage from ERROR_MESSAGE.
        /// </summary>
        private string m_errMessage = string.Empty;

        /// <summary>
        /// FW folder name
        /// </summary>
        private string m_firmwareFolderName = string.Empty;

        /// <summary>
        /// Active module id
        /// </summary>
        private BlueJayModuleID[] m_activeDevice = null;

        /// <summary>
        /// CRC32 table
        /// </summary>
        private uint[] m_crc32Table = null;

        /// <summary>
        /// Expected 8-byte reply for the DownloadLast step: the 4-byte CRC of the patched
        /// LAST_DATA_DOWNLOAD_ACK, in BitConverter byte order, followed by four zero bytes from
        /// Array.Resize.
        /// </summary>
        private byte[] m_crcVerified = null;

        /// <summary>
        /// Reply the handler is currently waiting for; each step sets it before sending so a reply
        /// arriving right after the write is compared with the right bytes.
        /// </summary>
        private byte[] m_canDataAcknowledge = null;

        /// <summary>
        /// DeviceID
        /// </summary>
        private byte m_deviceID = 0;

        /// <summary>
        /// True if FW upgrade is completed
        /// </summary>
        private bool m_isFwUpgradeComplete = false;

        /// <summary>
        /// True if Log Send CAN Data is enabled
        /// </summary>
        private bool m_isLogSendCANDataEnable = false;

        /// <summary>
        /// True if Log Recv CAN Data is enabled
        /// </summary>
        private bool m_isLogReceiveCANDataEnable = false;

        /// <summary>
        /// True if Remote CAN exists
        /// </summary>
        private bool m_isRemoteCanExist = false;

        /// <summary>
        /// Timeout Msec
        /// </summary>
        private int m_timeoutMsec = 0;

        /// <summary>
        /// Timeout Msec Download Start
        /// </summary>
        private int m_timeoutMsecDownloadStart = 0;

        /// <summary>
        /// Reboot delay Msec
        /// </summary>
        private int m_rebootMsec = 0;

        /// <summary>
        /// Transmit delay Msec
        /// </summary>
        private int m_transmitMsec = 0;

        /// <summary>
        /// Running sum of the source addresses that acknowledged the current step;
        /// ResetResponsedData sets it back to zero.
        /// </summary>
        private int m_moduleAddressReceived = 0;

        /// <summary>
        /// Target sum set by GetActiveDevice from the addresses of the accepted modules; the
        /// handler signals the waiting step once m_moduleAddressReceived equals this value.
        /// </summary>
        private int m_moduleAddressVerified = 0;

        /// <summary>
        /// Bytes left after the full 256-byte blocks, fwData.Length % 256; zero means the file ends
        /// on a block boundary.
        /// </summary>
        private int m_lastPacket = 0;

        /// <summary>
        /// Number of full blocks sent in the DownloadContinue step; reduced by one when there is no
        /// remainder, since that last block goes out in DownloadLast.
        /// </summary>
        private int m_totalPacket = 0;

        /// <summary>
        /// Index of the final full block when the file has no remainder; DownloadLast copies that
        /// block from offset m_totalPacketNoLastBlock * 256.
        /// </summary>
        private int m_totalPacketNoLastBlock = 0;

        /// <summary>
        /// First four bytes of the PCR module's hardware version as an int; GetActiveDevice matches
        /// it against the Name values under InstrumentName.
        /// </summary>
        private int m_pcrVersion = 0;

        /// <summary>
        /// False while the module controller is de-initialised for the transfer; set true once it
        /// is rebuilt, so UpgradeFlash's finally block only rebuilds it when a step has not already
        /// done so.
        /// </summary>
        private bool m_isReInitModules = true;

        /// <summary>
        /// Version list of device.
        /// </summary>
        Dictionary<string, string> devNamefwVerList = new Dictionary<string, string>();

        /// <summary>
        /// Signature for EnableFirmwareUpdatePanel so it can be run through the panel's Invoke with
        /// a boolean argument.
        /// </summary>
        private delegate void UpdateFirmwarePanel(bool isEnable);

        /// <summary>
        /// Perform Flash Upgrade
        /// </summary>
        /// <param name="selectedFilePath"></param>
        /// <param name="fwBinaryFile"></param>
        /// <param name="selectedFileName"></param>
        public void UpgradeFirmware(string selectedFilePath, string fwBinaryFile, string selectedFileName)
        {
            // Every validation failure below closes the progress dialog, shows an error through
            // the status panel's Invoke and returns; the finally block still runs after each
            // return, after a successful run up to the reset call, and after an exception. Checks
            // run in a fixed order because each one depends on the previous: the copy feeds the
            // unzip, the unzip feeds the folder checks, and index.xml values feed the size and
            // version checks.
            try
            {
                // Shown before any file work; every exit path closes it again, at the latest in
                // the finally block.
                Bar.StaticControl.Instance.ShowProgressDialog("Do not remove the USB disk.\nPlease wait...");

                //Get current ShowGreenAction status
                CEventBroker.getInstance().AddPublication("Instrument.SetPerformHardwareInitializationFlag", this, ref SetHardwareInitFlag);

                //Lock the component - mainly used for freecell waiting.
                ComponentLock = true; // Port from test bed.

                //Remove Fw upgrade file before initiation fw upgrade
                if (File.Exists(BluejaySettings.PathCollection.FirmwareUpgradeStage))
                {
                    // The stage file is only ever appended to, so it is deleted first to make the
                    // lines from this run the only ones in it.
                    File.Delete(BluejaySettings.PathCollection.FirmwareUpgradeStage);
                }

                //Copy the reboot file for the next reboot
                CoreIntergration.Instance.CreateUnplannedRebootFile(@"Firmware upgrade");
                // An unplanned-reboot marker was just created; it is removed both before the reset
                // on success and in the finally block, so it remains only if the device stops
                // while this method is running.
                WriteToFwUpgradeStageTextFile("Copy Selected Path.");
                // Copies the zip into the temp folder after deleting every other zip there; the
                // copy is what UnzipSelectedFile reads.
                if (!CopySelectedFileToTempFolder(selectedFilePath))
                {
                    // Remove Loading DLG
                    Bar.StaticControl.Instance.CloseProgressDialog();
                    // Dialogs are shown on the status panel's own thread through Invoke, the same
                    // way in every failure branch below.
                    Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                    {
                        ShowMessageBox("Failed to copy the firmware files to the temporary folder. ", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                    }));
                    return;
                }
                //  Unzip the file
                WriteToFwUpgradeStageTextFile("Unzip zip file.");
                // Extracts into a freshly emptied TempUnzip folder; on failure the else branch at
                // the end shows an unzip error.
                if (UnzipSelectedFile(selectedFileName))
                {
                    // Check there at least have 1 folder in zip file
                    if (!CheckIfThereAreAnyFolders())
                    {
                        // Remove Loading DLG
                        Bar.StaticControl.Instance.CloseProgressDialog();
                        Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                        {
                            ShowMessageBox("The zip folder is empty. Recreate the zip folder and try again.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                        }));
                        return;
                    }

                    //Check whether there more than one folder in zip file
                    DirectoryInfo unzipDirInfo = new DirectoryInfo(m_tempUnzipFilePath);
                    // Exactly one top-level folder must start with "Release_1."; with none, or
                    // with both "Release_1.2" and "Release_1.3" present, the count differs from 1
                    // and the package is rejected.
                    var expectedFolder = unzipDirInfo.GetDirectories().Where(dir => dir.Name.StartsWith("Release_1."));
                    if (expectedFolder.Count() != 1)
                    {
                        // Remove Loading DLG
                        Bar.StaticControl.Instance.CloseProgressDialog();
                        Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                        {
                            // The count is logged inside the invoked delegate, on the panel's
                            // thread, before the dialog is shown.
                            DebugLogger.Instance.AddDebug("FirmwareUpgrade.cs", "UpgradeFirmware()",
                                string.Format("The number of folders in the zip file that starts with \"Release_1.\" is {0}.", expectedFolder.Count()));
                            string message = "Encountered error when validating the zip file.";
                            ShowMessageBox(message, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                        }));
                        return;
                    }

                    //Initialize firmware directory
                    m_firmwareFolderName = expectedFolder.First().Name;

                    // Debug
                    DebugLogger.Instance.AddDebug("FirmwareUpdatePage", "selectedFileNam)", selectedFileName);

                    //Read Index Xml
                    WriteToFwUpgradeStageTextFile("Read index xml.");
                    // Fills the m_selected* version and size fields and m_isRemoteCanExist; the
                    // size and version checks below compare against these fields, so this call has
                    // to come first.
                    if (!ReadInfoFromIndex())
                    {
                        // Remove Loading DLG
                        Bar.StaticControl.Instance.CloseProgressDialog();
                        Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                        {
                            ShowMessageBox("Error reading information from Index.xml. ", MessageBoxCaption.Error,
                                MessageBoxIcon.Error, ButtonType.Ok);
                        }));
                        return;
                    }

                    //Native new file path
                    string firmwareFolderFullPath = Path.Combine(m_tempUnzipFilePath, m_firmwareFolderName);
                    // Paths below are built from the release folder name found above.
                    DebugLogger.Instance.AddDebug("FirmwareUpgrade.cs", "UpgradeFirmware()",
                        string.Format("FirmwareFolderFullPath = {0}", firmwareFolderFullPath));

                    // These three paths are kept in fields for the install steps that run in the
                    // ProcessEnd state of the CAN transfer.
                    m_newAppGuiFileFolder = Path.Combine(firmwareFolderFullPath, APP_FODLER_NAME);
                    m_newNKFile = Path.Combine(firmwareFolderFullPath, NK_FILE_NAME);
                    m_newRemoteCANFolder = Path.Combine(firmwareFolderFullPath, REMOTE_CAN_FOLDER_NAME);
                    // The firmware path passed in by the caller is replaced here by fw.bin inside
                    // the release folder.
                    fwBinaryFile = Path.Combine(firmwareFolderFullPath, FW_BIN_FILE_NAME);

                    // Pre-check file size
                    WriteToFwUpgradeStageTextFile("Check file size");
                    // Compares actual sizes of fw.bin, NK.NB0, the application folder and, if
                    // listed, the RemoteCAN folder against index.xml; any difference rejects the
                    // package.
                    if (!CheckUpgradeFilesSize(fwBinaryFile, m_newNKFile, m_newAppGuiFileFolder, m_newRemoteCANFolder))
                    {
                        // Remove Loading DLG
                        Bar.StaticControl.Instance.CloseProgressDialog();
                        Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                        {
                            ShowMessageBox("Invalid firmware file.", MessageBoxCaption.Error,
                                MessageBoxIcon.Error, ButtonType.Ok);
                        }));
                        return;
                    }
                    // Pre-check dll version compare with native input.
                    WriteToFwUpgradeStageTextFile("Check exquisitor DLL version.");
                    // Compares the file versions of the listed DLLs and the RemoteCAN executable
                    // with the versions in index.xml.
                    if (!CheckFileVersionWithNativeInfo())
                    {
                        // Remove Loading DLG
                        Bar.StaticControl.Instance.CloseProgressDialog();
                        Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                        {
                            ShowMessageBox("Invalid firmware file.", MessageBoxCaption.Error,
                                MessageBoxIcon.Error, ButtonType.Ok);
                        }));
                        return;
                    }

                    // Remove Loading DLG
                    Bar.StaticControl.Instance.CloseProgressDialog();

                    //Upgrade Flash
                    WriteToFwUpgradeStageTextFile("Upgrade flash.");
                    // Runs the whole CAN transfer and, on success, the NK, application and
                    // RemoteCAN installs; false means the transfer failed or was aborted.
                    if (UpgradeFlash(fwBinaryFile, selectedFileName))
                    {
                        // Clean-up after success: the binary, the copied zip under TempUnzip and
                        // the release folder are removed, then the whole TempUnzip folder further
                        // down.
                        File.Delete(fwBinaryFile);
                        File.Delete(Path.Combine(Path.Combine(
                                BluejaySettings.PathCollection.TempPath, TEMP_FOLDER_NAME), selectedFileName));
                        // delete only firmware folder !
                        DirectoryInfo mDir = new DirectoryInfo(firmwareFolderFullPath);
                        // Deletes the release folder recursively; the application and RemoteCAN
                        // folders were already moved out of it by the install steps.
                        Agilent.Instrumentation.Framework.Core.FileIO.Directory.DeleteDirectory(mDir, true);
                        if (File.Exists(Path.Combine(BluejaySettings.PathCollection.TempPath, selectedFileName))) File.Delete(Path.Combine(BluejaySettings.PathCollection.TempPath, selectedFileName));
                        // devNamefwVerList already holds one entry per module that
                        // VerifyFirmwareVersion confirmed, so the manifest gets those entries plus
                        // one for the touch screen software version.
                        devNamefwVerList.Add("TouchScreen", m_selectedSWVersion);
                        WriteToFwUpgradeStageTextFile("Write manifest xml.");
                        // Rewrites the manifest's firmware and DLL version sections; an exception
                        // here is caught below and reported as a failure after UpgradeFlash.
                        WriteToManifestXml(devNamefwVerList);
                        // Two event-log entries record the software change from the running
                        // version to the new one, and the new firmware version.
                        EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "8001", 
                                                      string.Format("{0} - UpgradeFirmware ", AppSetting.ProductName),
                                               string.Format("{0}{1}{2}{3}", "SW: Successfully upgraded ", GenesisSettings.Info.SoftwareVersion, " to ", m_selectedSWVersion));
                        EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "8001", 
                                                      string.Format("{0} - UpgradeFirmware ", AppSetting.ProductName),
                                                string.Format("{0}{1}", "FW: Successfully upgraded to ", m_selectedFWVersion));
                        // Removes anything still left under TempUnzip now that the needed files
                        // are installed.
                        if (Directory.Exists(Path.Combine(BluejaySettings.PathCollection.TempPath, TEMP_FOLDER_NAME)))
                            Directory.Delete(Path.Combine(BluejaySettings.PathCollection.TempPath, TEMP_FOLDER_NAME), true);
                        // Removed before the reset so the next start is not treated as unplanned.
                        CoreIntergration.Instance.DeleteUnplannedRebootFile();

                        EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "8001", 
                                                      string.Format("{0} - UpgradeFirmware ", AppSetting.ProductName),
                                               "Reboot");
                        
                        WriteToFwUpgradeStageTextFile("Reboot machine.");

                        //Delete Fw upgrade file after initiation fw upgrade
                        if (File.Exists(BluejaySettings.PathCollection.FirmwareUpgradeStage))
                        {
                            // The stage file is deleted because the run finished; the next line
                            // then asks the system for a reset through the native
                            // SetSystemPowerState with POWER_STATE_RESET.
                            File.Delete(BluejaySettings.PathCollection.FirmwareUpgradeStage);
                        }

                        // Reboot unconditionally
                        SetSystemPowerState(null, POWER_STATE_RESET, 0);
                    }
                    else
                    {
                        
                        // Remove Loading DLG
                        Bar.StaticControl.Instance.CloseProgressDialog();
                        // Reached when UpgradeFlash returns false; by then UpgradeFlash has
                        // already hidden the status panel and set FWState to Abort.
                        Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                        {
                            ShowMessageBox("Failed to update firmware.\n\nTry the update again. \nIf the problem persists, contact Technical Support.\n\n\n"
                                , MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                        }));
                    }
                }
                else
                {
                    // Remove Loading DLG
                    Bar.StaticControl.Instance.CloseProgressDialog();
                    Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                    {
                        ShowMessageBox("Failed to unzip the selected zip file. ", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                    }));
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, including manifest writing and temp clean-up,
                // ends here; the user is told to power-cycle the instrument and the message is
                // written to the error log.
                Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(delegate
                {
                    ShowMessageBox("Failed to proceed after UpgradeFlash. Power off the instrument for 10 seconds then turn the power back on. "
                        , MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                }));
                ErrorLogger.Instance.AddError("8001", string.Format("{0} - UpgradeFirmware: ", AppSetting.ProductName), ex.Message);
            }
            finally
            {
                // Runs after every return and exception above: removes the reboot marker, releases
                // ComponentLock and closes the progress dialog even if it is already closed.
                CoreIntergration.Instance.DeleteUnplannedRebootFile();
                // Released here so waiting components can continue even when the upgrade failed.
                ComponentLock = false;
                
                //Remove Loading DLG
                Bar.StaticControl.Instance.CloseProgressDialog();
                
                //Reset Hardware Init Green Action back
                if (this.SetHardwareInitFlag != null)
                {
                    // Sends true back to the hardware-init flag subscribers and unregisters the
                    // publication made at the start; skipped when no handler was attached.
                    this.SetHardwareInitFlag(this, new SetHardwareInitializationFlagEvent(true));
                    // The field is set to null after removal so a later run starts with no
                    // leftover handler.
                    CEventBroker.getInstance().RemovePublication("Instrument.SetPerformHardwareInitializationFlag", this, ref SetHardwareInitFlag);
                    this.SetHardwareInitFlag = null;
                }

            }

        }

        /// <summary>
        /// Upgrade Flash with given file
        /// </summary>
        /// <param name="fwBinaryFile"></param>
        /// <param name="selectedFileName"></param>
        public bool UpgradeFlash(string fwBinaryFile, string selectedFileName)
        {
            // Stored again here because UpgradeFlash is public and may be called without
            // UpgradeFirmware.
            m_selectedFileName = selectedFileName;
            // Read before UpgradeFlashSetup because GetActiveDevice uses m_pcrVersion to choose
            // the instrument kind; BitConverter takes the first four bytes in machine byte order.
            m_pcrVersion = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.ThermalCycler.GetHardwareVersion((byte)BlueJayModuleID.PCR), 0);
            try
            {
                // Resets state to ProcessStart, de-initialises the modules, attaches the receive
                // handler and reads the module list, delays and CRC table.
                UpgradeFlashSetup();

                //Evaluate upgrade time
                DateTime upgradeBeginTime = DateTime.Now;

                // The whole binary is held in memory and sliced into blocks by UpgradeState.
                byte[] fwData = GetFirmwareData(fwBinaryFile);
                // Each pass runs one state, which sets the next state itself; the loop ends when
                // ProcessEnd sets m_isFwUpgradeComplete, or by an exception from Abort,
                // SystemReset, an unknown state or a failing install.
                while (!m_isFwUpgradeComplete)
                {
                    // One stage line per state, not per block, since DownloadContinue sends every
                    // full block within a single call.
                    WriteToFwUpgradeStageTextFile(StaticControl.Instance.FWState.ToString());
                    UpgradeState(StaticControl.Instance.FWState, fwData);
                }

                TimeSpan upgradeTotalTime = DateTime.Now.Subtract(upgradeBeginTime);
                double seconds = upgradeTotalTime.TotalSeconds;

                // for debugging
                DebugLogger.Instance.AddDebug(
                                              string.Format(" Firmware Upgrade Success \n FileName: {0} \n ExecutionTime: {1}sec", 
                                              fwBinaryFile, seconds.ToString()));
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from setup or the state loop lands here: it is reported, the
                // method waits 10 seconds, hides the status panel, leaves FWState at Abort for
                // other readers and returns false.
                HandleException.Process(
                    string.Format("\n Firmware Upgrade Exception \n UpgradeFlash(): {0}", ex.Message));
                // Fixed 10-second pause before hiding the panel.
                Thread.Sleep(10000);
                Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(
                    new UpdateFirmwarePanel(EnableFirmwareUpdatePanel),
                    new object[] { false });
                StaticControl.Instance.FWState = FirmwareUpgradeState.Abort;
                return false;
            }
            finally
            {
                ((CANBase)conn.Protocol.Receiver.Handler).CANResponseReceived -= CANResponseReceived_EventHandler;
                // The handler removal above has no effect if ProcessEnd or TimeoutHandling already
                // removed it. If the modules were de-initialised and no step rebuilt them, the
                // controller is rebuilt here so the instrument is usable after a failure.
                if (!m_isReInitModules)
                {
                    CoreIntergration.Instance.CleanModulesController();
                    CoreIntergration.Instance.InitModulesController(false);
                }
            }
        }

        /// <summary>
        /// Upgrade flash setup
        /// </summary>
        private void UpgradeFlashSetup()
        {
            //Initialize upgrade
            StaticControl.Instance.FWState = FirmwareUpgradeState.ProcessStart;
            // Progress counters restart at zero for the new run.
            StaticControl.Instance.FWTotalBlock = 0;
            StaticControl.Instance.FWCurrentBlock = 0;

            // Shows the status panel on its own thread while the transfer runs.
            Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(
            new UpdateFirmwarePanel(EnableFirmwareUpdatePanel),
            new object[] { true });

            //Revert to default for reset module to Bootloader
            CoreIntergration.Instance.DeInitModulesController(false, true);
            // Cleared right after de-initialising so UpgradeFlash's finally block knows the
            // controller needs rebuilding if anything later throws.
            m_isReInitModules = false;

            //Initialize responsed data
            ((CANBase)conn.Protocol.Receiver.Handler).CANResponseReceived += CANResponseReceived_EventHandler;
            // The handler is attached before any frame is sent so no reply can be missed; the
            // completion flag is cleared so the state loop runs.
            m_isFwUpgradeComplete = false;

            //Get Settings
            GetActiveDevice();
            // GetTimeDelay throws when AppSetting.xml is missing, which ends UpgradeFlash through
            // its catch; GetActiveDevice only logs its own errors and leaves m_activeDevice empty.
            GetTimeDelay();

            //Generate crc32
            GenerateCRC32Table();
        }

        /// <summary>
        /// Copy user selected file from source to target
        /// </summary>
        /// <param name="filePath">Selected file from user</param>
        private bool CopySelectedFileToTempFolder(string filePath)
        {
            // Any exception, such as a missing source file or a full disk, is logged and reported
            // as false.
            try
            {
                m_selectedFilePath = filePath;
                // The file name taken from the path is what UnzipSelectedFile later opens from the
                // temp folder.
                m_selectedFileName = Path.GetFileName(m_selectedFilePath);

                #region Clear all zip files in Temp folder
                //clean all zip file
                if (Directory.Exists(m_tempFilePath))
                {
                    // Only files directly in the temp folder are visited; read-only is cleared on
                    // each one before any delete.
                    DirectoryInfo m_tempDirInfo = new DirectoryInfo(m_tempFilePath);
                    foreach (FileInfo fileInfo in m_tempDirInfo.GetFiles())
                    {
                        // The read-only bit is cleared first because deleting a read-only file
                        // throws.
                        if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                        }
                        //Clean other zip file, incase user select different zip package.
                        if (string.Equals(fileInfo.Extension.ToLower(), @".zip")) fileInfo.Delete();
                    }
                }
                #endregion


                // Overwrites an earlier copy with the same name.
                File.Copy(m_selectedFilePath, Path.Combine(m_tempFilePath, m_selectedFileName), true);
                return true;
            }
            catch (Exception ex)
            {
                // Logged without a dialog; the caller shows the copy-failure message.
                ErrorLogger.Instance.AddError("8001", "SelectFirmwareUpdateFile: CopySelectedFileToTempFolder() - ", ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Unzip the selected fw file
        /// </summary>
        /// <param name="selectedFileName"></param>
        private bool UnzipSelectedFile(string selectedFileName)
        {
            // The archive opened is the temp copy named by m_selectedFileName, set in
            // CopySelectedFileToTempFolder.
            try
            {
                // Previous extraction output is deleted so files from an older package cannot
                // affect the folder checks that follow.
                if (Directory.Exists(m_tempUnzipFilePath))
                {
                    DirectoryInfo unzipDirInfo = new DirectoryInfo(m_tempUnzipFilePath);
                    Agilent.Instrumentation.Framework.Core.FileIO.Directory.DeleteDirectory(unzipDirInfo, true);
                }
                // Recreated empty as the extraction target.
                Directory.CreateDirectory(m_tempUnzipFilePath);

                //##Unzip Files 
                using (ZipFile zip = ZipFile.Read(Path.Combine(m_tempFilePath, m_selectedFileName)))
                {
                    // Ionic.Zip extracts every entry, overwriting existing files without asking; a
                    // corrupt or missing archive throws and the method returns false.
                    zip.ExtractAll(m_tempUnzipFilePath, ExtractExistingFileAction.OverwriteSilently);

                    DebugLogger.Instance.AddDebug(CoreIntergration.Instance.User, "8001", 
                                                  string.Format("{0} - Unzip Upgrade Files ", AppSetting.ProductName),
                                            "Successfully unzipped to TempUnzip folder");
                    
                    return true;
                }

            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError("8001", "UnzipSelectedFile: UnzipSelectedFile failed", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Method to check if the zip file contains any folders. This is important
        /// because either the zip file contains 1 main folder or it contains all files
        /// in the zip file.
        /// </summary>
        private bool CheckIfThereAreAnyFolders()
        {
            // Only top-level folders of the extraction are counted; files at the top level are
            // ignored.
            DirectoryInfo unzipDirInfo = new DirectoryInfo(m_tempUnzipFilePath);

            // One or more folders passes; which folder is used is decided by the "Release_1."
            // check in UpgradeFirmware.
            if (unzipDirInfo.GetDirectories().Length >= 1)
            {
                DebugLogger.Instance.AddDebug("FirmwareUpgrade.cs", "CheckIfThereAreAnyFolders()", string.Format("The number of folders in the zip file for firmware upgrade is {0}.", unzipDirInfo.GetDirectories().Length));
                return true;
            }
            else
            {
                DebugLogger.Instance.AddDebug("FirmwareUpgrade.cs", "CheckIfThereAreAnyFolders()", string.Format("The zip file for firmware upgrade contains no any folders."));
                return false;
            }
        }

        /// <summary>
        /// Read information from Index
        /// </summary>
        private bool ReadInfoFromIndex()
        {
            // Any missing file, bad XML or missing attribute throws and is reported as false.
            try
            {
                // Builds TempPath/TempUnzip/ followed by the release folder name and index.xml.
                string indexFile = string.Format(@"{0}{1}", Path.Combine(
                    BluejaySettings.PathCollection.TempPath, TEMP_FOLDER_NAME + @"/"), Path.Combine(
                    m_firmwareFolderName, "index.xml"));

                XmlDocument currentFWIndex = new XmlDocument();
                DebugLogger.Instance.AddDebug("FirmwareUpdatePage", "indexFile", indexFile);
                currentFWIndex.Load(indexFile);
                // Only Binary elements directly under a FWUpdates root are read; each one's type
                // attribute is compared case-insensitively, and unknown types are skipped.
                XmlNodeList nodes = currentFWIndex.SelectNodes("FWUpdates/Binary");

                foreach (XmlNode node in nodes)
                {
                    // A Binary element without a type, version or size attribute causes a
                    // NullReferenceException, which the catch turns into false.
                    if (string.Compare(node.Attributes["type"].Value, "App", true) == 0)
                    {
                        m_selectedSWVersion = node.Attributes["version"].Value;
                        // A size that is not a valid number becomes 0, which then fails the size
                        // check unless the real size is also 0.
                        m_selectedSWSize = ParseStringToLongValue(node.Attributes["size"].Value);
                    }
                    else if (string.Compare(node.Attributes["type"].Value, "FW", true) == 0)
                    {
                        m_selectedFWVersion = node.Attributes["version"].Value;
                        m_selectedFWSize = ParseStringToLongValue(node.Attributes["size"].Value);
                    }
                    else if (string.Compare(node.Attributes["type"].Value, "BootImage", true) == 0)
                    {
                        // For the boot image only the size is used; no version is read.
                        m_selectedNKSize = ParseStringToLongValue(node.Attributes["size"].Value);
                    }
                    else if (string.Compare(node.Attributes["type"].Value, "DLL", true) == 0)
                    {
                        m_selectedExqVersion = node.Attributes["version"].Value;
                    }
                    else if (string.Compare(node.Attributes["type"].Value, REMOTE_CAN_FOLDER_NAME, true) == 0)
                    {
                        m_selectedRemoteCANVersion = node.Attributes["version"].Value;
                        m_selectedRmtCANSize = ParseStringToLongValue(node.Attributes["size"].Value);
                        // Set only when index.xml lists a RemoteCAN entry; it decides whether the
                        // RemoteCAN folder is checked and installed.
                        m_isRemoteCanExist = true;
                    }
                }
                // Later Binary elements of the same type overwrite values from earlier ones.
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError("8001", "SelectFirmwareUpdateFile: ReadVersionFromIndex() - ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Verify Upgrade Files Size, Index xml file information vs files size.
        /// </summary>
        /// <param name="fwpath">Firmware binary file full path</param>
        /// <param name="nkpath">NK file full path</param>
        /// <param name="apppath">User Interface application file folder's full path</param>
        /// <param name="remoteCANpath">Remote CAN file folder's full path</param>
        /// <returns></returns>
        private bool CheckUpgradeFilesSize(string fwpath, string nkpath, string apppath, string remoteCANpath)
        {
            // Every mismatch is added to one message so a single log entry lists all differences;
            // missing files throw from FileInfo.Length and give false.
            try
            {
                StringBuilder message = new StringBuilder();
                bool isSucceed = true;
                long currentAppFileSize = 0;
                long currentRemoteCANFileSize = 0;
                long tempFileSize = 0;
                // checking APP folder
                if (!GetMultipleFolderFileSize(apppath, out currentAppFileSize))
                {
                    // Assigns false and returns it at once; the application folder size is
                    // required for every later comparison.
                    return isSucceed = false;
                }
                // Checking REMOTE CAN
                if (m_isRemoteCanExist)
                {
                    // The RemoteCAN folder is only measured when index.xml listed it.
                    if (!GetMultipleFolderFileSize(remoteCANpath, out currentRemoteCANFileSize))
                    {
                        return isSucceed = false;
                    }
                    if (currentRemoteCANFileSize != m_selectedRmtCANSize)
                    {
                        message = message.AppendLine(string.Format("Remote CAN file size not matched, current-{0}, index-{1}", currentRemoteCANFileSize, m_selectedRmtCANSize));
                        isSucceed = false;
                    }
                }
                // checking FW Index value with file
                tempFileSize = new FileInfo(fwpath).Length;
                // The binary's byte count must equal the FW size from index.xml exactly.
                if (tempFileSize != m_selectedFWSize)
                {
                    // A blank line is added first to separate this entry from any RemoteCAN entry
                    // before it.
                    message = message.AppendLine("").AppendLine(string.Format("Fw file size not matched, current-{0}, index-{1}", tempFileSize, m_selectedFWSize));
                    isSucceed = false;
                }
                // checking NK index value with file
                tempFileSize = new FileInfo(nkpath).Length;
                if (tempFileSize != m_selectedNKSize)
                {
                    message = message.AppendLine(string.Format("NK file size not matched, current-{0}, index-{1}", tempFileSize, m_selectedNKSize));
                    isSucceed = false;
                }
                // checking APP size with Index
                if (currentAppFileSize != m_selectedSWSize)
                {
                    message = message.AppendLine(string.Format("App file size not matched, current-{0}, index-{1}", currentAppFileSize, m_selectedSWSize));
                    isSucceed = false;
                }

                if (!isSucceed)
                {
                    // The mismatch details only go to the log file; the caller shows a generic
                    // invalid-file dialog.
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade:CheckUpgradeFilesSize()", message.ToString(), LogType.LogFileWithoutPopup);
                }
                return isSucceed;
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade:CheckUpgradeFilesSize()", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get folder files total size, including sub-folders.
        /// </summary>
        /// <param name="folderPath">Expected file folder path.</param>
        /// <param name="totalFileSize">Total size of all files found</param>
        /// <returns></returns>
        private bool GetMultipleFolderFileSize(string folderPath, out long totalFileSize)
        {
            // Walks the folder tree breadth-first, using the list as a queue: the first path is
            // processed, its sub-folders are added at the end, and it is then removed. A folder
            // with files of 10 and 20 bytes and a sub-folder holding one 5-byte file gives a total
            // of 35.
            try
            {
                int countFiles = 0;
                int countDirector = 0;
                int numStack = 1;
                FileInfo filesInfo;
                string track = string.Empty;
                totalFileSize = 0;
                // Initial for directory seeking
                List<string> list = new List<string>();
                // The queue starts with the root folder; a missing root throws from GetFiles and
                // gives false.
                list.Add(folderPath);
                while (numStack != 0)
                {
                    // Always takes the oldest queued folder.
                    track = list[0];
                    countFiles = Directory.GetFiles(track).Length;
                    // Get the files in current folder
                    if (countFiles != 0)
                    {
                        // Sizes of all files directly in this folder are added; deeper files are
                        // reached when their folders are dequeued.
                        string[] temp = Directory.GetFiles(track);
                        foreach (string s in temp)
                        {
                            filesInfo = new FileInfo(s);
                            totalFileSize += filesInfo.Length;
                        }
                    }
                    // Get the sub-folder in current folder
                    countDirector = Directory.GetDirectories(track).Length;
                    if (countDirector != 0)
                    {
                        string[] temp = Directory.GetDirectories(track);
                        foreach (string s in temp)
                        {
                            // Sub-folders are queued for later passes.
                            list.Add(s);
                        }
                    }
                    // Read out detected path
                    list.Remove(track);
                    numStack = list.Count;
                }
                // Reached once the queue is empty, meaning every folder below the root was
                // visited.
                return true;
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade:GetMultipleFolderFileSize()", e.StackTrace);
                // The out value is set to 0 on failure and the stack trace, not the message, is
                // logged.
                totalFileSize = 0;
                return false;
            }
        }

        /// <summary>
        /// Get all file version from File Info;
        /// Compare DLL version with native info.
        /// </summary>
        /// <returns></returns>
        private bool CheckFileVersionWithNativeInfo()
        {
            // Builds a map from file path to expected version and compares each file's version
            // with its entry; all mismatches are collected before deciding.
            try
            {
                //Preparing variables for a single file check.
                bool isPass = true;
                StringBuilder messageBuilder = new StringBuilder();
                Dictionary<string, string> currentIndexList = new Dictionary<string, string>();
                string guiPath = Path.Combine(m_tempUnzipFilePath, m_firmwareFolderName);
                string guiFileListFolder = Path.Combine(guiPath, APP_FODLER_NAME);
                string REMOTE_CAN_FOLDER = Path.Combine(guiPath, REMOTE_CAN_FOLDER_NAME);
                // Prepare file list with version index
                currentIndexList.Add(Path.Combine(guiFileListFolder, COMMMON_DLL_IO), m_selectedExqVersion);
                currentIndexList.Add(Path.Combine(guiFileListFolder, COMPACT_DLL_BLUEJAY), m_selectedExqVersion);
                currentIndexList.Add(Path.Combine(guiFileListFolder, COMPACT_DLL_INFRASTRUCTURE), m_selectedExqVersion);
                currentIndexList.Add(Path.Combine(guiFileListFolder, COMPACT_DLL_PROTOCOL_SERVICES), m_selectedExqVersion);
                currentIndexList.Add(Path.Combine(guiFileListFolder, COMPACT_DLL_LOGGING), m_selectedExqVersion);
                // The RemoteCAN executable is checked only when the package contains RemoteCAN,
                // and against its own version.
                if (m_isRemoteCanExist)
                {
                    //Add remote CAN to CheckFileVersion
                    currentIndexList.Add(Path.Combine(REMOTE_CAN_FOLDER, REMOTE_CAN_EXE), m_selectedRemoteCANVersion);
                }
                NativeInfo nativeInfo = new NativeInfo();
                NativeInfo.NativeFileInfo nativeFileInfo;
                string nativeFileName = string.Empty;
                string currentFileVersion = string.Empty;
                foreach (KeyValuePair<string, string> pair in currentIndexList)
                {
                    nativeFileInfo = nativeInfo.GetFileInfo(pair.Key);
                    nativeFileName = Path.GetFileName(pair.Key);
                    currentFileVersion = nativeFileInfo.Version.ToString(4);
                    // string.Compare here is case-sensitive; any difference marks the package as
                    // failing.
                    if (string.Compare(currentFileVersion, pair.Value) != 0)
                    {
                        messageBuilder = messageBuilder.AppendLine(string.Format("Unmatched file version, File name-{0}, Version-{1}, Index-{2}", nativeFileName, currentFileVersion, m_selectedExqVersion));
                        isPass = false;
                    }
                }
                // Failure is decided only after every file has been checked so all mismatches
                // appear in one log entry.
                if (!isPass)
                {
                    // Details of the mismatch are only written to the log file.
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade:CheckFileVersionWithNativeInfo()", messageBuilder.ToString(), LogType.LogFileWithoutPopup);
                }
                return isPass;
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade:CheckFileVersionWithNativeInfo()", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Parse string to long value, 0 if it cannot be parsed
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private long ParseStringToLongValue(string value)
        {
            // Returns 0 for anything long.Parse rejects: "1024" gives 1024, while "abc", an empty
            // string, null or a value beyond the long range give 0.
            long result = 0;
            try
            {
                result = long.Parse(value);
            }
            catch (Exception)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Validate input string with Enum T
        /// </summary>
        /// <typeparam name="T">Enumerator to be validated with</typeparam>
        /// <param name="value">String to validate</param>
        /// <returns>Instance of T</returns>
        private static T GetEnumValue<T>(string value)
        {
            try
            {
                // Enum.Parse ignores case, but Enum.IsDefined with a string checks the exact
                // member name, so "gantryx" for a member named "GantryX" parses and is then
                // rejected; a numeric string such as "5" is rejected the same way. Both failures,
                // and any parse error, throw the same "Unsupported Enum" message.
                T newValue = (T)Enum.Parse(typeof(T), value, true);
                if (!Enum.IsDefined(typeof(T), value))
                {
                    throw new Exception(string.Format("Unsupported Enum {0}", typeof(T).Name));
                }
                return newValue;
            }
            catch
            {
                throw new Exception(string.Format("Unsupported Enum {0}", typeof(T).Name));
            }
        }

        /// <summary>
        /// Get active device from settings
        /// Based on the AppSetting.xml content, get the available devices to perform fw upgrade.
        /// </summary>
        private void GetActiveDevice()
        {
            // Reads AppSetting.xml and sets the target address m_deviceID, the accepted modules in
            // m_activeDevice, their address sum in m_moduleAddressVerified, and the two logging
            // switches. Errors are logged and not rethrown.
            string moduleName = string.Empty;
            string moduleVersion = string.Empty;
            string instrumentVersion = string.Empty;
            string filePath = CommLayer.Path + APP_SETTING_FILE_PATH;

            // Starts empty so a failed read leaves zero accepted modules rather than the list from
            // an earlier run.
            m_activeDevice = new BlueJayModuleID[] { };
            try
            {
                if (File.Exists(filePath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(filePath);
                    XmlElement root = xmlDoc.DocumentElement;
                    XmlNode firmwareUpgradeNode = root.SelectSingleNode(FIRMWARE_UPGRADE_NODE);
                    XmlNode instrumentNameNode = root.SelectSingleNode(INSTRUMENT_NAME_NODE);
                    BlueJayModuleID registerModule;

                    bool isBroadCast = false;
                    bool isYes = false;
                    int i;
                    // The module list is taken as the first child of the FirmwareUpgrade node, the
                    // same node as XML_MODULE_NODE index 0.
                    int firmwareCount = firmwareUpgradeNode.FirstChild.ChildNodes.Count;
                    int j;
                    int instrumentCount = instrumentNameNode.ChildNodes.Count;

                    // Children 0 and 1 of the debug node switch logging of sent and received
                    // frames; their Enable values must parse with Convert.ToBoolean.
                    m_isLogSendCANDataEnable = Convert.ToBoolean(firmwareUpgradeNode.ChildNodes[XML_DEBUG_MODE].ChildNodes[0].Attributes[XML_ATTRIBUTES_ENABLE].Value);
                    m_isLogReceiveCANDataEnable = Convert.ToBoolean(firmwareUpgradeNode.ChildNodes[XML_DEBUG_MODE].ChildNodes[1].Attributes[XML_ATTRIBUTES_ENABLE].Value);

                    m_moduleAddressVerified = 0; // Reset Status only

                    // Get Instrument Version - This FW version compared with XML template
                    for (j = 0; j < instrumentCount; j++)
                    {
                        // Looks for the InstrumentName entry whose numeric Name equals
                        // m_pcrVersion; when none matches, the last entry is used. For
                        // m_pcrVersion 3 and Names "1" and "2", the entry named "2" supplies
                        // InstrumentVer.
                        moduleVersion = instrumentNameNode.ChildNodes[j].Attributes[XML_ATTRIBUTES_NAME].Value;
                        // int.Parse throws on a non-numeric Name, which ends the method through
                        // the catch with the device list still empty.
                        if ((m_pcrVersion == int.Parse(moduleVersion)) || j == instrumentCount - 1)
                        {
                            instrumentVersion = instrumentNameNode.ChildNodes[j].Attributes[XML_ATTRIBUTES_VERSION_PCR].Value;
                            break;
                        }
                    }

                    for (i = 0; i < firmwareCount; i++)
                    {
                        moduleName = firmwareUpgradeNode.ChildNodes[XML_MODULE_NODE].ChildNodes[i].Attributes[XML_ATTRIBUTES_NAME].Value;
                        // A module name that is not a member of the enum throws, ending the read
                        // at that entry.
                        registerModule = (BlueJayModuleID)Enum.Parse(typeof(BlueJayModuleID), moduleName, true);
                        isYes = Convert.ToBoolean(firmwareUpgradeNode.ChildNodes[XML_MODULE_NODE].ChildNodes[i].Attributes[XML_ATTRIBUTES_ENABLE].Value);
                        if (isYes)
                        {
                            // An enabled broadcast entry makes the broadcast address the
                            // destination and lets every following valid module be added without
                            // stopping.
                            if (registerModule == BlueJayModuleID.BroadCast)
                            {
                                isBroadCast = true;
                                m_deviceID = (byte)registerModule;
                            }
                            else
                            {
                                // With no InstrumentName entries, or an unknown kind, the first
                                // enabled non-broadcast module causes an exception.
                                if (instrumentVersion != "PreLP" && instrumentVersion != "LP")
                                {
                                    throw new Exception("GetDeviceID(): Undefined machine" + filePath);
                                }
                                if (IsValidInstrument(instrumentVersion, registerModule))
                                {
                                    // Current valid device will be recorded in device List.
                                    m_moduleAddressVerified += (int)registerModule;
                                    Array.Resize(ref m_activeDevice, m_activeDevice.Length + 1);
                                    m_activeDevice[m_activeDevice.Length - 1] = registerModule;
                                    // Without an earlier broadcast entry, the first valid module
                                    // becomes the only target and the loop stops, so the order of
                                    // entries in the XML decides whether several modules are
                                    // upgraded.
                                    if (!isBroadCast)
                                    {
                                        // only assigns to first valid module, the rest records in device list continue.
                                        m_deviceID = (byte)registerModule;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Raised inside the try, so a missing file is only logged.
                    throw new Exception("GetDeviceID(): Failed To Access " + filePath);
                }
            }
            catch (Exception e)
            {
                // Errors are logged here without rethrowing, so UpgradeFlashSetup continues with
                // whatever was read before the failure.
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade: GetActiveDevice() - ", e.Message);
            }
        }

        /// <summary>
        /// Get time delay from settings
        /// </summary>
        private void GetTimeDelay()
        {
            // Reads four millisecond values from the delay node in fixed child order: reply
            // timeout, wait after reboot, pause after each sent frame, and the reply timeout for
            // the download-start step.
            string filePath = CommLayer.Path + APP_SETTING_FILE_PATH;

            if (File.Exists(filePath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filePath);
                XmlElement root = xmlDoc.DocumentElement;
                XmlNode firmwareUpgradeNode = root.SelectSingleNode(FIRMWARE_UPGRADE_NODE);
                // Convert.ToInt32 throws on non-numeric text; unlike GetActiveDevice, this method
                // lets the exception reach UpgradeFlash's catch.
                m_timeoutMsec = Convert.ToInt32(firmwareUpgradeNode.ChildNodes[XML_DELAY_NODE].ChildNodes[0].Attributes[XML_ATTRIBUTES_VALUE].Value);
                m_rebootMsec = Convert.ToInt32(firmwareUpgradeNode.ChildNodes[XML_DELAY_NODE].ChildNodes[1].Attributes[XML_ATTRIBUTES_VALUE].Value);
                m_transmitMsec = Convert.ToInt32(firmwareUpgradeNode.ChildNodes[XML_DELAY_NODE].ChildNodes[2].Attributes[XML_ATTRIBUTES_VALUE].Value);
                m_timeoutMsecDownloadStart = Convert.ToInt32(firmwareUpgradeNode.ChildNodes[XML_DELAY_NODE].ChildNodes[3].Attributes[XML_ATTRIBUTES_VALUE].Value);
            }
            else
            {
                // A missing settings file also throws, ending the upgrade before any frame is
                // sent.
                throw new Exception("GetTimeDelay(): Failed To Access " + filePath);
            }
        }

        /// <summary>
        /// Check if machine is Possible for firmware upgrade
        /// </summary>
        /// <param name="instrumentName"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public bool IsValidInstrument(string instrumentName, BlueJayModuleID moduleName)
        {
            // PreLP accepts every module except Heater and BroadCast; LP accepts every module
            // except Magnet, Shaker and BroadCast; any other kind is rejected. BroadCast is
            // handled separately by GetActiveDevice.
            bool isValidInstrument = false;

            if (instrumentName == "PreLP" && moduleName != BlueJayModuleID.Heater && moduleName != BlueJayModuleID.BroadCast)
            {
                isValidInstrument = true;
            }
            else if (instrumentName == "LP" && !(moduleName == BlueJayModuleID.Magnet || moduleName == BlueJayModuleID.Shaker || moduleName == BlueJayModuleID.BroadCast))
            {
                // Names are compared case-sensitively, so "lp" is not treated as "LP".
                isValidInstrument = true;
            }

            return isValidInstrument;
        }

        /// <summary>
        /// Enable / Disable UI
        /// </summary>
        /// <param name="isEnable"></param>
        private void EnableFirmwareUpdatePanel(bool isEnable)
        {
            // Shows the status panel for true and hides it for false.
            ShowContainer("FWUpgradeStatusPanel", isEnable);
        }

        /// <summary>
        /// Check firmware version
        /// </summary>
        private bool VerifyFirmwareVersion()
        {
            // Runs in ProcessEnd after the controller is rebuilt: each accepted module is asked
            // for its version through its own controller, every module must report the same
            // version and it must equal the FW version from index.xml.
            string filePath = XML_MANIFEST_FILE;
            string firmwareVersion = string.Empty;

            try
            {
                // The manifest file only has to exist here; it is read and written later by
                // WriteToManifestXml.
                if (File.Exists(filePath))
                {
                    int i;
                    BlueJayModuleID moduleName;
                    // Replaced by the reply array of whichever controller call matches the module.
                    byte[] canResponseData = new byte[8];
                    byte address = 0;
                    for (i = 0; i < m_activeDevice.Length; i++)
                    {
                        moduleName = m_activeDevice[i];
                        address = (byte)moduleName;
                        switch (moduleName)
                        {
                            case BlueJayModuleID.GantryX:
                                canResponseData = CoreIntergration.Instance.ModuleController.GantryXYZ.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.GantryY:
                                canResponseData = CoreIntergration.Instance.ModuleController.GantryXYZ.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.GantryZ:
                                canResponseData = CoreIntergration.Instance.ModuleController.GantryXYZ.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.Pipette:
                                canResponseData = CoreIntergration.Instance.ModuleController.Pipette.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.PCR:
                                canResponseData = CoreIntergration.Instance.ModuleController.ThermalCycler.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.Heater:
                                canResponseData = CoreIntergration.Instance.ModuleController.HSM.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.Shaker:
                                canResponseData = CoreIntergration.Instance.ModuleController.HSM.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.Magnet:
                                canResponseData = CoreIntergration.Instance.ModuleController.HSM.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.Chiller:
                                canResponseData = CoreIntergration.Instance.ModuleController.Chiller.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.BarcodeScanner:
                                canResponseData = CoreIntergration.Instance.ModuleController.Barcode.GetFirmwareVersion(address);
                                break;
                            case BlueJayModuleID.PowerMisc:
                                canResponseData = CoreIntergration.Instance.ModuleController.PowerMiscModule.GetFirmwareVersion(address);
                                break;
                            default:
                                // Any module without a case here, such as BroadCast, throws and
                                // ends the upgrade.
                                throw new Exception("GetFirmwareVersion(): Undefined Module " + moduleName);
                        }

                        // The previous module's version is passed in; GetFirmwareVersion returns
                        // an empty string when this module reports something different, so mixed
                        // versions fail.
                        firmwareVersion = GetFirmwareVersion(firmwareVersion, canResponseData);
                        if (!string.IsNullOrEmpty(firmwareVersion))
                        {
                            // Returning false makes ProcessEnd throw, so no files are installed
                            // when a module reports another version.
                            if (string.Compare(firmwareVersion, m_selectedFWVersion) != 0)
                            {
                                return false;
                            }
                            // This line is just for trace off what module already enabled to upgrade fw.
                            devNamefwVerList.Add(Convert.ToString(moduleName), firmwareVersion);
                        }
                        else
                        {
                            // Reached when this module's version differed from the previous
                            // module's.
                            return false;
                        }
                    }
                    DebugLogger.Instance.AddDebug("\n Firmware Version: " + firmwareVersion);
                    return true;
                }
                else
                {
                    throw new Exception("GetFirmwareVersion(): Failed To Access " + filePath);
                }
            }
            catch (Exception e)
            {
                // Reported and rethrown, so the exception ends the state loop in UpgradeFlash.
                HandleException.Process(
                    string.Format("\n Firmware Upgrade \n GetFirmwareVersion() Exception: {0}", e.Message));
                throw;
            }
        }



        /// <summary>
        /// Update FW version for each machine
        /// </summary>
        /// <param name="deviceNamefwVersionList">List of Device Name and FW version</param>
        private void WriteToManifestXml(Dictionary<string, string> deviceNamefwVersionList)
        {
            try
            {
                // The manifest is loaded, both version sections are rebuilt, and the file is saved
                // with its read-only bit cleared before and set again after.
                string filePath = XML_MANIFEST_FILE;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filePath);
                XmlElement root = xmlDoc.DocumentElement;
                // Rebuilds the firmware section from devNamefwVerList, which
                // CheckAndUpdateManifestXml clears when it finishes.
                CheckAndUpdateManifestXml(xmlDoc, root, APP_MANIFEST_FW_NODE, devNamefwVerList);
                // Added after the list was cleared, so the DLL section is rebuilt from this single
                // entry only.
                devNamefwVerList.Add(XML_ATTRIBUTES_EXQ_NAME, m_selectedExqVersion);
                CheckAndUpdateManifestXml(xmlDoc, root, APP_MANIFEST_EXQ_NODE, devNamefwVerList);

                //Enable RW
                FileInfo BluejayVersionXML = new FileInfo(XML_MANIFEST_FILE);
                // Saving over a read-only file fails, so the attribute is set to Normal first and
                // back to ReadOnly after the save.
                BluejayVersionXML.Attributes = FileAttributes.Normal;

                //Save updated FW Version into BluejayVersion.xml
                xmlDoc.Save(XML_MANIFEST_FILE);

                //Disable RW
                BluejayVersionXML.Attributes = FileAttributes.ReadOnly;
            }
            catch (Exception e)
            {
                HandleException.Process(
                    string.Format("\n Firmware Upgrade \n UpgradeManifestFWVer() Exception: {0}", e.Message));
                // Rethrown so UpgradeFirmware's catch reports the failure.
                throw;
            }
        }

        /// <summary>
        /// For Upgrade Manifest File - Used to replace the lots of duplicated codes
        /// </summary>
        private void CheckAndUpdateManifestXml(XmlDocument xmlDoc, XmlElement root, string selectedNode, Dictionary<string, string> deviceNamefwVersionList)
        {
            // Makes one section of the manifest hold exactly the dictionary's entries: matching
            // items get the new Value, items not in the dictionary are removed, and leftover
            // entries are appended. Existing [GantryX, Heater] with entries for GantryX and
            // TouchScreen ends as GantryX updated, Heater removed, TouchScreen added.
            int matchAddress = 0;
            int nodeCount = 0;
            string selectedStringPath = selectedNode;
            string deviceName = string.Empty;
            try
            {
                // The section is searched as a child of the root by its plain element name.
                XmlNode selectedNodes = root.SelectSingleNode(selectedNode);

                //If the original XML is Empty -Create root node for BluejayControl
                if (selectedNodes == null)
                {
                    // A missing section is created as an empty child of the document element and
                    // selected again.
                    XmlNode FW_Manifestnode = xmlDoc.CreateElement(selectedStringPath);
                    xmlDoc.DocumentElement.AppendChild(FW_Manifestnode);
                    selectedNodes = root.SelectSingleNode(selectedNode);
                }

                //Update FW Version
                nodeCount = selectedNodes.ChildNodes.Count;
                // Children are visited from last to first so removing one does not shift the
                // indexes still to be visited.
                while (nodeCount > 0)
                {
                    nodeCount--;
                    // A child without a Name attribute throws, which is logged and rethrown.
                    deviceName = selectedNodes.ChildNodes[nodeCount].Attributes["Name"].Value;
                    //Check ManifestXmlpath FW_Manifestnode
                    if (deviceNamefwVersionList.ContainsKey(deviceName))
                    {
                        matchAddress = nodeCount;
                        // Matched entries are removed from the dictionary so only new names remain
                        // for the append loop.
                        selectedNodes.ChildNodes[matchAddress].Attributes[XML_ATTRIBUTES_VALUE].Value = deviceNamefwVersionList[deviceName];
                        deviceNamefwVersionList.Remove(deviceName);
                    }
                    else selectedNodes.ChildNodes[nodeCount].ParentNode.RemoveChild(selectedNodes.ChildNodes[nodeCount]);
                }
                // Each remaining entry becomes an Item element with Name and Value attributes.
                foreach (KeyValuePair<string, string> pair in deviceNamefwVersionList)
                {
                    // Now adding fw list to Manifest
                    XmlElement newFWElement = xmlDoc.CreateElement("Item");
                    selectedNodes.AppendChild(newFWElement);
                    XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("Name");
                    xmlAttribute.Value = pair.Key;
                    newFWElement.Attributes.Append(xmlAttribute);
                    xmlAttribute = xmlDoc.CreateAttribute(XML_ATTRIBUTES_VALUE);
                    newFWElement.Attributes.Append(xmlAttribute);
                    xmlAttribute.Value = pair.Value;
                }
                // Clears the shared field list; in the call path from WriteToManifestXml this is
                // the same dictionary that was passed in.
                devNamefwVerList.Clear();
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade: CheckAndUpdateManifestXml", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Upgrade NK FIle
        /// </summary>
        private void UpgradeNKFile()
        {
            // Three names in the application root: NK.NB0 is the live image, oldNK.NB0 the backup
            // of the previous one and newNK.NB0 a staging copy. The new image is staged, the live
            // one backed up, the staged copy moved into place and the staging copy deleted.
            string appPath = Path.Combine(@"/" + AppSetting.AppRootFolder, NK_FILE_NAME);
            string oldNKNB0 = Path.Combine(@"/" + AppSetting.AppRootFolder, "oldNK.NB0");
            string newNKNB0 = Path.Combine(@"/" + AppSetting.AppRootFolder, "newNK.NB0");

            try
            {
                // With no live image yet, the new one is copied straight into place at the end.
                if (File.Exists(appPath))
                {
                    FileInfo AppNKFile = new FileInfo(appPath);
                    // Attributes are set to Normal so the files can be overwritten or deleted.
                    AppNKFile.Attributes = FileAttributes.Normal;

                    FileInfo newNKFile = new FileInfo(m_newNKFile);
                    newNKFile.Attributes = FileAttributes.Normal;

                    if (File.Exists(newNKNB0))
                    {
                        FileInfo backUpNewNK = new FileInfo(newNKNB0);
                        backUpNewNK.Attributes = FileAttributes.Normal;
                        File.Delete(newNKNB0);
                    }
                    // Stages the new image next to the live one before anything is replaced.
                    File.Copy(m_newNKFile, newNKNB0, true);        //Backup newNK

                    // The staging copy exists at this point, so this branch runs whenever an older
                    // backup also exists; that backup is replaced by the current image.
                    if (File.Exists(newNKNB0) && File.Exists(oldNKNB0)) //both files exist in HD
                    {
                        //Delete oldNK
                        FileInfo backUpOldNK = new FileInfo(oldNKNB0);
                        backUpOldNK.Attributes = FileAttributes.Normal;
                        // The old backup is deleted before being rewritten from the live image.
                        File.Delete(oldNKNB0);
                        //Copy current NK to oldNK
                        File.Copy(appPath, oldNKNB0, true);            //Backup oldNK


                        //Delete current NK (should be oldNK)
                        FileInfo AppFile = new FileInfo(appPath);
                        AppFile.Attributes = FileAttributes.Normal;
                        // The live image is deleted and then replaced from the staging copy.
                        File.Delete(appPath);
                        //Copy NewNK to CurrentNK
                        File.Copy(newNKNB0, appPath, true);

                        //Delete NewNK
                        FileInfo backUpNewNK = new FileInfo(newNKNB0);
                        backUpNewNK.Attributes = FileAttributes.Normal;
                        // The staging copy is removed once the live image has been replaced.
                        File.Delete(newNKNB0);
                    }
                    else if (File.Exists(appPath) || File.Exists(oldNKNB0)) //Only one exist
                    {
                        // Reached when there is no older backup; the live image is copied to
                        // oldNK.NB0 first, then replaced as in the branch above.
                        File.Copy(appPath, oldNKNB0, true);            //Backup oldNK

                        //Delete current NK (should be oldNK)
                        FileInfo AppFile = new FileInfo(appPath);
                        AppFile.Attributes = FileAttributes.Normal;
                        File.Delete(appPath);
                        //Copy NewNK to CurrentNK
                        File.Copy(newNKNB0, appPath, true);

                        //Delete NewNK
                        FileInfo backUpNewNK = new FileInfo(newNKNB0);
                        backUpNewNK.Attributes = FileAttributes.Normal;
                        File.Delete(newNKNB0);
                    }
                }
                else
                {
                    // First install: no backup is made because there is no live image.
                    File.Copy(m_newNKFile, appPath, true);
                }

                DebugLogger.Instance.AddDebug(CoreIntergration.Instance.User, "8001", 
                                         string.Format("{0} - UpgradeNKFile ", AppSetting.ProductName),
                                         "Successfully copy to Hardisk");
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade: Copy UpgradeNKFile failed", e.Message);
                // Rethrown so the failure ends the state loop and UpgradeFlash returns false.
                throw;
            }
        }

        /// <summary>
        /// Upgrade Application and AppGuiFile
        /// </summary>
        private void UpgradeAppGuiFile()
        {
            try
            {
                // The new application folder is placed at FirmwareUpgrade/ plus APP_FODLER_NAME
                // under the application root.
                string destinationFolder = Path.Combine(@"/" + AppSetting.AppRootFolder,
                                                    @"FirmwareUpgrade/" + APP_FODLER_NAME);

                //Check whether the FirmwareUpgrade folder is created or not
                if (Directory.Exists(Path.Combine(@"/" + AppSetting.AppRootFolder, "FirmwareUpgrade")))
                {
                    // An earlier copy at the destination is deleted because Directory.Move fails
                    // when the target already exists.
                    if (Directory.Exists(destinationFolder))
                    {
                        //clear directory files 
                        DirectoryInfo destinationFolderInfo = new DirectoryInfo(destinationFolder);
                        Agilent.Instrumentation.Framework.Core.FileIO.Directory.DeleteDirectory(destinationFolderInfo, true);
                    }
                }
                else
                {
                    // Creates the FirmwareUpgrade parent so the move has somewhere to go.
                    Directory.CreateDirectory(Path.Combine(@"/" + AppSetting.AppRootFolder, "FirmwareUpgrade"));
                }
                // Moved rather than copied, so the folder leaves the unzipped release folder.
                Directory.Move(m_newAppGuiFileFolder, destinationFolder);

                if (Directory.Exists(destinationFolder))
                {
                    DebugLogger.Instance.AddDebug(CoreIntergration.Instance.User, "8001", 
                                                  string.Format("{0} - UpgradeAppGuiFile ", AppSetting.ProductName),
                                            "Successfully copy to FirmwareUpgrade folder");
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade: Copy UpgradeAppGuiFile failed", e.Message);
                // Rethrown so UpgradeState and then UpgradeFlash see the failure.
                throw;
            }
        }

        /// <summary>
        /// Upgrade RemoteCAN
        /// </summary>
        private void UpgradeRemoteCANFile()
        {
            try
            {
                //Check the existing RemoteCAN folder
                if (Directory.Exists(REMOTE_CAN_DESTINATION_FOLDER))
                {
                    // The installed RemoteCAN folder is removed so the move below can recreate it;
                    // read-only is cleared on its top-level files first.
                    DirectoryInfo remoteCANDestinationFolderInfo = new DirectoryInfo(REMOTE_CAN_DESTINATION_FOLDER);
                    RemoveReadOnlyAttributes(remoteCANDestinationFolderInfo);
                    Agilent.Instrumentation.Framework.Core.FileIO.Directory.DeleteDirectory(remoteCANDestinationFolderInfo, true);
                }
                else
                {
                    // Only the parent is created; the RemoteCAN folder itself is created by the
                    // move.
                    Directory.CreateDirectory(Path.GetDirectoryName(REMOTE_CAN_DESTINATION_FOLDER));
                }

                // Clears read-only on the top-level files of the new folder before it is moved
                // into place.
                RemoveReadOnlyAttributes(m_newRemoteCANFolder);
                Directory.Move(m_newRemoteCANFolder, REMOTE_CAN_DESTINATION_FOLDER);

                if (Directory.Exists(REMOTE_CAN_DESTINATION_FOLDER))
                {
                    DebugLogger.Instance.AddDebug(CoreIntergration.Instance.User, "8001", 
                                                  string.Format("{0} - UpgradeRemoteCANFile ", AppSetting.ProductName),
                                              "Successfully copy to RemoteCAN folder");
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade: Copy UpgradeRemoteCANFile failed", e.Message);
                // Rethrown after logging, like the other install steps.
                throw;
            }
        }

        /// <summary>
        /// Exception Considered: FileStream declaration
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private byte[] GetFirmwareData(string filePath)
        {
            // Reads the whole file into an array sized to the file length; a missing file throws
            // instead of returning null.
            byte[] fwData = null;
            if (File.Exists(filePath))
            {
                // Opened with FileMode.Open and disposed by the using block.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                {
                    int data = 0;
                    int i = 0;
                    long position = fileStream.Length;
                    fwData = new byte[position];

                    // Bytes are read one at a time until ReadByte returns -1 at end of stream.
                    while ((data = fileStream.ReadByte()) != -1)
                    {
                        fwData[i] = (byte)data;
                        i++;
                    }
                }
            }
            else
            {
                // This exception ends UpgradeFlash through its catch before any frame is sent.
                throw new Exception("GetFirmwareData(): Failed To Access " + filePath);
            }

            return fwData;
        }

        /// <summary>
        /// Generate the CRC32 lookup table
        /// </summary>
        private uint[] GenerateCRC32Table()
        {
            // Builds a 256-entry MSB-first table: each index is placed in the top byte and shifted
            // eight times, XORing the polynomial whenever the top bit falls out. Index 1 reaches
            // 0x80000000 after seven shifts, and the eighth gives exactly 0x04C11DB7.
            m_crc32Table = new uint[0x100];
            uint checksum = 0;

            for (uint reg = 0; reg <= 0xFF; reg++)
            {
                checksum = reg << 24;
                for (uint j = 0; j < 8; j++)
                {
                    // Shift left and apply the polynomial only when the top bit was set.
                    checksum = (checksum << 1) ^ (((checksum & 0x80000000) > 0) ? 0x04c11db7u : 0);
                }
                m_crc32Table[reg] = checksum;
            }

            return m_crc32Table;
        }

        /// <summary>
        /// Calculate CRC32 of the given data.
        /// </summary>
        /// <param name="canData"></param>
        /// <returns></returns>
        private uint CRC32(byte[] canData)
        {
            // Table-driven CRC with initial value 0xFFFFFFFF, no bit reflection and no final XOR,
            // which are the CRC-32/MPEG-2 parameters. An empty array returns 0xFFFFFFFF.
            uint checksum = 0xFFFFFFFF;
            uint polynomial = CRC32_POLYNOMIAL;
            uint[] crcTable = null;

            // Rebuilds the lookup table when it has not been built or when entry 128 differs from
            // the polynomial.
            if (m_crc32Table == null || m_crc32Table[128] != polynomial)
                crcTable = GenerateCRC32Table();
            else
                crcTable = m_crc32Table;

            for (uint crcIndex = 0; crcIndex < canData.Length; crcIndex++)
            {
                // The top byte of the running value is XORed with the next data byte to pick the
                // table entry, then the value shifts left by one byte.
                checksum = (checksum << 8) ^ m_crc32Table[(checksum >> 24 ^ canData[crcIndex]) & 0xFF];
            }

            // Callers turn the result into four bytes with BitConverter, so the byte order on the
            // bus is that of the machine.
            return checksum;
        }

        /// <summary>
        /// Send a firmware upgrade payload to the active device over CAN.
        /// </summary>
        /// <param name="payload"></param>
        private void SendCANMessage(byte[] payload)
        {
            // Builds one frame for m_deviceID, which is either the first accepted module or the
            // broadcast address, writes it and then pauses m_transmitMsec. Write errors are logged
            // and not rethrown, so a lost frame only shows up as a reply timeout.
            bool isNotBroadCast = true;
            byte srcAddress = TOUCH_SCREEN;
            byte dstAddress = m_deviceID;
            // CAN2_PROTOCOL is a constant true, so protocol 2 is always passed.
            int protocol = CAN2_PROTOCOL ? 2 : 1;
            byte setByte = SET_VAR;
            byte destByte = FIRMWARE_UPGRADE;

            try
            {
                
                // GetCANFormat and Write belong to the CAN handler taken from the connection.
                CANData canData = ((CANBase)conn.Protocol.Receiver.Handler).GetCANFormat(isNotBroadCast, srcAddress, 
                    dstAddress, protocol, setByte, destByte, payload);
                ((CANBase)conn.Protocol.Receiver.Handler).Write(canData);
                
                // Sent frames are logged only when the send-logging switch in AppSetting.xml is
                // enabled.
                if (m_isLogSendCANDataEnable) LogCANData(canData);
                // Runs after every frame: a 512 KB file is 2048 blocks of 33 frames, 67,584 frames
                // in all, so a 1 ms delay adds at least about 68 seconds.
                Thread.Sleep(m_transmitMsec);
            }
            catch (Exception e)
            {
                // The exception is logged and dropped; the step then waits for a reply that may
                // not come.
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade: SendCANMessage() - ", e.Message);
            }
        }

        /// <summary>
        /// Build the firmware version string from the CAN response.
        /// </summary>
        /// <param name="fwDataStr"></param>
        /// <param name="fwDataByte"></param>
        /// <returns></returns>
        private string GetFirmwareVersion(string fwDataStr, byte[] fwDataByte)
        {
            // Needs at least six bytes: bytes 0 and 1 are used as they are, and bytes 2-3 and 4-5
            // are each joined as high*256+low and padded to four digits. Bytes [1,2,0,3,0,4] give
            // "1.2.0003.0004".
            string versionMBoot = fwDataByte[0].ToString();
            string versionMGRB = fwDataByte[1].ToString();
            string versionMFW = ((fwDataByte[2] * DATA_BLOCK_SIZE) + (fwDataByte[3])).ToString("0000");
            string versionAFW = ((fwDataByte[4] * DATA_BLOCK_SIZE) + (fwDataByte[5])).ToString("0000");

            string fwVersion = String.Format("{0}.{1}.{2}.{3}", versionMBoot, versionMGRB, versionMFW, versionAFW);

            // Returns an empty string when a previous version was given and differs from this one;
            // with no previous version, or an equal one, the new string is returned.
            return (!(fwDataStr == string.Empty) && !string.Equals(fwDataStr, fwVersion)) ? string.Empty : fwVersion;
        }

        /// <summary>
        /// Track purposed for the upgrade process. OK.
        /// </summary>
        /// <param name="data"></param>
        private void LogCANData(CANData data)
        {
            string formatString = string.Empty;
            // Source 0x01 is the TOUCH_SCREEN address used for frames sent here, so those print
            // with ">>" and all others with "<<".
            if (data.SourceAddress == 0x01) formatString = ">>{0}, SrcID:{1}, DstID:{2}, SendByte:{3}";
            else formatString = "<<{0}, SrcID:{1}, DstID:{2}, RespByte:{3}";

            // Time is written in 12-hour form, followed by addresses in hex and the payload as
            // dash-separated hex bytes.
            DebugLogger.Instance.AddDebug(string.Format(formatString, DateTime.Now.ToString("hh:mm:ss tt"),
                data.SourceAddress.ToString("X2"), data.DestinationAddress.ToString("X2"), BitConverter.ToString(data.DataBytes)));

        }

        /// <summary>
        /// Upgrade process state machine - CAN transmission of firmware data.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="fwData"></param>
        private void UpgradeState(FirmwareUpgradeState state, byte[] fwData)
        {
            // Runs one step of the transfer and writes the next step into
            // StaticControl.Instance.FWState. The normal order is ProcessStart, DownloadStart,
            // DownloadContinue, DownloadLast, DownloadEnd, Reboot, ProcessEnd. A reply timeout in
            // the first five steps sets Abort, and the next call performs it.
            byte[] dataPerState = null;
            byte[] canData = new byte[8];
            byte[] sizeEntropy = new byte[4];
            byte[] crcEntropy = new byte[4];

            // Counter of
            int i;
            int j;
            int k;
            int dataLength;
            int finalData;

            // Every step that waits for a reply first clears the reply sum, then sets the expected
            // reply, then sends.
            switch (state)
            {
                //Start
                case FirmwareUpgradeState.ProcessStart:
                    // Clears replies counted during the previous step so they do not count toward
                    // this one.
                    ResetResponsedData();
                    // The expected reply is set before the frame goes out because the handler may
                    // run on another thread as soon as the write completes.
                    m_canDataAcknowledge = PROCESS_START_ACK;
                    SendCANMessage(PROCESS_START);
                    // AutoResetEvent keeps a signal set before the wait starts, so a reply that
                    // arrives before WaitOne still counts. A false result means timeout;
                    // LogErrorMessage then sets Abort.
                    if (autoResetEvent.WaitOne(m_timeoutMsec, false)) StaticControl.Instance.FWState = FirmwareUpgradeState.DownloadStart;
                    else LogErrorMessage(StaticControl.Instance.FWState, true, "Timeout"); // goto PROCESS END then ABORT then throw error to UpFlash catch case.
                    break;

                //Reset Firmware upgrade
                case FirmwareUpgradeState.DownloadStart:
                    ResetResponsedData();
                    m_canDataAcknowledge = DOWNLOAD_START_ACK;
                    SendCANMessage(DOWNLOAD_START);
                    // This step uses its own timeout, the fourth delay value read from
                    // AppSetting.xml.
                    if (autoResetEvent.WaitOne(m_timeoutMsecDownloadStart, false)) StaticControl.Instance.FWState = FirmwareUpgradeState.DownloadContinue;
                    else LogErrorMessage(StaticControl.Instance.FWState, true, "Timeout");
                    break;

                //Transmitting firmware block
                case FirmwareUpgradeState.DownloadContinue:
                    ResetResponsedData();
                    // Splits the file into 256-byte blocks: 1000 bytes give 3 full blocks and a
                    // 232-byte remainder. FWTotalBlock is set before the no-remainder adjustment.
                    m_totalPacket = fwData.Length / DATA_BLOCK_SIZE;
                    StaticControl.Instance.FWTotalBlock = m_totalPacket;
                    // For 1024 bytes the remainder is 0, so of the four full blocks only three are
                    // sent here and block index 3 goes out in DownloadLast.
                    m_lastPacket = fwData.Length % DATA_BLOCK_SIZE;

                    // No remainder: the last full block is sent in DownloadLast
                    if (m_lastPacket == 0)
                    {
                        // The last full block's index is saved for DownloadLast.
                        m_totalPacketNoLastBlock = m_totalPacket - 1;
                        m_totalPacket = m_totalPacketNoLastBlock;
                    }

                    // Each pass builds one 264-byte block, sends it as 33 frames and waits for one
                    // reply.
                    for (i = 0; i < m_totalPacket; i++)
                    {
                        // 4-byte header plus 256 data bytes; the CRC covers exactly these 260
                        // bytes.
                        dataPerState = new byte[DATA_HEADER_BLOCK_SIZE];
                        m_canDataAcknowledge = DATA_DOWNLOAD_ACK;
                        // Perform data Parsing to CRC array.
                        Buffer.BlockCopy(DATA_DOWNLOAD, 0, dataPerState, 0, DATA_DOWNLOAD.Length);
                        // Block i starts at byte i*256 of the file, placed after the 4-byte
                        // header.
                        Buffer.BlockCopy(fwData, i * DATA_BLOCK_SIZE, dataPerState, 4, DATA_BLOCK_SIZE);

                        // CRC of header and data, stored after growing the array to 264 bytes.
                        crcEntropy = BitConverter.GetBytes(CRC32(dataPerState));
                        // Array.Resize keeps the first 260 bytes and adds four zero bytes for the
                        // CRC.
                        Array.Resize(ref dataPerState, DATA_HEADER_CRC_BLOCK_SIZE);
                        Buffer.BlockCopy(crcEntropy, 0, dataPerState, DATA_HEADER_BLOCK_SIZE, crcEntropy.Length);

                        //Check state and transmit
                        StaticControl.Instance.FWCurrentBlock = i;
                        // 33 slices of 8 bytes cover all 264 bytes; the same 8-byte buffer is
                        // refilled and sent each time.
                        for (j = 0; j < DATA_PACKET_PER_BLOCK; j++)
                        {
                            // Slice j starts at byte j*8 of the block.
                            Buffer.BlockCopy(dataPerState, (j * DATA_PACKET_SIZE), canData, 0, DATA_PACKET_SIZE);
                            SendCANMessage(canData);
                        }
                        // One reply is expected per block, after its last frame. On timeout the
                        // state becomes Abort and the loop stops, so no later blocks are sent.
                        if (!autoResetEvent.WaitOne(m_timeoutMsec, false))
                        {
                            LogErrorMessage(StaticControl.Instance.FWState, true, "Timeout");
                            break;
                        }
                    }
                    // Moves on only when no timeout happened; otherwise Abort stays set for the
                    // next pass.
                    if (StaticControl.Instance.FWState != FirmwareUpgradeState.Abort) StaticControl.Instance.FWState = FirmwareUpgradeState.DownloadLast;
                    break;

                //Download last packet
                case FirmwareUpgradeState.DownloadLast:
                    ResetResponsedData();

                    // No remainder: the last full block is sent like the others but with the
                    // LAST_DATA_DOWNLOAD_NO_REMAINDER header, and the accepted reply is
                    // m_crcVerified.
                    if (m_lastPacket == 0)
                    {
                        //Same as download continues
                        dataPerState = new byte[DATA_HEADER_BLOCK_SIZE];
                        m_canDataAcknowledge = LAST_DATA_DOWNLOAD_ACK;
                        // Perform data Parsing to CRC array.
                        Buffer.BlockCopy(LAST_DATA_DOWNLOAD_NO_REMAINDER, 0, dataPerState, 0, LAST_DATA_DOWNLOAD_NO_REMAINDER.Length);
                        // The block at m_totalPacketNoLastBlock * 256 is the final 256 bytes of
                        // the file.
                        Buffer.BlockCopy(fwData, m_totalPacketNoLastBlock * DATA_BLOCK_SIZE, dataPerState, 4, DATA_BLOCK_SIZE);

                        // Block CRC is computed over header and data before the array grows to 264
                        // bytes.
                        crcEntropy = BitConverter.GetBytes(CRC32(dataPerState));
                        Array.Resize(ref dataPerState, DATA_HEADER_CRC_BLOCK_SIZE);
                        // The total file length is written into bytes 4 to 7 of the reply template
                        // before its CRC is taken, so the expected reply depends on the file size.
                        sizeEntropy = BitConverter.GetBytes(fwData.Length);
                        // The template is an instance field, so the length written here stays in
                        // it after this step.
                        Buffer.BlockCopy(sizeEntropy, 0, LAST_DATA_DOWNLOAD_ACK, 4, sizeEntropy.Length);
                        // block crop onto final CRC check
                        Buffer.BlockCopy(crcEntropy, 0, dataPerState, DATA_HEADER_BLOCK_SIZE, crcEntropy.Length);

                        // The 4-byte CRC of the patched template, padded with zeros to 8 bytes, is
                        // the reply the handler counts in DownloadLast.
                        m_crcVerified = BitConverter.GetBytes(CRC32(LAST_DATA_DOWNLOAD_ACK));
                        Array.Resize(ref m_crcVerified, 8);

                        //Check state and transmit
                        for (j = 0; j < DATA_PACKET_PER_BLOCK; j++)
                        {
                            Buffer.BlockCopy(dataPerState, (j * DATA_PACKET_SIZE), canData, 0, DATA_PACKET_SIZE);
                            SendCANMessage(canData);
                        }
                    }
                    else
                    {
                        //Last data length 
                        dataPerState = new byte[m_lastPacket + HEADER_PACKET_SIZE];

                        //Move download end size to highest and lowest bytes
                        dataLength = m_lastPacket + HEADER_CRC_PACKET_SIZE;
                        // The length sent is remainder + 6: a 232-byte remainder gives 238, which
                        // is high byte 0x00 and low byte 0xEE. The array above holds the 4-byte
                        // header plus the remainder.
                        downloadEndHi = Convert.ToByte(dataLength >> 8);
                        downloadEndLo = Convert.ToByte(dataLength & 0xFF);

                        //Copy download end and fw data
                        LAST_DATA_DOWNLOAD[0] = downloadEndLo;
                        // The low byte goes first and the high byte second in the header.
                        LAST_DATA_DOWNLOAD[1] = downloadEndHi;
                        // The header is copied into the front of the final block, followed by the
                        // remaining file bytes.
                        Buffer.BlockCopy(LAST_DATA_DOWNLOAD, 0, dataPerState, 0, LAST_DATA_DOWNLOAD.Length);
                        // The remainder starts right after the last full block, at m_totalPacket *
                        // 256.
                        Buffer.BlockCopy(fwData, m_totalPacket * DATA_BLOCK_SIZE, dataPerState, 4, m_lastPacket);

                        //Generate CRC array
                        crcEntropy = BitConverter.GetBytes(CRC32(dataPerState));
                        // The CRC of header and remainder is appended, so a 232-byte remainder
                        // gives 236 + 4 = 240 bytes.
                        Array.Resize(ref dataPerState, dataPerState.Length + CRC_PACKET_SIZE);
                        Buffer.BlockCopy(crcEntropy, 0, dataPerState, dataPerState.Length - CRC_PACKET_SIZE, crcEntropy.Length);

                        // 240 bytes make 30 full frames with nothing left over; a 233-byte
                        // remainder gives 241 bytes, 30 full frames and one 1-byte frame.
                        finalData = dataPerState.Length / DATA_PACKET_SIZE;
                        // Bytes left after the full frames; this is sent as one shorter frame.
                        dataLength = dataPerState.Length % DATA_PACKET_SIZE;

                        // Progress shows the last block as reached before the final frames are
                        // sent.
                        StaticControl.Instance.FWCurrentBlock = StaticControl.Instance.FWTotalBlock;

                        sizeEntropy = BitConverter.GetBytes(fwData.Length);
                        // As in the no-remainder branch, the template is patched with the total
                        // length and its CRC becomes the accepted reply.
                        Buffer.BlockCopy(sizeEntropy, 0, LAST_DATA_DOWNLOAD_ACK, 4, sizeEntropy.Length);
                        m_canDataAcknowledge = LAST_DATA_DOWNLOAD_ACK;
                        // Computed before any frame is sent so the handler can compare the first
                        // reply.
                        m_crcVerified = BitConverter.GetBytes(CRC32(LAST_DATA_DOWNLOAD_ACK));
                        Array.Resize(ref m_crcVerified, 8);
                        //Check state and transmit
                        for (k = 0; k <= finalData; k++)
                        {
                            // k runs from 0 to finalData inclusive: indexes below finalData send
                            // full 8-byte frames, and the last index sends the short tail only
                            // when bytes are left over.
                            if (!Equals(k, finalData))
                            {
                                Buffer.BlockCopy(dataPerState, (k * DATA_PACKET_SIZE), canData, 0, DATA_PACKET_SIZE);
                                SendCANMessage(canData);
                            }
                            else if (dataLength > 0)
                            {
                                // The shorter frame uses a new array sized to the leftover bytes.
                                canData = new byte[dataLength];
                                Buffer.BlockCopy(dataPerState, (k * DATA_PACKET_SIZE), canData, 0, dataLength);
                                SendCANMessage(canData);
                            }
                        }
                    }
                    // A single wait covers both branches; success moves to DownloadEnd.
                    if (autoResetEvent.WaitOne(m_timeoutMsec, false)) StaticControl.Instance.FWState = FirmwareUpgradeState.DownloadEnd;
                    else LogErrorMessage(StaticControl.Instance.FWState, true, "Timeout");
                    break;

                //Stop transmitting firmware block
                case FirmwareUpgradeState.DownloadEnd:
                    ResetResponsedData();
                    m_canDataAcknowledge = DOWNLOAD_END_ACK;
                    // Ends the download phase; a reply moves the state to Reboot.
                    SendCANMessage(DOWNLOAD_END);
                    if (autoResetEvent.WaitOne(m_timeoutMsec, false)) StaticControl.Instance.FWState = FirmwareUpgradeState.Reboot;
                    else LogErrorMessage(StaticControl.Instance.FWState, true, "Timeout");
                    break;

                case FirmwareUpgradeState.Reboot:
                    ResetResponsedData();
                    m_canDataAcknowledge = REBOOT_ACK;
                    // Asks the modules to reboot into the new firmware.
                    SendCANMessage(REBOOT);
                    //Allow final reply from modules.
                    if (!autoResetEvent.WaitOne(m_timeoutMsec, false))
                    {
                        // A reboot timeout does not go through Abort: the error is logged with the
                        // state unchanged, the panel is shown again, and the next pass runs
                        // SystemReset, which throws.
                        LogErrorMessage(StaticControl.Instance.FWState, false, "Timeout");

                        // Enable Front Panel Back
                        Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(
                            new UpdateFirmwarePanel(EnableFirmwareUpdatePanel),
                            new object[] {true});
                        // The transfer ends at SystemReset because a reply to the reboot request
                        // never arrived.
                        StaticControl.Instance.FWState = FirmwareUpgradeState.SystemReset;
                    }
                    else StaticControl.Instance.FWState = FirmwareUpgradeState.ProcessEnd; // Response OK, prepared for reboot events.
                    break;

                //Release CAN and prepare to restart (Normal process end)
                case FirmwareUpgradeState.ProcessEnd:
                    ((CANBase)conn.Protocol.Receiver.Handler).CANResponseReceived -= CANResponseReceived_EventHandler;
                    // The receive handler was detached just before; after the reboot delay the
                    // controller is rebuilt so the modules can be queried in their new firmware.
                    Thread.Sleep(m_rebootMsec);
                    CoreIntergration.Instance.CleanModulesController();
                    CoreIntergration.Instance.InitModulesController(false); // change to True to use default address
                    // Set so UpgradeFlash's finally block does not rebuild the controller a second
                    // time.
                    m_isReInitModules = true;
                    // Files are only installed once every accepted module reports the new FW
                    // version.
                    if (!VerifyFirmwareVersion()) // according to FW version
                    {
                        // This exception leaves the state loop, and UpgradeFlash reports the
                        // upgrade as failed.
                        throw new Exception("VerifyFirmwareVersion: FW version unmatched.");
                    }

                    // Install order is boot image, application folder, then RemoteCAN; each
                    // rethrows on failure and stops the steps after it.
                    UpgradeNKFile();
                    UpgradeAppGuiFile();
                    if (m_isRemoteCanExist)
                    {
                        UpgradeRemoteCANFile();
                    }

                    //Enable Front Panel Back
                    Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(
                        new UpdateFirmwarePanel(EnableFirmwareUpdatePanel),
                        new object[] {false});
                    // The only place a successful run ends the state loop.
                    m_isFwUpgradeComplete = true;
                    break;

                //Abort
                case FirmwareUpgradeState.Abort:
                    // Tries to end the upgrade cleanly: send ABORT and wait for its reply, then
                    // send PROCESS_END and wait again. A timeout at either point goes to
                    // TimeoutHandling. The step always throws at the end so UpgradeFlash returns
                    // false.
                    ResetResponsedData();
                    // Skipped when no frame has ever been received, since there is no module known
                    // to answer.
                    if (canDataResponse != null)
                    {
                        m_canDataAcknowledge = ABORT_ACK;
                        // While the state is Abort, the handler counts only replies equal to the
                        // expected bytes and ignores others without logging.
                        SendCANMessage(ABORT);
                        if (autoResetEvent.WaitOne(m_timeoutMsec, false))
                        {
                            ResetResponsedData();
                            m_canDataAcknowledge = PROCESS_END_ACK;
                            // The same handler case checks for PROCESS_END_ACK after the expected
                            // reply is switched.
                            SendCANMessage(PROCESS_END);
                            if (!autoResetEvent.WaitOne(m_timeoutMsec, false))
                            {
                                LogErrorMessage(StaticControl.Instance.FWState, false, "PROCESS_END - Timeout");
                                // No reply to PROCESS_END: the controller is rebuilt and the
                                // modules are rebooted directly.
                                TimeoutHandling();
                            }
                        }
                        else
                        {
                            // No reply to ABORT: handled the same way, without sending
                            // PROCESS_END.
                            LogErrorMessage(StaticControl.Instance.FWState, false, "Timeout");
                            TimeoutHandling();
                        }
                    }
                    else
                    {
                        // Nothing is sent when no module has replied; the exception below is still
                        // thrown.
                        LogErrorMessage(StaticControl.Instance.FWState, false, "canDataResponse is NULL");
                    }
                    // Always thrown, which ends the loop and sends UpgradeFlash into its catch.
                    throw new Exception("Firmware upgrade is stopped due to errors.");
                //If Instrument get stuck during firmware update stop the upgrade as failed, so the firmware upgrade can be tried again
                case FirmwareUpgradeState.SystemReset:
                    // Shows the status panel, sets the completion flag and then throws, so the
                    // loop ends through the exception and UpgradeFlash returns false.
                    Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new UpdateFirmwarePanel(EnableFirmwareUpdatePanel), new object[] {true});
                    m_isFwUpgradeComplete = true;
                    throw new Exception("Firmware upgrade is stopped: reboot acknowledgement timed out.");

                default:
                    // Any state this switch does not handle ends the upgrade with an exception.
                    throw new Exception("UpgradeState(): Undefined State " + state);
            }

        }

        /// <summary>
        /// Remove read-only attributes from the files of the given folder.
        /// </summary>
        /// <param name="folderPath"></param>
        private void RemoveReadOnlyAttributes(string folderPath)
        {
            try
            {
                // Checks the path, then hands a DirectoryInfo to the overload below; null or
                // missing paths are logged and skipped.
                if (folderPath == null)
                {
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade RemoveReadOnlyAttributes failed", string.Format("folderPath: {0} is empty.", folderPath));
                    return;
                }

                if (!System.IO.Directory.Exists(folderPath))
                {
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade RemoveReadOnlyAttributes failed", string.Format("folderPath get files: {0} is not exist.", folderPath));
                    return;
                }

                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                // Only files directly in the folder lose the read-only bit; sub-folders are not
                // visited.
                RemoveReadOnlyAttributes(dirInfo);


            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade RemoveReadOnlyAttributes", e.Message);
            }
        }

        /// <summary>
        /// Remove read-only attributes from the files of the given folder.
        /// </summary>
        /// <param name="folderPath"></param>
        private void RemoveReadOnlyAttributes(DirectoryInfo folderPath)
        {
            try
            {
                // Null or missing folders are logged and skipped; any exception while clearing
                // attributes is logged and not rethrown.
                if (folderPath == null)
                {
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade RemoveReadOnlyAttributes failed", string.Format("folderPath: {0} is empty.", folderPath));
                    return;
                }

                if (!folderPath.Exists)
                {
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade RemoveReadOnlyAttributes failed", string.Format("folderPath: {0} is not exist.", folderPath));
                    return;
                }

                if (folderPath.GetFiles() == null)
                {
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade RemoveReadOnlyAttributes failed", string.Format("folderPath get files: {0} is empty.", folderPath));
                    return;
                }

                // Each top-level file loses only its read-only bit through the framework's file
                // helper.
                foreach (FileInfo fileinfo in folderPath.GetFiles())
                {
                    Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(fileinfo.ToString(), FileAttributes.ReadOnly);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade RemoveReadOnlyAttributes", e.Message);
            }
        }

        /// <summary>
        /// A forceful reset board signal.
        /// </summary>
        /// <returns></returns>
        private bool RebootModules()
        {
            try
            {
                // Sends a reboot to the power module and a quick reboot to each of the other
                // modules in a fixed order, then waits 6 seconds. The first exception skips the
                // remaining reboots and returns false.
                CoreIntergration.Instance.ModuleController.PowerMiscModule.Reboot((byte)PowerMiscID.PowerMisc);
                CoreIntergration.Instance.ModuleController.Barcode.QuickReboot((byte)BlueJayModuleID.BarcodeScanner);
                CoreIntergration.Instance.ModuleController.Pipette.QuickReboot((byte)BlueJayModuleID.Pipette);
                CoreIntergration.Instance.ModuleController.Chiller.QuickReboot((byte)BlueJayModuleID.Chiller);
                CoreIntergration.Instance.ModuleController.GantryXYZ.QuickReboot((byte)BlueJayModuleID.GantryX);
                CoreIntergration.Instance.ModuleController.GantryXYZ.QuickReboot((byte)BlueJayModuleID.GantryY);
                CoreIntergration.Instance.ModuleController.GantryXYZ.QuickReboot((byte)BlueJayModuleID.GantryZ);
                CoreIntergration.Instance.ModuleController.HSM.QuickReboot((byte)BlueJayModuleID.Heater);
                CoreIntergration.Instance.ModuleController.ThermalCycler.QuickReboot((byte)BlueJayModuleID.PCR);
                // REBOOT_TIMEOUT_MSEC gives the modules 6 seconds to restart before returning.
                Thread.Sleep(REBOOT_TIMEOUT_MSEC);
                return true;
            }
            catch (Exception ex)
            {
                // Logged; TimeoutHandling then shows the power-cycle message.
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade() - RebootModules", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Handle a timeout while aborting: reinitialize and reboot the modules.
        /// </summary>
        private void TimeoutHandling()
        {
            ((CANBase)conn.Protocol.Receiver.Handler).CANResponseReceived -= CANResponseReceived_EventHandler;
            // Detaches the receive handler and rebuilds the module controller so the reboot
            // commands go through the normal module controllers.
            CoreIntergration.Instance.CleanModulesController();
            CoreIntergration.Instance.InitModulesController(false); // change to True to use default address
            // Marks the controller as rebuilt so UpgradeFlash's finally does not repeat it.
            m_isReInitModules = true;

            // Returns when every reboot command went out; the Abort step then throws as usual.
            if (RebootModules()) return;
            // The reboot commands failed: the status panel is hidden before the message is shown.
            Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new UpdateFirmwarePanel(EnableFirmwareUpdatePanel), new object[] { false });
            // The loop shows the message again each time it closes, so this Invoke does not return
            // unless LoadMessage throws, and the user has to power-cycle the instrument.
            Container.ContainerLoader.Container["FWUpgradeStatusPanel"].AssociatedPanel.Invoke(new Action(() =>
            {
                while (true) CoreForm.LoadMessage("Error while aborting firmware upgrade.\n\nReboot instrument via rear power button. \nContact service support if the problem persists.\n");
            }));
        }

        /// <summary>
        /// Log the error and optionally set the abort state.
        /// </summary>
        /// <param name="curState"></param>
        /// <param name="isSetAbort"></param>
        /// <param name="errMessage"></param>
        private void LogErrorMessage(FirmwareUpgradeState curState, bool isSetAbort, string errMessage)
        {
            // Builds the message from ERROR_MESSAGE: "Timeout" in state DownloadStart with "16|"
            // replied gives "Error:Timeout - Firmware upgrade state:DownloadStart \nResponsed
            // Modules:16|".
            m_errMessage = string.Format(ERROR_MESSAGE, errMessage, curState, m_responsedModules);
            HandleException.Process(m_errMessage);
            // Reboot and Abort pass false so their own handling is not replaced by another Abort.
            if (isSetAbort) StaticControl.Instance.FWState = FirmwareUpgradeState.Abort;
        }

        /// <summary>
        /// Reset the received module addresses and the responded module list.
        /// </summary>
        private void ResetResponsedData()
        {
            // Called before each wait and by the handler once all replies arrive, so every step
            // starts from a zero sum.
            m_moduleAddressReceived = 0;
            // Setting Length to 0 empties the builder in place.
            m_responsedModules.Length = 0;
        }

        /// <summary>
        /// This file track shows what is the current firmware upgrade state. Should be only used within the update task file
        /// and also availabled on update task timeout happens.
        /// </summary>
        /// <param name="message"></param>
        private void WriteToFwUpgradeStageTextFile(string message)
        {
            try
            {
                // An empty message is logged as an error and not written; a null message throws
                // and is caught below.
                if (message.Length <= 0)
                {
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade() - WriteToFwUpgradeStageTextFile", "Message is empty");
                    return;
                }

                // Opened in append mode, creating the file if needed, and closed after every line
                // so earlier lines remain on disk if the run stops; FileShare.ReadWrite lets other
                // code open the file at the same time.
                using (FileStream fs = new FileStream(
                    BluejaySettings.PathCollection.FirmwareUpgradeStage, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    // The writer closes the stream it wraps; all errors are logged and not
                    // rethrown, so writing the stage file never stops the upgrade.
                    using (TextWriter writer = new StreamWriter(fs))
                    {
                        writer.WriteLine(message);
                        writer.Close();
                    }
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgrade() - WriteToFwUpgradeStageTextFile", e.Message);
            }
        }

        /// <summary>
        /// Handles the CAN responses of the modules during the upgrade.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CANResponseReceived_EventHandler(object sender, CANDataReceivedEventArgs e)
        {
            // Runs for every frame received while attached. Matching replies add their source
            // address to the sum, and when the sum equals m_moduleAddressVerified the step's wait
            // is released.
            lock (lockObject)
            {
                try
                {
                    CANDataReceivedEventArgs evArgs = e;
                    if (evArgs != null)
                    {
                        // Stored before any check, so even a non-matching frame makes the Abort
                        // step try its handshake.
                        canDataResponse = evArgs.Data;
                        if (m_isLogReceiveCANDataEnable) LogCANData(canDataResponse);
                        // The state decides how a frame is judged: DownloadLast accepts only the
                        // CRC reply, Abort ignores mismatches silently, and every other state logs
                        // mismatches.
                        switch (StaticControl.Instance.FWState)
                        {
                            //Each BM add value of module address into 1 variable for multiple boards verification - byte operation
                            case FirmwareUpgradeState.DownloadLast:
                                // A frame equal to the patched LAST_DATA_DOWNLOAD_ACK is neither
                                // counted nor logged in this step.
                                if (!canDataResponse.DataBytes.SequenceEqual(m_canDataAcknowledge))
                                {
                                    // Only the CRC reply counts as success for the final block.
                                    if (canDataResponse.DataBytes.SequenceEqual(m_crcVerified))
                                    {
                                        // Source addresses are summed: with modules at 0x10 and
                                        // 0x20 the target is 0x30, reached after both have
                                        // replied.
                                        m_moduleAddressReceived += canDataResponse.SourceAddress;
                                        m_responsedModules = m_responsedModules.Append(string.Format("{0}|", canDataResponse.SourceAddress));
                                        // Equals compares the two int values.
                                        if (Equals(m_moduleAddressReceived, m_moduleAddressVerified))
                                        {
                                            ResetResponsedData();
                                            // Clears the count before signalling; the
                                            // AutoResetEvent releases one waiting step and then
                                            // resets itself.
                                            autoResetEvent.Set();
                                        }
                                    }
                                    else
                                    {
                                        // Any other reply in DownloadLast is logged with the
                                        // expected CRC reply, and the step keeps waiting until its
                                        // timeout.
                                        HandleException.Process(
                                            string.Format("\n Firmware Upgrade Exception - CANResponseReceived_EventHandler(): Negative Acknowledge \n FirmwareUpgradeState: {0} \n Sender: {1} \n ReceivedData: {2} \n ExpectedData: {3}",
                                            StaticControl.Instance.FWState, canDataResponse.SourceAddress.ToString(),
                                            BitConverter.ToString(canDataResponse.DataBytes), BitConverter.ToString(m_crcVerified)));
                                    }
                                }
                                break;
                            case FirmwareUpgradeState.Abort:
                                // Replies to ABORT and PROCESS_END are counted the same way; other
                                // frames during Abort are dropped without logging.
                                if (canDataResponse.DataBytes.SequenceEqual(m_canDataAcknowledge))
                                {
                                    m_moduleAddressReceived += canDataResponse.SourceAddress;
                                    m_responsedModules = m_responsedModules.Append(string.Format("{0}|", canDataResponse.SourceAddress));
                                    if (Equals(m_moduleAddressReceived, m_moduleAddressVerified))
                                    {
                                        ResetResponsedData();
                                        autoResetEvent.Set();
                                    }
                                }
                                break;
                            default:
                                // Normal steps: a matching reply counts toward the sum, anything
                                // else is logged as a negative acknowledgement and the wait
                                // continues.
                                if (canDataResponse.DataBytes.SequenceEqual(m_canDataAcknowledge))
                                {
                                    m_moduleAddressReceived += canDataResponse.SourceAddress;
                                    m_responsedModules = m_responsedModules.Append(string.Format("{0}|", canDataResponse.SourceAddress));
                                    if (Equals(m_moduleAddressReceived, m_moduleAddressVerified))
                                    {
                                        ResetResponsedData();
                                        autoResetEvent.Set();
                                    }
                                }
                                else
                                {
                                    // Both the received and the expected bytes are logged in hex
                                    // to show how they differ.
                                    HandleException.Process(
                                        string.Format("\n Firmware Upgrade Exception - CANResponseReceived_EventHandler(): Negative Acknowledge \n FirmwareUpgradeState: {0} \n Sender: {1} \n ReceivedData: {2} \n ExpectedData: {3}",
                                        StaticControl.Instance.FWState, canDataResponse.SourceAddress.ToString(),
                                        BitConverter.ToString(canDataResponse.DataBytes), BitConverter.ToString(m_canDataAcknowledge)));
                                }
                                break;
                        }

                    }
                    else
                    {
                        // A call with null event arguments is logged and ignored.
                        HandleException.Process("\n Firmware Upgrade Exception \n CANResponseReceived_EventHandler(): mBuffer is NULL");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not passed back to the code raising the event.
                    HandleException.Process(
                        string.Format("\n Firmware Upgrade Exception \n CANResponseReceived_EventHandler(): {0}", ex.Message));
                }
            }
        }


        #region Native
        /// <summary>
        /// Native Windows CE power call; UpgradeFirmware passes a null state name with
        /// POWER_STATE_RESET and options 0 to request a reset.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        #endregion
    }
}
