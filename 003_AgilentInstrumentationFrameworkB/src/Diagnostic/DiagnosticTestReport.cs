/*
 * Shows a diagnostic self-test report. OnLoad binds the form's labels, table and close button from
 * colControls. OnDataFromPreviousForm then fills the header texts from the received SelfTestList
 * and calls ConstructResultList. ConstructResultList adds one parent row per module, carrying a
 * rolled-up result, with that module's enabled test cases as child rows. The caller page name is
 * kept so Close_Button can return to the matching form. OnLoad must run before data arrives,
 * because the control fields stay null until it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    /// <summary>
    /// This class will Display the Diagnostic Test Report content
    /// </summary>
    class DiagnosticTestReport : AppBase
    {
        /// <summary>
        /// Control IDs
        /// </summary>
        private const string DIAG_REPORT_TABLE = "stDiagReportTable";
        private const string DIAG_REPORT_TITLE = "DiagnosticTestReportTitle";
        private const string DATE_LABEL = "Label1";
        private const string TIME_LABEL = "Label2";
        private const string PASSCOUNT_LABEL = "Label3";
        private const string NOTCOUNT_LABEL = "Label4";
        private const string DATE_TEXT = "lblDate";
        private const string TIME_TEXT = "lblTime";
        private const string PASSCOUNT_TEXT = "lblPassCount";
        private const string NOTCOUNT_TEXT = "lblNotRunCount";
        private const string CLOSE_BTN = "btnClose";

        /// <summary>
        /// Enum Status Name
        /// </summary>
        private const string RESULT_FAILED = "Failed";

        /// <summary>
        /// Scratch buffer for the child rows of the module being built; each parent row takes a
        /// copy of it, and it is then emptied for the next module.
        /// </summary>
        private List<ItemEntry> childList = new List<ItemEntry>();
        private SelfTestList m_selftestList = null;
        private UIScrollTable stDiagReportTable = null;
        private UILayer titleDiagnosticReport = null;
        private UILayer lblDate = null;
        private UILayer lblTime = null;
        private UILayer lblPassCount = null;
        private UILayer lblNotRunCount = null;
        private UILayer txtDate = null;
        private UILayer txtTime = null;
        private UILayer txtPassCount = null;
        private UILayer txtNotRunCount = null;
        UIButton btnClose = null;

        /// <summary>
        /// Loop bounds kept as fields; they are only meaningful during a ConstructResultList call.
        /// </summary>
        private int m_totalModule = 0;
        private int m_testCaseCount = 0;
        /// <summary>
        /// Caller page name from the fourth parameter slot; Close_Button compares it against known
        /// form names to pick where to go back.
        /// </summary>
        private string m_previousPage = string.Empty;
        private string m_testCaseResult = string.Empty;
        /// <summary>
        /// True when the report comes from the diagnostic page. It selects the EnableOnDiagnostic
        /// filter instead of EnableOnIHC and keeps module "000" in the table.
        /// </summary>
        private bool m_isDiagnosticReport = false;

        /// <summary>
        /// Initialization of the Diagnostic Test Report user interface
        /// </summary>
        public override void OnLoad()
        {
            // Closes the progress dialog before binding this form's controls.
            Bar.StaticControl.Instance.CloseProgressDialog();
            stDiagReportTable = (UIScrollTable)colControls[DIAG_REPORT_TABLE];
            titleDiagnosticReport = (UILayer)colControls[DIAG_REPORT_TITLE];
            lblDate = (UILayer)colControls[DATE_LABEL];
            lblTime = (UILayer)colControls[TIME_LABEL];
            lblPassCount = (UILayer)colControls[PASSCOUNT_LABEL];
            lblNotRunCount = (UILayer)colControls[NOTCOUNT_LABEL];
            txtDate = (UILayer)colControls[DATE_TEXT];
            txtTime = (UILayer)colControls[TIME_TEXT];
            txtPassCount = (UILayer)colControls[PASSCOUNT_TEXT];
            txtNotRunCount = (UILayer)colControls[NOTCOUNT_TEXT];
            btnClose = (UIButton)colControls[CLOSE_BTN];
            base.OnLoad();
        }

        /// <summary>
        /// Receiving Data from Diagnostic page
        /// </summary>
        /// <param name="objParams">Diagnostic Result list</param>
        public override void OnDataFromPreviousForm(params Object[] objParams)
        {
            try
            {
                // Expects at least four values: [0] the SelfTestList, [1] the title text, [2] the
                // caller page name and [3] a value convertible to bool. With fewer values or null,
                // the diagnostic form is loaded instead.
                if (objParams != null && objParams.Length >= 4)
                {
                    m_selftestList = (SelfTestList)objParams[0];
                    txtDate.MainText = m_selftestList.DiagResList.Date;
                    txtTime.MainText = m_selftestList.DiagResList.EndTime; 
                    // Shown as passed over total; for example, 8 passed of 10 displays "8/10".
                    txtPassCount.MainText = m_selftestList.DiagResList.PassCount + "/" + m_selftestList.DiagResList.TotalCount;
                    txtNotRunCount.MainText = m_selftestList.DiagResList.SkipCount.ToString();
                    titleDiagnosticReport.MainText = objParams[1].ToString();
                    m_previousPage = objParams[2].ToString();
                    // Convert.ToBoolean accepts a bool or a "True"/"False" string and yields false
                    // for null; this must be set before ConstructResultList, which reads it.
                    m_isDiagnosticReport = Convert.ToBoolean(objParams[3]);
                    //Construct result list
                    ConstructResultList();
                    //Refresh Diag Report Table.
                    this.colControls[DIAG_REPORT_TABLE].Invoke(new Action(() =>
                    {
                        // Refresh runs through the control's Invoke so the redraw happens on the
                        // control's thread after all rows are added.
                        stDiagReportTable.Refresh();
                    }));
                    base.OnDataFromPreviousForm(objParams);
                }                    
                else
                    base.LoadForm("DiagnosticForm");
            }
            catch (Exception e)
            {
                // Any failure is logged with a method prefix and swallowed, so the form may stay
                // partly filled.
                HandleException.Process(String.Format("{0}{1}", "DiagnosticTestReport.cs - OnDataFromPreviousForm : ", e.Message));
            }
        }

        /// <summary>
        /// Dispose method of the Diagnostic Test Report user interface
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// This method construct Received parse results to scroll table
        /// </summary>
        private void ConstructResultList()
        {
            List<TestCase> l_TestCaseList = new List<TestCase>();

            try
            {
                string l_parentResult = String.Empty;

                // Walks every module and turns each one with at least one enabled test case into a
                // parent row holding its test cases as children.
                m_totalModule = m_selftestList.ModuleList.Count();
                for (int index = 0; index < m_totalModule; index++)
                {
                    //Initilzing Results 
                    l_parentResult = DiagUserTestStatus.Skipped.ToString();

                    //Skip the diagnostics module unless the report is from diagnostic page
                    if (!m_isDiagnosticReport && m_selftestList.ModuleList[index].Id.CompareTo("000") == 0)
                    {
                        // For non-diagnostic reports, the module whose Id equals "000" gets no row
                        // at all.
                        continue;
                    }
                    else
                    {
                        l_TestCaseList.Clear();

                        // Only test cases enabled for the current report kind are shown and
                        // counted toward the module result.
                        if (m_isDiagnosticReport == true)
                            l_TestCaseList = m_selftestList.ModuleList[index].TestCaseList.Where(n => n.EnableOnDiagnostic == true).ToList();
                        else
                            l_TestCaseList = m_selftestList.ModuleList[index].TestCaseList.Where(n => n.EnableOnIHC == true).ToList();

                        m_testCaseCount = l_TestCaseList.Count;

                        //Run till atleast 1 testcase is available
                        if (m_testCaseCount != 0)
                        {
                            for (int i = 0; i < m_testCaseCount; i++)
                            {
                                // Each raw test-case result string is kept both for the roll-up
                                // and as the child row's displayed data.
                                m_testCaseResult = l_TestCaseList[i].Result;

                                //If Parent result is not equal to Failed, update it from the current Testcase result.
                                if (string.Compare(l_parentResult, RESULT_FAILED) != 0)
                                {
                                    // The parent starts as Skipped. Error turns it into "Failed",
                                    // and the outer guard then freezes it. Aborted always
                                    // overrides Passed, but Passed never overrides Aborted. Any
                                    // other string leaves the parent unchanged. For example,
                                    // Passed, Aborted, Passed gives
                                    // Skipped→Passed→Aborted→Aborted. Passed, Error, Aborted gives
                                    // Passed→Failed and stays Failed.
                                    if (string.Compare(m_testCaseResult, DiagUserTestStatus.Error.ToString()) == 0)
                                        l_parentResult = RESULT_FAILED;
                                    else if (string.Compare(m_testCaseResult, DiagUserTestStatus.Aborted.ToString()) == 0)
                                        l_parentResult = DiagUserTestStatus.Aborted.ToString();
                                    else if (string.Compare(m_testCaseResult, DiagUserTestStatus.Passed.ToString()) == 0
                                             && string.Compare(l_parentResult, DiagUserTestStatus.Aborted.ToString()) != 0)
                                        l_parentResult = DiagUserTestStatus.Passed.ToString();
                                }

                                //Construct child item entry to Table
                                ItemEntry childEntry = new ItemEntry()
                                {
                                    ItemName = l_TestCaseList[i].Name,
                                    ItemChild = null,
                                    ItemID = null,
                                    ItemData = m_testCaseResult
                                };
                                // Children accumulate in the shared buffer until the parent row is
                                // built.
                                childList.Add(childEntry);
                            }

                            //Construct parent item entry to table
                            ItemEntry parentEntry = new ItemEntry()
                                            {
                                                ItemName = m_selftestList.ModuleList[index].Name,
                                                ItemChild = new List<ItemEntry>(childList),
                                                ItemID = null,
                                                ItemData = l_parentResult
                                            };
                            // Added only when the module had at least one enabled test case, so
                            // modules with none produce no row.
                            stDiagReportTable.AddItem(parentEntry, 0);
                            // Emptied so the next module starts with no children.
                            childList.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception here stops row building; the rows already added stay in the table.
                HandleException.Process(String.Format("{0}{1}", "DiagnosticTestReport.cs - ConstructResultList : ", e.Message));
            }
        }

        /// <summary>
        /// Handler bound through the event broker to the close button's click topic on the
        /// user-interface thread handler.
        /// </summary>
        [EventSubscription("DiagnosticTestReport.btnClose.Click",
            typeof (Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Close_Button(object sender, EventArgs e)
        {
            try
            {
                // Only the two known caller names navigate. Any other value, including the empty
                // default, leaves this form open.
                if (m_previousPage.CompareTo("DiagnosticProgress") == 0)
                {
                    //Load Diagnostic page
                    base.LoadForm("DiagnosticForm");
                }
                else if (m_previousPage.CompareTo("DiagnosticReportExplorer") == 0)
                {
                    //Load Diagnostic Report Explorer page
                    base.LoadForm("DiagnosticReportExplorer");
                }
            }
            catch (Exception error)
            {
                // Navigation failures are logged and swallowed.
                HandleException.Process(String.Format("{0}{1}", "DiagnosticTestReport.cs - Close_Button : ", error.Message));
            }
        }
    }
}
