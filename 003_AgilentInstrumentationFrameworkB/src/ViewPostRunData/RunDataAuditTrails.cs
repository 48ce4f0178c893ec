/*
 * Fills a scroll table with one row per audit-trail entry of a run-data model handed in by the
 * previous form. OnLoad must run first, since it fetches the table from the loaded controls by
 * key. OnDataFromPreviousForm then takes the model, builds the rows through
 * PerformDataPresentation, and drops its reference to the model again. Each entry string is split
 * at its first "|" into an action and a date, and every row shows the model's single user.
 */
using System;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.ViewPostRunData
{
    //************** For Run Data Audit Trails form **************//
    internal class RunDataAuditTrails : AppBase
    {
        #region Private Data Members

        /// <summary>
        /// Holds the model only while PerformDataPresentation runs; OnDataFromPreviousForm sets it
        /// back to null right afterwards.
        /// </summary>
        private RunDataModel m_runDataModel = null;
        private UIScrollTable m_auditTrailsScrollTable = null;

        private const string AUDIT_TRAILS_SCROLL_TABLE = "AuditTrailsScrollTable";

        #endregion

        #region Public Functions

        public RunDataAuditTrails()
            : base()
        {
        }

        #endregion

        #region Public Override Functions

        public override void OnLoad()
        {
            try
            {
                //************** Get all controls from the xml (if any exist) **************//                            

                m_auditTrailsScrollTable = (UIScrollTable)colControls[AUDIT_TRAILS_SCROLL_TABLE];

                //************** Let the AppBase perform onLoad **************//
                base.OnLoad();
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataAuditTrails.cs: OnLoad(): {0}", exc.Message));
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                if (objParams != null)
                {
                    // Only the first parameter is read. An empty array or a value that is not a
                    // RunDataModel throws here, the catch reports it, and the progress-dialog
                    // close and the base call below are skipped.
                    m_runDataModel = (RunDataModel)objParams[0];

                    if (m_runDataModel != null)
                    {
                        PerformDataPresentation();

                        //set to null to avoid heap leak
                        m_runDataModel = null;
                    }
                }

                // Also reached when objParams is null or holds a null model, so the dialog closes
                // even when no rows are built.
                StaticControl.Instance.CloseProgressDialog();

                //************** Let AppBase process data from previous form **************//
                base.OnDataFromPreviousForm(objParams);
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataAuditTrails.cs: OnDataFromPreviousForm(): {0}", exc.Message));
            }
        }
        #endregion

        #region Private Functions

        private void PerformDataPresentation()
        {
            try
            {
                //********** Populate the Audit Trail scroll table with data **********//
                // The rows of an earlier model are dropped before this model's rows are added.
                m_auditTrailsScrollTable.ClearList();
                // With no entries the table stays cleared and Refresh is not called.
                if (m_runDataModel.AuditTrails.Count > 0)
                {
                    string strAuditTrail = null;

                    string strAction = null;

                    string strDate = null;


                    for (int i = 0; i < m_runDataModel.AuditTrails.Count; i++)
                    {
                        strAuditTrail = m_runDataModel.AuditTrails[i];

                        // The action is the text before the first "|", so "A|B|C" gives "A". An
                        // entry with no "|" makes IndexOf return -1 and Substring throw; the catch
                        // then stops adding the rows that follow, while earlier rows stay in the
                        // table.
                        strAction = strAuditTrail.Substring(0, strAuditTrail.IndexOf("|"));

                        // The date is everything after the first "|", so "A|B|C" gives "B|C".
                        strDate = strAuditTrail.Substring(strAuditTrail.IndexOf("|") + 1);

                        ItemEntry auditTrailsEntry = new ItemEntry();
                        auditTrailsEntry.ItemName = strAction;
                        // Every row shows the same user, taken from the model rather than from the
                        // entry string.
                        auditTrailsEntry.ItemData = m_runDataModel.User;
                        auditTrailsEntry.ItemRunDate = strDate;

                        m_auditTrailsScrollTable.AddItem(auditTrailsEntry, 0);
                    }
                    m_auditTrailsScrollTable.Refresh();
                }
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataAuditTrails.cs: PerformDataPresentation(): {0}", exc.Message));
            }
        }

        #endregion
    }
}
