/*
 * Shows a fixed two-row table of enzymatic fragmentation times, one row per NGS read length, and
 * closes with DialogResult.OK. The rows come from the constants here, not from the previous form's
 * parameters. OnLoad must have run first so that the table field is set.
 */
using System;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    /// <summary>
    /// Show the enzymatic fragmentation times for each NGS read length
    /// </summary>
    class EnzymaticFragmentationInfoDialog : AppBase
    {
        #region Constructor

        #endregion Constructor

        #region Constants
        private const string INFO_TABLE = "InfoTable";

        // NGS read length : fragmentation times
        private const string FIRST_NGS_READ_LENGTH = "2x100bp";
        /// <summary>
        /// These read-length and time strings are placed into the table cells exactly as written.
        /// </summary>
        private const string SECOND_NGS_READ_LENGTH = "2x150bp";
        private const string TWENTY_FIVE_MINUTES = "25 minutes";
        private const string FIFTEEN_MINUTES = "15 minutes";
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
            // Each row is one comma-separated string with three fields, so the first row reads
            // "2x100bp,25 minutes,25 minutes" and the second reads "2x150bp,15 minutes,25
            // minutes". Both rows are added again on every call.
            m_infoTable.AddItem(string.Format("{0},{1},{2}", FIRST_NGS_READ_LENGTH, TWENTY_FIVE_MINUTES, TWENTY_FIVE_MINUTES));
            m_infoTable.AddItem(string.Format("{0},{1},{2}", SECOND_NGS_READ_LENGTH, FIFTEEN_MINUTES, TWENTY_FIVE_MINUTES));
            m_infoTable.UIEnabled = false;

            // objParams is not read here; it is only passed on to the base class after the
            // progress dialog is closed.
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        #endregion

        #region UIEvent Handlers

        [EventSubscription("EnzymaticFragmentationInfoDialog.OKButton.Click", typeof(UserInterface))]
        public void OKButton_OnClick(object sender, EventArgs e)
        {
            this.CloseDialog(DialogResult.OK);
        }

        #endregion
    }
}
