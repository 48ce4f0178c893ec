/*
 * Shows a dialog page for picking a file or folder from attached USB drives, and exposes the pick
 * through SelectedPath. OnLoad creates the OK-button and close delegates and subscribes
 * Storage_Attached to "Device.Storage.Fire". OnDataFromPreviousForm reads
 * FileFolderBrowserArguments, sets up the explorer's folder-only mode and extension filter,
 * rescans the drives and adds one explorer root per drive. Storage_Attached keeps the roots and
 * the OK button in step with plugged drives, and it closes the dialog on any detach. OK_OnClick
 * checks the selection against the browse mode, stores the path and closes with OK. OnDispose
 * removes the storage subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    class USBFileFolderBrowserDialog : AppBase
    {
        /// <summary>
        /// This list of drive names is rebuilt by CheckUSBDevices, edited one entry at a time by
        /// Storage_Attached, and read by InitFileFolderExplorer to create the roots.
        /// </summary>
        List<string> usbDisk = new List<string>();

        /// <summary>
        /// The browse mode defaults to File and is overwritten only when OnDataFromPreviousForm
        /// receives non-null parameters.
        /// </summary>
        BrowseSelectionType mBrowserSelectionType = BrowseSelectionType.File;
        string mFilterList = string.Empty;
        actionType mActionType = actionType.None;
        /// <summary>
        /// The destination folder is read only in the UserSelection file branch of OK_OnClick, to
        /// check whether a file with the same name already exists there.
        /// </summary>
        string m_destinationPath = string.Empty;
        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder + "Images/";
        private string m_selectedPath;
        /// <summary>
        /// OK_OnClick sets the path. Cancel leaves whatever value the field already holds, which is
        /// null if nothing was picked.
        /// </summary>
        public string SelectedPath{get{ return m_selectedPath;}}

        public delegate void delRefreshOKButton(bool displayFlag);
        /// <summary>
        /// This delegate and closeDialog are handed to Invoke on the OK control by
        /// Storage_Attached.
        /// </summary>
        public delRefreshOKButton refreshButton;

        public delegate void delCloseDialog();
        public delCloseDialog closeDialog;

        public override void OnLoad()
        {
            try
            {
                // Both delegates are created before the storage subscription because
                // Storage_Attached uses them as soon as an event arrives.
                refreshButton = new delRefreshOKButton(refreshOKButton);
                closeDialog = new delCloseDialog(closeDialogFunc);
                // The subscription uses a UserInterface handler and stays active until OnDispose
                // removes it.
                CEventBroker.getInstance().AddSubscription("Device.Storage.Fire", this, Storage_Attached, new UserInterface());
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error FileFolderBrowserDialog.OnLoad : " + ex.Message);
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                Bar.StaticControl.Instance.CloseProgressDialog();

                // With null parameters, the earlier settings or the defaults stay in force.
                // Otherwise objParams[0] must be a FileFolderBrowserArguments; any other type
                // makes the cast throw, and the error is shown in a message box.
                if (objParams != null)
                {
                    FileFolderBrowserArguments fileExplorerArguments = (FileFolderBrowserArguments)objParams[0];
                    (colControls["Title"] as UILayer).MainText = fileExplorerArguments.TitleName;
                    mBrowserSelectionType = fileExplorerArguments.BrowseSelectionType;
                    mFilterList = fileExplorerArguments.FilterList;
                    mActionType = fileExplorerArguments.ActionType;
                    m_destinationPath = fileExplorerArguments.DestinationPath;
                }

                // Only the Folder mode changes the explorer, by turning on ShowFolderOnly. The
                // other modes leave its display setting as it was.
                if (mBrowserSelectionType == BrowseSelectionType.Folder)
                {
                    UIFileExplorer fileExplorerPanel = ((UIFileExplorer)colControls["PanelFileExplorer"]);
                    fileExplorerPanel.ShowFolderOnly = true;
                }

                if (!String.IsNullOrEmpty(mFilterList))
                {
                    // Entries are split on commas but not trimmed. For example, ".csv,txt, .log"
                    // gives "csv", "txt" and " .log"; the last keeps its dot because it starts
                    // with a space.
                    string[] filterStrings = mFilterList.Split(new char[] { ',' });
                    for (int i = 0; i < filterStrings.Length; i++)
                    {
                        if (filterStrings[i].StartsWith("."))
                        {
                            // TrimStart removes every leading dot, so "..csv" becomes "csv".
                            filterStrings[i] = filterStrings[i].TrimStart(new char[] { '.' });
                        }
                    }
                    UIFileExplorer fileExplorerPanel = ((UIFileExplorer)colControls["PanelFileExplorer"]);
                    fileExplorerPanel.Filter = filterStrings;
                }

                // The drives are rescanned before the roots are rebuilt, so the explorer shows the
                // current list.
                CheckUSBDevices();
                InitFileFolderExplorer();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error FileFolderBrowserDialog.OnDataFromPreviousForm : " + ex.Message);
            }
        }

        public override void OnDispose()
        {
            try
            {
                // The storage subscription is removed before the base dispose runs.
                CEventBroker.getInstance().RemoveSubscription("Device.Storage.Fire", this, Storage_Attached);
                base.OnDispose();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error FileFolderBrowserDialog.OnDispose : " + e.Message);
            }

        }

        private void CheckUSBDevices()
        {
            // OK is enabled only if at least one attached, matching drive was found. The
            // assignment at the end also runs when the scan throws, and then uses whatever was
            // found before the failure.
            bool isUSBPluggedIn = false;
            try
            {
                usbDisk.Clear();
                foreach (NotificationBase deviceDetail in StorageNotification.Loader.List)
                {
                    if (deviceDetail.Attached == true && deviceDetail.DeviceName != null && deviceDetail.DeviceName.Contains(StaticControl.USBDeviceName))
                    {
                        usbDisk.Add(deviceDetail.DeviceName);
                        isUSBPluggedIn = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error FileFolderBrowserDialog.CheckUSBDevices : " + ex.Message);
            }
            colControls["OK"].UIEnabled = isUSBPluggedIn;
        }

        private void InitFileFolderExplorer()
        {
            UIFileExplorer fileExplorerPanel = ((UIFileExplorer)colControls["PanelFileExplorer"]);
            // The explorer is cleared first, so repeated calls rebuild the roots instead of adding
            // duplicates.
            fileExplorerPanel.Clear();
            foreach (string i_usbDisk in usbDisk)
            {
                // Each drive becomes its own root, passed as a one-element array.
                fileExplorerPanel.AddRoot(new string[] { i_usbDisk });
            }
        }

        private delegate void updatePanelFileExplorerHandle();
        public void Storage_Attached(Object sender, EventArgs e)
        {

            try
            {
                DeviceDetails navDetails = (DeviceDetails)e;

                if (navDetails.Attached == true)
                {
                    // Only a USB drive that is not yet listed is added, so each drive shows as one
                    // root.
                    if (navDetails.DeviceName == null || !navDetails.DeviceName.Contains(StaticControl.USBDeviceName) || usbDisk.Contains(navDetails.DeviceName))
                        return;
                    // update back the press of the OK button
                    colControls["OK"].Invoke(refreshButton, new object[] { true });
                    // The OK button is enabled first, then the name is added, then the explorer is
                    // rebuilt from the updated list.
                    usbDisk.Add(navDetails.DeviceName);
                    ((UIFileExplorer)colControls["PanelFileExplorer"]).Invoke(new updatePanelFileExplorerHandle(InitFileFolderExplorer));

                }
                else
                {
                    // Any detach, even of a device that is not a USB drive, rebuilds the roots,
                    // disables OK and closes the dialog. Removing a name that is not in the list
                    // changes nothing.
                    usbDisk.Remove(navDetails.DeviceName);
                    // if the device is unplugged invoke the processed inside the InitFileFolderExplorer() and then closedialogfunction()
                    ((UIFileExplorer)colControls["PanelFileExplorer"]).Invoke(new updatePanelFileExplorerHandle(InitFileFolderExplorer));
                    colControls["OK"].Invoke(refreshButton, new object[] { false });
                    colControls["OK"].Invoke(closeDialog);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error FileFolderBrowserDialog.Storage_Attached : " + ex.Message);
            }
        }

        [EventSubscription("USBFileFolderBrowserDialog.OK.Click", typeof(Handlers.UserInterface))]
        public void OK_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is used as a position in CurrentDirectoryContent for every check
                // below.
                int index = ((UIFileExplorer)colControls["PanelFileExplorer"]).SelectedIndex;
                int loopCnt = 0;

                // There are three modes. UserSelection accepts a file or a folder, File accepts
                // only a file, and every other mode accepts only a folder.
                if (mBrowserSelectionType == BrowseSelectionType.UserSelection)
                {
                    //= = = = = = = = = =  User Selection = = = = = = = = = = = =//
                    if (index < 0)
                    {
                        ShowMessageBox("Please select folder or file path.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        return;
                    }

                    // The path is stored before the checks below, so an early return keeps the
                    // dialog open with SelectedPath already holding this path.
                    m_selectedPath = ((UIFileExplorer)colControls["PanelFileExplorer"]).CurrentDirectoryContent[index].Path;

                    if (((UIFileExplorer)colControls["PanelFileExplorer"]).CurrentDirectoryContent[index].isDirectory)
                    {
                        string[] filesInfo;

                        // With no filter, the picked folder is returned as it is.
                        if (!String.IsNullOrEmpty(mFilterList))
                        {
                            try
                            {
                                // Directory.GetFiles without a search option lists only the
                                // folder's own files, not files in its subfolders.
                                filesInfo = Directory.GetFiles(m_selectedPath);
                                if (filesInfo.Length <= 0)
                                {
                                    ShowMessageBox("No file with extension " + mFilterList.ToUpper() + " found. Please select the path again.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
                                    return;
                                }
                                else
                                {
                                    foreach (string fileInfoItem in filesInfo)
                                    {
                                        // loopCnt counts the files examined. For example, with
                                        // files a.txt, b.txt and c.csv and the filter "csv", the
                                        // first two fail and the third matches, so the loop breaks
                                        // and the dialog closes. With no match, loopCnt reaches 3
                                        // on the last file and the warning is shown.
                                        loopCnt++;
                                        // The extension is matched against each comma-separated
                                        // filter entry, ignoring leading dots and case, so
                                        // ".csv", "csv" and ".csv,.txt" all match "a.CSV".
                                        if (mFilterList.Split(',').Any(f => System.IO.Path.GetExtension(fileInfoItem).TrimStart('.').ToLower() == f.TrimStart('.').ToLower()))
                                        {
                                            break;
                                        }
                                        if (loopCnt >= filesInfo.Length)
                                        {
                                            ShowMessageBox("No file with extension " + mFilterList.ToUpper() + " found. Please select the path again.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
                                            return;
                                        }
                                    }
                                }
                                // This close is reached only when the loop broke on a matching
                                // file.
                                CloseDialog(DialogResult.OK, false);
                            }
                            catch (Exception ioEx)
                            {
                                // An exception from listing the folder is reported, and the dialog
                                // stays open.
                                HandleException.Process("USBFileFolderBrowserDialog.OK_OnClick", ioEx);
                            }
                        }
                        else
                        {
                            CloseDialog(DialogResult.OK, false);
                        }
                    }
                    else
                    {
                        // check if there file exist
                        string sourceFileName = System.IO.Path.GetFileName(m_selectedPath);
                        // The check looks for the picked file's name inside the destination
                        // folder. For example, picking "data\run1.csv" with destination "dest"
                        // checks for "dest\run1.csv". The dialog closes only if there is no such
                        // file or the user answers Yes.
                        if (System.IO.File.Exists(System.IO.Path.Combine(m_destinationPath, sourceFileName)))
                        {
                            DialogResult resultdialog = ShowMessageBox("File with same name already exists. Do you want to replace it?", MessageBoxCaption.Warning, MessageBoxIcon.Information, ButtonType.YesNo);
                            if (resultdialog != DialogResult.Yes)
                            {
                                return;
                            }
                        }
                        CloseDialog(DialogResult.OK, false);
                    }
                }
                else if (mBrowserSelectionType == BrowseSelectionType.File)
                {
                    // A negative index means nothing is selected.
                    if (index < 0)
                    {
                        ShowMessageBox("Please select a file!", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        return;
                    }

                    // In File mode, a selected folder is rejected with the same message as an
                    // empty selection.
                    if (((UIFileExplorer)colControls["PanelFileExplorer"]).CurrentDirectoryContent[index].isDirectory)
                    {
                        ShowMessageBox("Please select a file!", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        return;
                    }
                    m_selectedPath = ((UIFileExplorer)colControls["PanelFileExplorer"]).CurrentDirectoryContent[index].Path;
                    CloseDialog(DialogResult.OK, false);
                }
                else
                {
                    if (index < 0)
                    {
                        ShowMessageBox("Please select folder path!", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        return;
                    }

                    if (!((UIFileExplorer)colControls["PanelFileExplorer"]).CurrentDirectoryContent[index].isDirectory)
                    {
                        ShowMessageBox("Please select folder path!", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        return;
                    }
                    // In the folder mode the path is stored only after both checks pass, unlike
                    // UserSelection.
                    m_selectedPath = ((UIFileExplorer)colControls["PanelFileExplorer"]).CurrentDirectoryContent[index].Path;
                    CloseDialog(DialogResult.OK, false);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("USBFileFolderBrowserDialog.OK_OnClick", ex);
            }
        }

        [EventSubscription("USBFileFolderBrowserDialog.Cancel.Click", typeof(Handlers.UserInterface))]
        public void Cancel_OnClick(Object sender, EventArgs e)
        {
            try
            {
                CloseDialog(DialogResult.Cancel);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error USBFileFolderBrowserDialog.Cancel : " + ex.Message);
            }
        }

        private void refreshOKButton(bool displayFlag)
        {
            try
            {
                // This method runs through Invoke from Storage_Attached, which enables OK on
                // attach and disables it on detach.
                colControls["OK"].UIEnabled = displayFlag;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("USBFileFolderBrowserDialog.refreshOKButton - " + e.Message);
            }

        }

        private void closeDialogFunc()
        {
            try
            {
                // When the currently loaded dialog is "DialogBox", CloseDialog is first called
                // with None. The Cancel close is then queued with Form.BeginInvoke, so it runs
                // after the current message has been handled. Otherwise the dialog is closed with
                // Cancel at once.
                if (CoreForm.CurrentLoadedDialog == "DialogBox")
                {
                    CloseDialog(DialogResult.None);
                    Form.BeginInvoke((Action)(() => { CloseDialog(DialogResult.Cancel); }));
                }
                else
                {
                    CloseDialog(DialogResult.Cancel);
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("USBFileFolderBrowserDialog.closeDialogFunc - " + e.Message);
            }
        }

        private void checkSameFileName(string sourceFileName)
        {
            string fileNameAndExtension = Path.GetFileName(sourceFileName);

            if (File.Exists(Path.Combine(m_destinationPath, fileNameAndExtension)))
            {
                DialogResult resultdialog = ShowMessageBox("File with same name already exists. Do you want to replace it?", MessageBoxCaption.Warning, MessageBoxIcon.Information, ButtonType.YesNo);
                if (resultdialog != DialogResult.Yes)
                {
                    return;
                }
            }
        }

    }
}
