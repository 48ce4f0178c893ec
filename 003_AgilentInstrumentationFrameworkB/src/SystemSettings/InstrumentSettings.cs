/*
 * Shows the instrument's name, serial number, firmware version and device version on a settings
 * page, and lets the user rename the instrument. The name and serial are read from a key=value
 * text file through InstrumentSettingsHelper. The firmware and device versions come from
 * GenesisSettings and CoreIntergration. When the name box loses focus, the trimmed name is checked
 * against the helper's INVALID_CHAR list, and an accepted change is written back into the same
 * file. The InstrumentName field holds the current name between those events, and OnLeavePage
 * copies it into StaticControl before releasing the USB file explorer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.GenesisSettings;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using System.Drawing;
using System.Text;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.Core.Forms;
using System.IO;
using System.Threading;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Agilent.Instrumentation.Framework.RemoteInterface;

namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    internal class InstrumentSettings : AppBase
    {
        #region Constants
        /// <summary>
        /// Control names used as keys into colControls to reach the page's controls.
        /// </summary>
        private const string INSTRUMENT_NAME_TEXTBOX = "txtInstrumentName";
        private const string INSTRUMENT_SERIAL_TEXTBOX = "txtInstrumentSerial";
        private const string FIRMWARE_VERSION_TEXTBOX = "txtFirmwareVersion";
        private const string FIRMWARE_UPDATE_FILE_TEXTBOX = "txtFirmwareUpdateFilePath";
        private const string BROWSE_BUTTON = "btnBrowse";
        private const string UPDATE_BUTTON = "btnUpdate";
        private const string LABEL_UPDATE_FIRMWARE = "lblFirmwareUpdateFilePath";
        private const string DEVICE_VERSION_TEXTBOX = "txtDeviceVersion";

        #endregion

        #region Variables

        /// <summary>
        /// Instrument name 
        /// </summary>
        public string InstrumentName = "";

        /// <summary>
        /// Instrument serial 
        /// </summary>
        public string InstrumentSerial = "";

        /// <summary>
        /// Path for the System_Info.txt file 
        /// </summary>
        public string SystemInfoTextPath = @"/" + AppSetting.AppRootFolder + @"/System_Info.txt";

        /// <summary>
        /// MMC Memory 
        /// </summary>
        private USBFileExplorer m_USBFileExplorer;

        /// <summary>
        /// Holder for file name of the browsed file
        /// </summary>
        private string m_selectedFileName = string.Empty;

        /// <summary>
        /// Holder for file path of the browsed file
        /// </summary>
        private string m_selectedFilePath = string.Empty;

        private FileFolderBrowserArguments m_fileFolderBrowserArgs;        

        /// <summary>
        /// To check on the detail of the selected file 
        /// </summary>
        FileInfo file;

        Thread firmwareUpgradeThread;
        #endregion

        #region Methods

        /// <summary>
        /// Perform the data transfer from the previous page
        /// </summary>
        /// <param name="objParams">parameter(s) by the previous page</param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // ReadFromTxt returns an empty string when the file or the key is missing, so the box
            // then shows blank rather than failing.
            InstrumentName = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName);
            this.colControls[INSTRUMENT_NAME_TEXTBOX].MainText = InstrumentName;

            InstrumentSerial = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber);
            this.colControls[INSTRUMENT_SERIAL_TEXTBOX].MainText = InstrumentSerial;

            // The firmware version comes from GenesisSettings, not from the text file.
            this.colControls[@FIRMWARE_VERSION_TEXTBOX].MainText = GenesisSettings.Info.SoftwareVersion;

            CoreIntergration.DeviceVersion version = CoreIntergration.Instance.InstrumentDeviceVersion;
            // The box is cleared first so that a device version other than the three handled below
            // leaves it empty.
            this.colControls[@DEVICE_VERSION_TEXTBOX].MainText = string.Empty;

            // The enum name is shown in parentheses after the description, e.g. RUO gives
            // "Research Use Only (RUO)".
            if (version == CoreIntergration.DeviceVersion.RUO)
                this.colControls[@DEVICE_VERSION_TEXTBOX].MainText = string.Format("Research Use Only ({0})", version.ToString());
            else if (version == CoreIntergration.DeviceVersion.IVD)
                this.colControls[@DEVICE_VERSION_TEXTBOX].MainText = string.Format("In Vitro Diagnostic ({0})", version.ToString());
            else if (version == CoreIntergration.DeviceVersion.BR)
                this.colControls[@DEVICE_VERSION_TEXTBOX].MainText = string.Format("Contoso Genomics ({0})", version.ToString());

            // The progress dialog is closed before base processing so it does not stay over the
            // page once the fields are filled.
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnLeavePage()
        {
            
            // Copies the name last accepted by WriteToTxt into StaticControl, so the value is
            // still available after this page is left.
            StaticControl.Instance.InstrumentName = InstrumentName; 
            CleanUp();            
            base.OnLeavePage();
        }

        /// <summary>
        /// When textbox lost focus, remove the excess space and update the value in the instrumentname
        /// </summary>
        [EventSubscription("InstrumentSettings.txtInstrumentName.UITextLostFocus",
                   typeof(UserInterface))]
        public void InstrumentNameUITextLostFocus(object sender, EventArgs e)
        {
            // Trimming makes a name of only spaces count as empty, and keeps leading or trailing
            // spaces out of the file.
            string InstrumentNameTxt = this.colControls[INSTRUMENT_NAME_TEXTBOX].MainText.Trim();
            try
            {                
                // Both rejection branches leave the typed text in the box, tint it pale yellow,
                // show a message and re-enable the box; nothing is written.
                if (string.IsNullOrEmpty(InstrumentNameTxt))
                {
                    ((UITextBox)this.colControls[INSTRUMENT_NAME_TEXTBOX]).UIChangeBackColor(Color.FromArgb(255, 255, 204));
                    ShowMessageBox("Enter an Instrument Name.", MessageBoxCaption.Warning,
                                MessageBoxIcon.Warning, ButtonType.Ok);
                    this.colControls[INSTRUMENT_NAME_TEXTBOX].UIEnabled = true;
                }
                else if (InstrumentNameTxt.IndexOfAny(InstrumentSettingsHelper.INVALID_CHAR) != -1)
                {
                    ((UITextBox)this.colControls[INSTRUMENT_NAME_TEXTBOX]).UIChangeBackColor(Color.FromArgb(255, 255, 204));
                    // The message lists every character in INVALID_CHAR, each followed by a space,
                    // so it always matches the check above.
                    StringBuilder strInvalidChar = new StringBuilder();
                    strInvalidChar.Append("Instrument Name may not contain any of the following characters:\n");
                    for (int i = 0; i < InstrumentSettingsHelper.INVALID_CHAR.Length; i++)
                    {
                        strInvalidChar.Append(InstrumentSettingsHelper.INVALID_CHAR[i]);
                        strInvalidChar.Append(" ");
                    }

                    ShowMessageBox(strInvalidChar.ToString(), MessageBoxCaption.Error,
                                    MessageBoxIcon.Error, ButtonType.Ok);
                    this.colControls[INSTRUMENT_NAME_TEXTBOX].UIEnabled = true;
                }
                else
                {
                    // The trimmed text is put back so the box shows exactly what gets stored.
                    this.colControls[INSTRUMENT_NAME_TEXTBOX].MainText = InstrumentNameTxt;
                    WriteToTxt(InstrumentNameTxt);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("Error InstrumentName : " + ex.Message);
            }
        }

        /// <summary>
        /// Write the instrument name into the text file
        /// </summary>
        /// <param name="name">instrument name to write into text file</param>
        private void WriteToTxt(string name)
        {
            // An unchanged name causes no file access: typing "Lab1" again when InstrumentName is
            // already "Lab1" returns at once.
            if (name != InstrumentName)
            {
                // InstrumentName is set before the file is touched, so it holds the new name even
                // if the file is missing or the write throws, and OnLeavePage publishes that
                // value.
                InstrumentName = name;
                try
                {
                    bool replaced = false;
                    // When the file does not exist nothing is written and no file is created.
                    if (File.Exists(SystemInfoTextPath))
                    {
                        file = new FileInfo(SystemInfoTextPath);
                        // Setting Normal clears attributes such as read-only so the StreamWriter
                        // below can overwrite the file.
                        file.Attributes = FileAttributes.Normal;
                        StreamReader appWriter = null;
                        StreamWriter appWriter1 = null;
                        string line = string.Empty;
                        List<string> strList = new List<string>();

                        appWriter = new StreamReader(SystemInfoTextPath);

                        while ((line = appWriter.ReadLine()) != null)
                        {
                            // Any line that contains "InstrumentName" anywhere is replaced, and
                            // every such line is replaced, not only the first.
                            if (line.IndexOf("InstrumentName") != -1)
                            {
                                // Using the whole line as the search string swaps the entire line,
                                // so "InstrumentName=Old" becomes "InstrumentName=New".
                                line = line.Replace(line, "InstrumentName=" + InstrumentName);
                                replaced = true;
                            }

                            strList.Add(line);
                        }
                        // The reader is closed before the writer opens the same path, so the two
                        // never hold the file at once.
                        appWriter.Close();

                        // false means the file is truncated and rewritten from strList.
                        appWriter1 = new StreamWriter(SystemInfoTextPath, false);

                        foreach (string value in strList)
                        {
                            appWriter1.WriteLine(value);
                        }
                        // If no line held the key, a new "InstrumentName=" line is appended at the
                        // end.
                        if (!replaced)
                        {
                            appWriter1.WriteLine("InstrumentName=" + InstrumentName);
                        }
                        appWriter1.Close();

                        // The file is left with only the Archive attribute, whatever attributes it
                        // had before.
                        file.Attributes = FileAttributes.Archive;
                    }
                }
                catch (Exception ex)
                {
                    HandleException.Process("Save Instrument Name - WriteToTxt() : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Close Instrument Settings
        /// </summary>
        [EventSubscription("InstrumentSettings.btnClose.Click",
                   typeof(UserInterface))]
        public void CloseInstrumentSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                LoadForm("SystemSettings");
            }
            catch (Exception exception)
            {
                HandleException.Process("InstrumentSettings.CloseInstrumentSettings_OnClick", exception);
            }
        }

        /// <summary>
        /// Releases the USB file explorer if one exists; errors are reported through
        /// HandleException rather than thrown out of OnLeavePage.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                if (m_USBFileExplorer != null)
                {
                    m_USBFileExplorer.CleanUp();
                    // Nulling the field makes a second CleanUp call do nothing.
                    m_USBFileExplorer = null;
                }
            }
            catch (System.Exception ex)
            {
                HandleException.Process("\n Instrument Settings \n CleanUp() Exception: " + ex.Message);
            }
        }
        #endregion

    }
}
