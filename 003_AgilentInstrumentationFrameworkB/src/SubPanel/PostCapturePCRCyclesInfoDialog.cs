/*
 * Fills a two-column scroll table with post-capture options from the previous form, listing each
 * design size with its PCR cycle count, and closes with OK. It reads the same
 * PostCaptureSelectionGuide as the capture size dialog but uses only the first two headers and
 * leaves the capture size out. OnLoad must run before OnDataFromPreviousForm so the table field is
 * set, and OnDispose clears the rows.
 */
using System;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    /// <summary>
    /// Show the post capture PCR cycles depends on different sizes
    /// </summary>
    class PostCapturePCRCyclesInfoDialog : AppBase
    {
        #region Constructor

        #endregion Constructor

        #region Constants
        private const string INFO_TABLE = "InfoTable";
        #endregion Constants

        #region Class Members
        private UIScrollTable m_infoTable = null;
        #endregion Class Members

        #region AppBase Override methods

        public override void OnLoad()
        {
            m_infoTable = (UIScrollTable)colControls[INFO_TABLE];
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Without parameters no rows are added, but the progress dialog is still closed.
            if (objParams != null && objParams.Length > 0)
            {
                PostCaptureSelectionGuide guide = (PostCaptureSelectionGuide)objParams[0];

                if (guide.ColumnHeaders != null)
                {
                    // A header is used only if it is present, non-null and not blank after
                    // trimming. A third header in the guide is ignored here.
                    if (guide.ColumnHeaders.Count > 0 && guide.ColumnHeaders[0] != null && !String.IsNullOrEmpty(guide.ColumnHeaders[0].Title) && guide.ColumnHeaders[0].Title.Trim().Length > 0)
                        m_infoTable.RenameColumn(0, guide.ColumnHeaders[0].Title, guide.ColumnHeaders[0].Width);

                    if (guide.ColumnHeaders.Count > 1 && guide.ColumnHeaders[1] != null && !String.IsNullOrEmpty(guide.ColumnHeaders[1].Title) && guide.ColumnHeaders[1].Title.Trim().Length > 0)
                        m_infoTable.RenameColumn(1, guide.ColumnHeaders[1].Title, guide.ColumnHeaders[1].Width);
                }

                ItemEntry item = null;

                // Each option yields one row: ItemName is the design size and ItemData is the PCR
                // cycle count as text, so a count of 12 is shown as "12".
                foreach (PostCaptureOption option in guide.PostCaptureOptions)
                {
                    item = new ItemEntry();
                    item.ItemName = option.DesignSize;
                    item.ItemData = option.PCRCycles.ToString();

                    m_infoTable.AddItem(item, 0);
                }
            }

            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnDispose()
        {
            // Removes the rows added above before the base class disposes the form.
            m_infoTable.ClearList();
            base.OnDispose();
        }

        #endregion

        #region UIEvent Handlers

        [EventSubscription("PostCapturePCRCyclesInfoDialog.OKButton.Click", typeof(UserInterface))]
        public void OKButton_OnClick(object sender, EventArgs e)
        {
            this.CloseDialog(DialogResult.OK);
        }

        #endregion
    }
}
