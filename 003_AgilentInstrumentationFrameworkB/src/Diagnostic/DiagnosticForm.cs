/*
 * Shows the status and date of the last diagnostic run, and sends the form's three buttons to
 * other forms. OnLoad closes the progress dialog, finds the two labels, reads Diag_Info.txt
 * through ReadFromTxt and writes the two values into the labels. The button handlers are bound to
 * click topics by EventSubscription attributes, and each one loads another form. Any exception in
 * these methods is passed to HandleException.Process instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;

namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    internal class DiagnosticForm : AppBase
    {
        /// <summary>
        /// Keys under which OnLoad looks up the two labels in colControls and casts them to
        /// UILayer.
        /// </summary>
        const string DIAG_LASTRNUN_DATE_LABEL = "LastRunTimeLabel";
        const string DIAG_IHC_RESULT_LABEL = "LastRunStatusLabel";

        public string ihcResult = string.Empty;
        public string lastRunDate = string.Empty;

        /// <summary>
        /// Holds the values read from the file, status first and date second. ReadFromTxt appends
        /// to this same list and returns it, so on one instance indexes 0 and 1 keep the first pair
        /// ever read.
        /// </summary>
        private List<string> diagHelperInfo = new List<string>(); 
        /// <summary>
        /// The member names double as the keys searched for in the text file, through ToString.
        /// </summary>
        public enum DiagnosticInformation
        {
            InstrumentHealthCheckStatus,
            DiagLastRunDate
        }

        UILayer lblLastRunDate;
        UILayer lblIHCStatus;

        public override void OnLoad()
        {
            try
            {
                Agilent.Instrumentation.Framework.Bluejay.Bar.StaticControl.Instance.CloseProgressDialog();
                lblLastRunDate = (UILayer)this.colControls[DIAG_LASTRNUN_DATE_LABEL];
                lblIHCStatus = (UILayer)this.colControls[DIAG_IHC_RESULT_LABEL];
               
                //Show the latest diag test information from here
                diagHelperInfo = ReadFromTxt();
                // Both values are needed. With fewer than two entries the labels show the empty
                // defaults, for example when the file is missing or when the date line comes
                // before the status line.
                if (diagHelperInfo.Count > 1)
                {
                    lastRunDate = diagHelperInfo[1];
                    ihcResult = diagHelperInfo[0];
                }
              
                lblLastRunDate.MainText = string.Format("Run date time : {0}", lastRunDate);
                lblIHCStatus.MainText = string.Format("Status : {0}", ihcResult);
                
                
                // Reached only if the lookups and the file read succeed; an exception skips
                // base.OnLoad and goes to the catch.
                base.OnLoad();
            }
            catch (Exception ex)
            {
                string msg = "DiagnosticForm.cs - OnLoad : " + ex.Message;
                HandleException.Process(msg);
            }
        }//OnLoad

        public override void OnDispose()
        {
            try
            {
                base.OnDispose();
            }
            catch (Exception ex)
            {
                string msg = "DiagnosticForm.cs - OnDispose : " + ex.Message;
                HandleException.Process(msg);
            }
        }//OnDispose

        /// <summary>
        /// Read the own diag txt file to show latest diag test run date and time and status
        /// </summary>
        private List<string> ReadFromTxt()
        {
            // The path is rooted at "/" and built from the application root folder setting.
            string txtFilePath = "/" + Core.Settings.AppSetting.AppRootFolder + "/Diag_Info.txt";
            if (!File.Exists(txtFilePath))
            {               
                return diagHelperInfo;
            }

            //read from file 
            string line = string.Empty;     
            
            using (StreamReader str = new StreamReader(txtFilePath))
            {
                // Reading stops at the first date line, so a status line must come before it to be
                // picked up.
                while (((line = str.ReadLine()) != null))
                {
                    // A line that contains the key anywhere matches. Substring(28) drops 28
                    // characters, which is the 27-character key plus one separator when the key
                    // starts the line. A matching line shorter than 28 characters throws, and
                    // OnLoad's catch handles the exception.
                    if (!(line.IndexOf(DiagnosticInformation.InstrumentHealthCheckStatus.ToString()) == -1))
                        diagHelperInfo.Add(line.Substring(28));
                    if (!(line.IndexOf(DiagnosticInformation.DiagLastRunDate.ToString()) == -1))
                    {
                        // 16 is the 15-character DiagLastRunDate key plus one separator.
                        diagHelperInfo.Add(line.Substring(16));
                        break;
                    }
                }
            }
            return diagHelperInfo;
        }

        #region EVENT SUBSCRIPTION

        /// <summary>
        /// Runs when the UserInterface click topic fires, and opens the RunDiagnostic form.
        /// </summary>
        [EventSubscription("DiagnosticForm.btnRunDiagnosticTest.Click", typeof(UserInterface))]
        public void btnRunDiagnosticTest_OnClick(Object sender, EventArgs e)
        {
            try
            {
                this.LoadForm("RunDiagnostic");
            }
            catch (Exception ex)
            {
                string msg = "DiagnosticForm.cs - btnRunDiagnosticTest_OnClick : " + ex.Message;
                HandleException.Process(msg);
            }
        }//StartIHC_OnClick

        [EventSubscription("DiagnosticForm.btnBrowseReport.Click", typeof(UserInterface))]
        public void btnBrowseReport_OnClick(Object sender, EventArgs e)
        {
            try
            {
                this.LoadForm("DiagnosticReportExplorer",false);
            }
            catch (Exception ex)
            {
                string msg = "DiagnosticForm.cs - btnRunDiagnosticTest_OnClick : " + ex.Message;
                HandleException.Process(msg);
            }
        }//StartIHC_OnClick

        [EventSubscription("DiagnosticForm.btnClose.Click", typeof(UserInterface))]
        public void CloseDiagnosticForm_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Closing returns to the Settings form.
                this.LoadForm("Settings");
            }
            catch (Exception ex)
            {
                HandleException.Process("DiagnosticForm.ClosDiagnosticForm_OnClick", ex);
            }
        }//ClosDiagnosticForm_OnClick


        #endregion
    }//class DiagnosticForm
}//namespace Agilent.Instrumentaion.Framework.Bluejay.Diagnostic
