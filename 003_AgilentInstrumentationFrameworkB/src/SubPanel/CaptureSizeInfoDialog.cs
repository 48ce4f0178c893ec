/*
 * Fills a scroll table with the post-capture options passed in by the previous form and lets the
 * user close it with OK. Each option becomes one row holding its design size, PCR cycles and
 * capture size. OnLoad must run before OnDataFromPreviousForm, because the table field is only
 * looked up in OnLoad. OnDispose empties the same table.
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
    /// Show the post capture options: design size, PCR cycles and capture size
    /// </summary>
    class CaptureSizeInfoDialog : AppBase
    {
        #region Constructor

        #endregion Constructor

        #region Constants
        /// <summary>
        /// Key under which the table control is found in colControls.
        /// </summary>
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
            // With no parameters the table stays empty, but the progress dialog is still closed
            // below.
            if (objParams != null && objParams.Length > 0)
            {
                PostCaptureSelectionGuide guide = (PostCaptureSelectionGuide)objParams[0];

                if (guide.ColumnHeaders != null)
                {
                    // Each of the three headers is applied only if it is present, non-null and not
                    // blank after trimming. For example, a header list of two entries renames
                    // columns 0 and 1 and leaves column 2 with its existing heading, and a title
                    // of only spaces is skipped the same way.
                    if (guide.ColumnHeaders.Count > 0 && guide.ColumnHeaders[0] != null && !String.IsNullOrEmpty(guide.ColumnHeaders[0].Title) && guide.ColumnHeaders[0].Title.Trim().Length > 0)
                        m_infoTable.RenameColumn(0, guide.ColumnHeaders[0].Title, guide.ColumnHeaders[0].Width);

                    if (guide.ColumnHeaders.Count > 1 && guide.ColumnHeaders[1] != null && !String.IsNullOrEmpty(guide.ColumnHeaders[1].Title) && guide.ColumnHeaders[1].Title.Trim().Length > 0)
                        m_infoTable.RenameColumn(1, guide.ColumnHeaders[1].Title, guide.ColumnHeaders[1].Width);

                    if (guide.ColumnHeaders.Count > 2 && guide.ColumnHeaders[2] != null && !String.IsNullOrEmpty(guide.ColumnHeaders[2].Title) && guide.ColumnHeaders[2].Title.Trim().Length > 0)
                        m_infoTable.RenameColumn(2, guide.ColumnHeaders[2].Title, guide.ColumnHeaders[2].Width);
                }

                ItemEntry item = null;

                // Each option becomes one row: ItemName holds the design size, ItemData the PCR
                // cycle count and ItemRunDate the capture size, the last two turned into text with
                // ToString.
                foreach (PostCaptureOption option in guide.PostCaptureOptions)
                {
                    item = new ItemEntry();
                    item.ItemName = option.DesignSize;
                    item.ItemData = option.PCRCycles.ToString();
                    item.ItemRunDate = option.CaptureSize.ToString();

                    m_infoTable.AddItem(item, 0);
                }
            }

            // The progress dialog is closed before control passes to the base class.
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnDispose()
        {
            // Removes the rows added in OnDataFromPreviousForm before the base class disposes the
            // form.
            m_infoTable.ClearList();
            base.OnDispose();
        }

        #endregion

        #region UIEvent Handlers

        /// <summary>
        /// Closing with DialogResult.OK is the only way out that this class offers.
        /// </summary>
        [EventSubscription("CaptureSizeInfoDialog.OKButton.Click", typeof(UserInterface))]
        public void OKButton_OnClick(object sender, EventArgs e)
        {
            this.CloseDialog(DialogResult.OK);
        }

        #endregion
    }
}
