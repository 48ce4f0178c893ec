/*
 * Shows the stored versions of one protocol in a scroll list. When the user confirms a choice, it
 * marks that version as the default in the shared protocol details and writes the details back to
 * the supported protocol list file. The protocol name arrives as the first parameter of
 * OnDataFromPreviousForm, which fills the list and attaches the selection handler; OnDispose
 * detaches it. Each item is labelled "ver " plus its version string, and the select handler strips
 * that prefix to find the version again, so the label format and the lookup must change together.
 * The dialog closes with OK after a successful save, or with Cancel from the cancel button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;

using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;

using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker;

using Agilent.Instrumentation.Framework.EventBroker.MessageData;
using System.Collections.Generic;



namespace Agilent.Instrumentation.Framework.Bluejay.ProtocolUpdate
{
    /// <summary>
    /// Selects Protocol Version
    /// </summary>
    internal class SelectProtocolDefaultVersion : AppBase
    {
        #region Private Constants
        /// <summary>
        /// The button names feed the event broker subscription topics below, and the other two
        /// names are keys into colControls, so each must match the control names on the form.
        /// </summary>
        private const string SELECT_DEFAULT_PROTOCOL_BUTTON = "btnSelectDefaultProtocolVersion";
        private const string CANCEL_DEFAULT_PROTOCOL_BUTTON = "btnCancelDefaultProtocolVersion";
        private const string SELECTED_DEFAULT_PROTOCOL_NAME_LABEL = "lblSelectedDefaultProtocolName";
        private const string DEFAULT_PROTOCOL_VERSION_PANEL_FILE_EXPLORER = "protocolsScrollListBox";

        #endregion

        #region Private Variables
        /// <summary>
        /// Base folder put in front of the relative image paths of the list items; it is read once,
        /// when the instance is created.
        /// </summary>
        private string m_imagePath = BluejaySettings.PathCollection.CurrentAppPath;
        /// <summary>
        /// Matched by exact string equality against ProtocolName, both when the list is filled and
        /// when the choice is saved.
        /// </summary>
        private string m_selectedProtocolName;


        private ProtocolDetails m_protocolDetails;
        private UIScrollListBox m_protocolsListBox;
        #endregion

        #region Over-ridden Methods

        /// <summary>
        /// Overrides DataFromPreviousForm event
        /// </summary>
        /// <param name="objParams">Object of parameters</param>

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                // Closes any open progress dialog before the base handling and list setup run.
                StaticControl.Instance.CloseProgressDialog();
                base.OnDataFromPreviousForm(objParams);
                // Only a null array is guarded here; otherwise the first element's ToString result
                // becomes the protocol name.
                if (objParams != null)
                    m_selectedProtocolName = objParams[0].ToString();

                colControls[SELECTED_DEFAULT_PROTOCOL_NAME_LABEL].MainText = m_selectedProtocolName;
                this.m_protocolsListBox = (UIScrollListBox)colControls[DEFAULT_PROTOCOL_VERSION_PANEL_FILE_EXPLORER];
                // If no protocol has this name, First throws, the catch below logs it, and the
                // list stays empty with no selection handler attached.
                this.InitializeProtocolsListBox();

                m_protocolsListBox.SelectedIndexChanged += new System.EventHandler(ScrollListBox_SelectedIndexChanged);
            }
            catch (Exception ex)
            {
                // The error is only logged; the dialog stays open.
                ErrorLogger.Instance.AddError(string.Empty, "SelectProtocolDefaultVersion.cs - OnDataFromPreviousForm : ", ex.Message);
            }
        }

        public override void OnDispose()
        {
            base.OnDispose();
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added in OnDataFromPreviousForm.
            m_protocolsListBox.SelectedIndexChanged -= new System.EventHandler(ScrollListBox_SelectedIndexChanged);
        }

        #endregion Over-ridden Methods

        #region Private Methods



        /// <summary>
        /// Closes the Dialog
        /// </summary>
        /// <param name="isOK">True if OK else False</param>
        private void CloseDialog(bool isOK)
        {
            // Maps the flag to DialogResult.OK or DialogResult.Cancel for the base dialog.
            if (isOK)
                base.CloseDialog(DialogResult.OK);
            else
                base.CloseDialog(DialogResult.Cancel);
        }


        /// <summary>
        /// Initialize Protocol ListBox
        /// </summary>
        private void InitializeProtocolsListBox()
        {
            m_protocolDetails = CoreIntergration.Instance.ProtocolFileManager.ProtocolDetails;
            // First throws InvalidOperationException when no protocol has the selected name.
            List<ProtocolVersion> protocolVersionList = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_selectedProtocolName).Version;
            // Versions with a null Version are left out of the list, so list indexes need not
            // match positions in the Version list. The select handler therefore finds the version
            // by its text, not by index.
            List<ProtocolVersion> protocolVersionListWithoutNull = protocolVersionList.FindAll(y => y.Version != null);
            string itemText;

            string itemImage = string.Empty;

            for (int i = 0; i < protocolVersionListWithoutNull.Count(); i++)
            {
                // For example, a Version of "2.1" gives the label "ver 2.1".
                itemText = "ver " + protocolVersionListWithoutNull[i].Version;
                itemImage = "/Files/Images/BJPFile.png";

                UIScrollListBoxItem scrollListBoxItem = null;
                scrollListBoxItem = new UIScrollListBoxItem(m_imagePath + itemImage, itemText, null, null, null);
                // Every item icon is set to a fixed 25 by 25 size.
                scrollListBoxItem.ItemImage.Size = new Size(25, 25);

                //Create a ListBoxitem for the protocol and add it to the list box
                m_protocolsListBox.AddItem(scrollListBoxItem);
            }
        }

        /// <summary>
        /// Called when user changes the protocol selection
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void ScrollListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Repaints the icon of every item. For three items with SelectedIndex 1, only the
            // second shows BJPFile_Selected.png and the other two show BJPFile.png.
            foreach (UIScrollListBoxItem scrollListBoxItem in m_protocolsListBox.Items)
            {
                if (m_protocolsListBox.Items.IndexOf(scrollListBoxItem) == m_protocolsListBox.SelectedIndex)
                {
                    scrollListBoxItem.ItemImage.Path = m_imagePath + "/Files/Images/BJPFile_Selected.png";
                }
                else
                {
                    scrollListBoxItem.ItemImage.Path = m_imagePath + "/Files/Images/BJPFile.png";
                }
            }
        }


        #endregion

        #region Event Handlers

        /// <summary>
        /// Perform the action for selete protocol version
        /// </summary>
        [EventSubscription("SelectProtocolDefaultVersion." + SELECT_DEFAULT_PROTOCOL_BUTTON + ".Click", typeof(EventBroker.Handlers.UserInterface))]
        public void SelectDefaultProtocolVersion_OnClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected; the user is told to pick a version and
            // the dialog stays open.
            if (m_protocolsListBox.SelectedIndex == -1)
            {
                ShowMessageBox("Please select a version to update.", MessageBoxCaption.Information, MessageBoxIcon.None, ButtonType.OK);
            }
            else
            {
                try
                {
                    // The details are fetched again from the file manager, so the flags are set on
                    // its current object and not only on the copy cached when the list was filled.
                    m_protocolDetails = CoreIntergration.Instance.ProtocolFileManager.ProtocolDetails;
                    // The attribute is cleared to Normal so the file can be overwritten, then set
                    // back to ReadOnly after it is saved.
                    FileInfo fi = new FileInfo(BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                    fi.Attributes = FileAttributes.Normal;

                    string currentSelectedVersion = m_protocolsListBox.Items[m_protocolsListBox.SelectedIndex].MainText;
                    // Removes leading 'v', 'e', 'r' and space characters, which turns "ver 2.1"
                    // back into "2.1" for the lookup.
                    currentSelectedVersion = currentSelectedVersion.TrimStart('v', 'e', 'r', ' ');

                    // Find returns null when no version string matches; in that case no version is
                    // set to true below.
                    ProtocolVersion selectedProtocolVersion = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_selectedProtocolName).Version.Find(y => y.Version == currentSelectedVersion);
                    // Collects every version whose string differs from the chosen one, including
                    // those with a null Version that were not shown in the list.
                    List<ProtocolVersion> protocolVersionsWithoutSelectedVersions = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_selectedProtocolName).Version.FindAll(y => y.Version != currentSelectedVersion);


                    if (selectedProtocolVersion != null)
                    {
                        selectedProtocolVersion.Selected = true;
                    }
                    // Clears Selected on each non-matching version, so the chosen version is left
                    // as the marked default.
                    for (int i = 0; i < protocolVersionsWithoutSelectedVersions.Count(); i++)
                    {
                        foreach (ProtocolVersion protocolVersion in protocolVersionsWithoutSelectedVersions)
                        {
                            protocolVersion.Selected = false;
                        }
                    }
                    // Writes the whole protocol details object, with the updated flags, to the
                    // supported protocol list file.
                    m_protocolDetails.Serialize(m_protocolDetails, BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                    //Making the file read-only so that it can't be erased by the User
                    fi.Attributes = FileAttributes.ReadOnly;
                    // OK is returned only after the save succeeds and the file is set read-only
                    // again.
                    CloseDialog(true);
                }
                catch (Exception ex)
                {
                    // The failure is both logged and shown to the user. The dialog stays open, so
                    // the user can try again or cancel.
                    ErrorLogger.Instance.AddError(string.Empty, "SelectProtocolDefaultVersion.cs - SelectDefaultProtocolVersion_OnClick() : ", ex.Message);
                    ShowMessageBox("Error SelectProtocolDefaultVersion.Select : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                }
            }
        }


        /// <summary>
        /// Perform the action for Cancel protocol version
        /// </summary>
        [EventSubscription("SelectProtocolDefaultVersion." + CANCEL_DEFAULT_PROTOCOL_BUTTON + ".Click", typeof(EventBroker.Handlers.UserInterface))]
        public void CancelDefaultProtocolVersion_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Closes with Cancel without touching the protocol details or the file.
                CloseDialog(false);
            }
            catch (Exception ex)
            {
                ShowMessageBox("Error SelectProtocolDefaultVersion.Cancel : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }
        }

        #endregion
    }
}
