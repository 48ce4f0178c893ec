/*
 * Lets the user switch a "MainPanel" area between four run-data pages (run setup, run info,
 * labware info, audit trails) that all show one run-data model. OnDataFromPreviousForm stores the
 * model and resets the selection to the run-setup page. Each time the container becomes visible,
 * LoadRunDataForm loads the current page's form with the model as its only parameter. The four
 * click handlers, wired by event-subscription topics, change the current page, reload the form and
 * recolour the four title layers so that only the current one shows the active colour. The model
 * stays referenced until OnDispose.
 */
using System;
using System.Drawing;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Comm;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Bar;

namespace Agilent.Instrumentation.Framework.Bluejay.ViewPostRunData
{
    //************** For Run Data Categories form **************// 
    internal class RunDataCategories : AppBase
    {
        #region Private Data Members

        /// <summary>
        /// Starts at RunSetupPage and is reset to it by each OnDataFromPreviousForm; after that it
        /// is changed only through RespondToClick.
        /// </summary>
        private RunDataPage m_currentRunDataPage = RunDataPage.RunSetupPage;

        /// <summary>
        /// Unlike RunDataAuditTrails, this form keeps the model after receiving it, because every
        /// later page switch passes it on again.
        /// </summary>
        private RunDataModel m_runDataModel = null;

        private UILayer m_runSetup = null;
        private UILayer m_runInfo = null;
        private UILayer m_labwareInfo = null;
        private UILayer m_auditTrails = null;

        /// <summary>
        /// Blue marks the current page's title, and the dark grey is used for the other three.
        /// </summary>
        private Color m_activeColor = Color.FromArgb(0, 150, 255);
        private Color m_inactiveColor = Color.FromArgb(40, 40, 40);

        private const string RUN_SETUP = "RunSetup";
        private const string RUN_INFO = "RunInfo";
        private const string LABWARE_INFO = "LabwareInfo";
        private const string AUDIT_TRAILS = "AuditTrails";

        #endregion

        #region Public Functions

        public RunDataCategories()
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

                m_runSetup = (UILayer)colControls[RUN_SETUP];
                // UpdateTitleTextColor later sets a colour on all four layers. If a key yields no
                // layer, that assignment throws, and the catch there reports it.
                m_runInfo = (UILayer)colControls[RUN_INFO];
                m_labwareInfo = (UILayer)colControls[LABWARE_INFO];
                m_auditTrails = (UILayer)colControls[AUDIT_TRAILS];

                //************** Let the AppBase perform onLoad **************//
                base.OnLoad();
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: OnLoad(): {0}", exc.Message));
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                if (objParams != null)
                {
                    // When objParams is null the previous model is kept, yet the page below is
                    // still reset. An empty array throws here instead and skips the reset, the
                    // dialog close and the base call.
                    m_runDataModel = (RunDataModel)objParams[0];                   
                }

                //set the current run data page back to default
                m_currentRunDataPage = RunDataPage.RunSetupPage;
                // Only the titles are updated here; the run-setup form itself is loaded by the
                // next OnContainerVisible(true).
                UpdateTitleTextColor();

                StaticControl.Instance.CloseProgressDialog();

                //************** Let AppBase process data from previous form **************//
                base.OnDataFromPreviousForm(objParams);
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: OnDataFromPreviousForm(): {0}", exc.Message));
            }
        }

        public override void OnDispose()
        {
            try
            {
                // Releases the model reference kept since OnDataFromPreviousForm.
                if (m_runDataModel != null)
                {
                    m_runDataModel = null;
                }

                base.OnDispose();
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: OnDispose(): {0}", exc.Message));
            }
        }

        public override void OnContainerVisible(bool visible, params object[] objParams)
        {
            try
            {
                // The current page's form is loaded again each time the container is shown.
                // Returning to this view therefore shows the page last picked, unless new data has
                // reset it to run setup.
                if (visible)
                {
                    LoadRunDataForm();
                }              
                
                base.OnContainerVisible(visible, objParams);
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: OnContainerVisible(): {0}", exc.Message));
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// The page is stored first because LoadRunDataForm and UpdateTitleTextColor both switch on
        /// it. Calling either one before the assignment would load or highlight the old page.
        /// </summary>
        private void RespondToClick(RunDataPage runDataPage)
        {
            m_currentRunDataPage = runDataPage;
            LoadRunDataForm();
            UpdateTitleTextColor();
        }

        private void UpdateTitleTextColor()
        {
            try
            {
                // Each case sets all four layers, so exactly one title ends up active. A page
                // value not listed here leaves the colours unchanged.
                switch (m_currentRunDataPage)
                {


                    case RunDataPage.RunSetupPage:
                        m_runSetup.MainTextColor = m_activeColor;
                        m_runInfo.MainTextColor = m_inactiveColor;
                        m_labwareInfo.MainTextColor = m_inactiveColor;
                        m_auditTrails.MainTextColor = m_inactiveColor;
                        break;


                    case RunDataPage.RunInfoPage:
                        m_runSetup.MainTextColor = m_inactiveColor;
                        m_runInfo.MainTextColor = m_activeColor;
                        m_labwareInfo.MainTextColor = m_inactiveColor;
                        m_auditTrails.MainTextColor = m_inactiveColor;
                        break;


                    case RunDataPage.LabwareInfoPage:
                        m_runSetup.MainTextColor = m_inactiveColor;
                        m_runInfo.MainTextColor = m_inactiveColor;
                        m_labwareInfo.MainTextColor = m_activeColor;
                        m_auditTrails.MainTextColor = m_inactiveColor;
                        break;


                    case RunDataPage.AuditTrailsPage:
                        m_runSetup.MainTextColor = m_inactiveColor;
                        m_runInfo.MainTextColor = m_inactiveColor;
                        m_labwareInfo.MainTextColor = m_inactiveColor;
                        m_auditTrails.MainTextColor = m_activeColor;
                        break;
                }
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: UpdateTitleTextColor(): {0}", exc.Message));
            }
        }

        /// <summary>
        /// Every page is loaded into the same "MainPanel" target with a one-element array holding
        /// the model. That model is still null if OnDataFromPreviousForm has not supplied one. A
        /// page value not listed loads nothing.
        /// </summary>
        private void LoadRunDataForm()
        {
            try
            {
                switch (m_currentRunDataPage)
                {
                    case RunDataPage.RunSetupPage:
                        LoadForm("MainPanel", "RunDataRunSetup", new object[] {m_runDataModel});
                        break;

                    case RunDataPage.RunInfoPage:
                        LoadForm("MainPanel", "RunDataRunInfo", new object[] {m_runDataModel});
                        break;

                    case RunDataPage.LabwareInfoPage:
                        LoadForm("MainPanel", "RunDataLabwareInfo", new object[] {m_runDataModel});
                        break;

                    case RunDataPage.AuditTrailsPage:
                        // The array has the shape RunDataAuditTrails.OnDataFromPreviousForm reads:
                        // a RunDataModel in objParams[0].
                        LoadForm("MainPanel", "RunDataAuditTrails", new object[] {m_runDataModel});
                        break;
                }
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: LoadRunDataForm(): {0}", exc.Message));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Subscribed through the event broker under the topic in the attribute; the same
        /// guard-then-RespondToClick pattern repeats in the three handlers below.
        /// </summary>
        [EventSubscription("RunDataCategories.RunSetup.Click", typeof(UserInterface))]
        public void RunSetup_Click(object sender, EventArgs e)
        {
            try
            {
                // A click on the page already shown does nothing, so its form is not reloaded and
                // the colours are not reapplied.
                if (m_currentRunDataPage != RunDataPage.RunSetupPage)
                {
                    RespondToClick(RunDataPage.RunSetupPage);
                }
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: RunSetup_Click(): {0}", exc.Message));
            }
        }

        [EventSubscription("RunDataCategories.RunInfo.Click", typeof(UserInterface))]
        public void RunInfo_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_currentRunDataPage != RunDataPage.RunInfoPage)
                {
                    RespondToClick(RunDataPage.RunInfoPage);
                }
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: RunInfo_Click(): {0}", exc.Message));
            }
        }

        [EventSubscription("RunDataCategories.LabwareInfo.Click", typeof(UserInterface))]
        public void LabwareInfo_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_currentRunDataPage != RunDataPage.LabwareInfoPage)
                {
                    RespondToClick(RunDataPage.LabwareInfoPage);
                }
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: LabwareInfo_Click(): {0}", exc.Message));
            }
        }

        [EventSubscription("RunDataCategories.AuditTrails.Click", typeof(UserInterface))]
        public void AuditTrails_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_currentRunDataPage != RunDataPage.AuditTrailsPage)
                {
                    RespondToClick(RunDataPage.AuditTrailsPage);
                }
            }
            catch (Exception exc)
            {
                HandleException.Process(String.Format("RunDataCategories.cs: AuditTrails_Click(): {0}", exc.Message));
            }
        }

        #endregion

    }
}
