/*
 * Shows the outcome of an auto-teach run for each station on a result page, and offers re-teach,
 * close and log export. OnLoad binds the two list boxes and three buttons by control name.
 * OnDataFromPreviousForm then takes the station-to-status dictionary passed by the previous form
 * and fills the lists through AddListBoxItem, so the lists must be bound before the data arrives.
 * Button clicks reach the handlers through event-broker topic strings, and both re-teach and close
 * return to the AutoTeaching form, with re-teach passing true as its argument.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using System.IO;
using System.Reflection;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay.AutoTeaching
{
    class AutoTeachingResult : AppBase
    {
        #region Constants
        private const string BLANK_IMAGE_PATH = "/Images/white_32x32.png";
        private const string PASS_IMAGE_PATH = "/Images/Pass.png";
        private const string FAIL_IMAGE_PATH = "/Images/Fail.png";
        /// <summary>
        /// These names must match the keys in colControls used by OnLoad and the control part of
        /// the EventSubscription topics below.
        /// </summary>
        private const string BUTTON_RETEACH = "btnReTeach";
        private const string BUTTON_CLOSE = "btnClose";
        private const string BUTTON_EXPORT_LOG = "btnExportLog";
        private const string PASS = "Pass";
        private const string FAIL = "Fail";
        private const string NOT_STARTED = "Not Started";

        /// <summary>
        /// This is the capacity of the first list box, and entries past the fourth go to the second
        /// list.
        /// </summary>
        private const int TEACH_LIST = 4;
        #endregion
        #region Members
        private UIButton m_btnReTeach = null;
        private UIButton m_btnClose = null;
        private UIButton m_btnExportLog = null;

        private UIScrollListBox m_teachList1 = null;
        private UIScrollListBox m_teachList2 = null;

        private Dictionary<Agilent.Exquisitor.Compact.BlueJay.DeckStation, TeachItemStatus> m_teachResultDict = new Dictionary<DeckStation, TeachItemStatus>();

        /// <summary>
        /// The base folder for the item images is the directory of the running assembly followed by
        /// AppSetting.AppFolder, and the relative image paths are appended to it.
        /// </summary>
        private string m_path =  String.Format("{0}{1}", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AppSetting.AppFolder);

        #endregion

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                // The progress dialog is closed before anything else, so it does not stay open
                // when the results are missing or an exception is caught.
                StaticControl.Instance.CloseProgressDialog();

                if (objParams != null)
                {
                    if (objParams.Length > 0)
                    {
                        // The previous form must pass the dictionary at index 0, since a value of
                        // another type makes the cast throw, which the catch below logs.
                        m_teachResultDict = (Dictionary<DeckStation, TeachItemStatus>)objParams[Convert.ToInt32(0)];

                        // With no results, the page shows an error and returns to AutoTeaching
                        // without calling the base method.
                        if (m_teachResultDict == null || m_teachResultDict.Count == 0)
                        {
                            ShowMessageBox("Failed to locate Auto Teaching results.", MessageBoxCaption.Error,
                                MessageBoxIcon.Error, ButtonType.OK);
                            LoadForm("AutoTeaching", false);
                            return;
                        }

                        if (m_teachResultDict.Count > 0)
                        {
                            AddListBoxItem(m_teachResultDict);
                        }
                    }
                }

                base.OnDataFromPreviousForm(objParams);
            }
            catch (Exception ex)
            {
                // Errors, including a wrong argument type, are logged with the method name and
                // message, and no message box is shown.
                HandleException.Process(string.Format("{0}{1}", "AutoTeachingResult.cs - OnDataFromPreviousForm : ", ex.Message));
            }
        }

        public override void OnLoad()
        {
            try
            {
                m_teachList1 = (UIScrollListBox)(colControls["teachList1"]);
                m_teachList2 = (UIScrollListBox)(colControls["teachList2"]);
                m_btnReTeach = (UIButton)(colControls[BUTTON_RETEACH]);
                m_btnClose = (UIButton)(colControls[BUTTON_CLOSE]);
                m_btnExportLog = (UIButton)(colControls[BUTTON_EXPORT_LOG]);

                // The lists are disabled so they only display results and take no user input.
                m_teachList1.Enabled = false;
                m_teachList2.Enabled = false;

                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}:{1}", "AutoTeachingResult.cs - OnLoad", ex.Message));
            }
        }

        /// <summary>
        /// Maps each status to an icon and text: None gets a blank icon and "Not Started", Pass
        /// gets the pass icon and "Pass", and Error gets the fail icon and "Fail". It adds one row
        /// per station in the dictionary's enumeration order.
        /// </summary>
        private void AddListBoxItem(Dictionary<Agilent.Exquisitor.Compact.BlueJay.DeckStation, TeachItemStatus> teachResultDict)
        {
            UIScrollListBoxItem item = null;
            string imgPath = String.Empty;
            string result = String.Empty;
            string rstItemName = String.Empty;

			if (teachResultDict == null)
		    {
                HandleException.Process("AutoTeachingResult.cs - AddListBoxItem, Dictionary is null");
                return;
		    }
            
			foreach (KeyValuePair<DeckStation, TeachItemStatus> val in teachResultDict)
            {
                if (val.Value == TeachItemStatus.None)
                {
                    imgPath = BLANK_IMAGE_PATH;
                    result = NOT_STARTED;
                }
                else if (val.Value == TeachItemStatus.Pass)
                {
                    imgPath = PASS_IMAGE_PATH;
                    result = PASS;
                }
                else if (val.Value == TeachItemStatus.Error)
                {
                    imgPath = FAIL_IMAGE_PATH;
                    result = FAIL;

                }

                rstItemName = val.Key.ToString();
                // The station named TipBox3 is shown to the user simply as TipBox.
                if (string.Equals(rstItemName, "TipBox3"))
                {
                    rstItemName = "TipBox";
                }

                item = new UIScrollListBoxItem(m_path + imgPath, rstItemName, result);
                item.ItemImage.Size = new Size(34, 32);
                // For example, six stations give four rows in the first list and two in the
                // second.
                if (m_teachList1.Items.Count < TEACH_LIST)
                    m_teachList1.AddItem(item);
                else
                    m_teachList2.AddItem(item);
            }
        }

        /// <summary>
        /// The report path is treated as a folder, and its last path segment becomes the export
        /// name. The ExportToUSB dialog receives a map from that name to the path, together with
        /// the name itself.
        /// </summary>
        private void ExportFileByUSB()
        {
            try
            {
                //Start exporting file
                string sourcePath = BluejaySettings.PathCollection.AutoTeachReportPath;
                string exportFilename = Path.GetFileName(sourcePath);
                if (Directory.Exists(sourcePath))
                {
                    //Load Progress bar
                    LoadDialog("ExportToUSB", new object[] { new Dictionary<string, string>() { { exportFilename, sourcePath } }, exportFilename });
                }
                else
                {
                    // This is shown when the report folder does not exist, and nothing is
                    // exported.
                    ShowMessageBox("Invalid folder path.", MessageBoxCaption.Error,
                        MessageBoxIcon.Error, ButtonType.OK);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("AutoTeachingResult.ExportFileByUSB", ex);
                //Show error
                ShowMessageBox("Fail to export file by USB", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK, true, true);
                ComponentLock = false;
            }
        }

        #region UIButton events

        /// <summary>
        ///  Re-teach button event handling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("AutoTeachingResult.btnReTeach.Click", typeof(UserInterface))]
        public void ReTeach_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens unless the user confirms with Yes.
                DialogResult dr = ShowMessageBox("Are you sure you want to re-teach?", MessageBoxCaption.Information, MessageBoxIcon.Exclamation, ButtonType.YesNo);

                if (dr == DialogResult.Yes)
                {
                    // Unlike Close, this passes a single true argument to the AutoTeaching form.
                    LoadForm("AutoTeaching", false, new object[] { true });
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("AutoTeachingResult.btnReTeach.Click", ex);
            }
        }

		/// <summary>
        /// Export Log button event handling - Save the file to USB
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("AutoTeachingResult.btnExportLog.Click", typeof(UserInterface))]
        public void ExportLog_OnClick(object sender, EventArgs e)
        {
            try
            {
                // ExportFileByUSB already catches and reports its own errors, so this outer catch
                // is a second guard.
                ExportFileByUSB();
            }
            catch (Exception ex)
            {
                HandleException.Process("AutoTeachingResult.btnExportLog.Click", ex);
            }
        }

        /// <summary>
        /// Close button event handling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("AutoTeachingResult.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            try
            {
                // This returns to AutoTeaching with no arguments, so no re-teach flag is passed.
                LoadForm("AutoTeaching", false);
            }
            catch (Exception ex)
            {
                HandleException.Process("AutoTeachingResult.btnClose.Click", ex);
            }
        }

        #endregion
    }
}
