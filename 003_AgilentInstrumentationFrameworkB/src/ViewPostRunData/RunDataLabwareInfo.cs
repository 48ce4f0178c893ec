using System;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;

namespace Agilent.Instrumentation.Framework.Bluejay.ViewPostRunData
{
    /// <summary>
    /// Implementation of business logic of RunDataLabwareInfo.xml.
    /// </summary>
    internal class RunDataLabwareInfo : AppBase
    {
        #region Constructors

        /// <summary>
        /// Constructor to initialize components of the implementation.
        /// </summary>
        public RunDataLabwareInfo() { }

        #endregion Constructors

        #region Components

        /// <summary>
        /// Loaded run data model.
        /// </summary>
        private RunDataModel m_runDataModel = null;
        /// <summary>
        /// Labware info scroll table control.
        /// </summary>
        private const string LABWARE_INFO_SCROLL_TABLE = "LabwareInfoScrollTable";
        /// <summary>
        /// Labware Info scroll table control.
        /// </summary>
        private UIScrollTable m_labwareInfoScrollTable = null;

        #endregion Components

        #region Framework Events

        /// <summary>
        /// Called when the Form FlexForms.Xml is loaded.  This method allow to initialize, define your variable and also perform implementation logic before firing other events such as button click, list box selecte index changed and etc.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                #region Implementation

                // Assign all UI components into their respective object of type instrument framework UI.
                m_labwareInfoScrollTable = (UIScrollTable)base.colControls[LABWARE_INFO_SCROLL_TABLE];

                base.OnLoad();

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataLabwareInfo.cs: OnLoad(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Called before the form is displayed in the foreground.  This method allows to initialize, define your variable and also perform implementation logic before firing other events such as button click, list box selecte index changed and etc. 
        /// </summary>
        /// <param name="objParams">Data from another form or user control.</param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                #region Implementation

                // The first parameter is expected to be the RunDataModel passed on from the
                // explorer; an empty array throws and is handled by the catch.
                if (objParams != null)
                {
                    // Acquire the loaded run data model.
                    m_runDataModel = (RunDataModel)objParams[0];

                    if (m_runDataModel != null)
                    {
                        this.PerformDataPresentation();
                        // The reference is released right after the table is filled; the screen
                        // keeps only the rendered rows.
                        m_runDataModel = null;
                    }
                }

                // This runs even when no model was supplied, so the progress dialog is never left
                // open.
                StaticControl.Instance.CloseProgressDialog();

                base.OnDataFromPreviousForm(objParams);

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataLabwareInfo.cs: OnDataFromPreviousForm(): {0}", ex.Message));
            }
        }

        #endregion Framework Events

        #region Private Methods

        /// <summary>
        /// Present the loaded data on the UI.
        /// </summary>
        private void PerformDataPresentation()
        {
            try
            {
                #region Implementation
                
                // The rows of an earlier model are dropped before this model's rows are added.
                m_labwareInfoScrollTable.ClearList();
                if (m_runDataModel.LabwareInfos.Count > 0)
                {
                    for (int index = 0; index < m_runDataModel.LabwareInfos.Count; index++)
                    {
                        // Hide Tip Box1, Tip Box2, Tip Box3, Tip Box4 from being displayed in Labware Information.
                        if (m_runDataModel.LabwareInfos[index].Name != "Tip Box1" &&
                            m_runDataModel.LabwareInfos[index].Name != "Tip Box2" &&
                            m_runDataModel.LabwareInfos[index].Name != "Tip Box3" &&
                            m_runDataModel.LabwareInfos[index].Name != "Tip Box4")
                        {
                            // Fields are joined with commas to form the table row, so a comma
                            // inside any value, such as a name, would shift the following columns.
                            m_labwareInfoScrollTable.AddItem(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", m_runDataModel.LabwareInfos[index].Name, m_runDataModel.LabwareInfos[index].SerialNumber, m_runDataModel.LabwareInfos[index].PartNumber, m_runDataModel.LabwareInfos[index].LotNumber, m_runDataModel.LabwareInfos[index].DesignID, m_runDataModel.LabwareInfos[index].ExpiryDate, m_runDataModel.LabwareInfos[index].IndexStrip.ToString(), m_runDataModel.LabwareInfos[index].PCRCycle.ToString()));
                        }
                    }
                }

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataLabwareInfo.cs: PerformDataPresentation(): {0}", ex.Message));
            }
        }

        #endregion Private Methods
    }
}
