/*
 * Tracks a state for each run setup step and repaints a row of step markers, titles and connecting
 * lines to match it. A map from step to state is filled once, then rewritten in full by
 * SetActiveStep. Three paths reach SetActiveStep: the first data handoff, clicks on a step marker
 * or title, and navigation events from the event broker. After each rewrite UpdateUIStepStatus
 * walks the map and sets images, tags and colors, with several internal steps sharing one visible
 * marker. Accepted clicks raise ProgressIndicatorCurrentStepChanged carrying the chosen step,
 * while navigation events repaint without raising it.
 */
using System;
using System.Collections.Generic;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.UI.UILayer;
using System.Drawing;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// This class is responsible for handling the user interface for the run setup progress indicator.
    /// </summary>
    internal class SetupProgressIndicator : AppBase
    {
        #region Members

        /// <summary>
        /// Used for the title text of the current step and for every connecting line whose
        /// following step is current or completed.
        /// </summary>
        private Color m_activeColor = Color.FromArgb(0, 150, 255);
        /// <summary>
        /// Used for lines leading to clickable or disabled steps, and for the titles of clickable
        /// and disabled steps.
        /// </summary>
        private Color m_disabledColor = Color.FromArgb(172, 172, 172);
        /// <summary>
        /// Only used as title text color for completed steps; completed lines use the active color
        /// instead.
        /// </summary>
        private Color m_completedColor = Color.FromArgb(7, 67, 155);
        /// <summary>
        /// State of every step, keyed by step. An empty map means not yet initialized, and
        /// InitializeRunSetupStep and the navigation handler both test for that. Once filled it
        /// holds ten entries, and SetActiveStep overwrites all ten on every call. OnDispose clears
        /// it and sets it to null.
        /// </summary>
        private Dictionary<RunSetupStep, RunSetupStepState> m_stepsInfo = new Dictionary<RunSetupStep, RunSetupStepState>(5);

        #endregion

        #region Events

        /// <summary>
        /// Declared through the attribute and, if still unattached, registered by hand in
        /// OnDataFromPreviousForm. SetActiveStep raises it only when called with
        /// publishStepChangedEvent true, which happens only from the click handlers.
        /// </summary>
        [EventPublication("SetupProgressIndicator.ProgressIndicatorCurrentStepChanged", HandlerRestriction.Any)]
        public event EventHandler ProgressIndicatorCurrentStepChanged;

        #endregion

        #region AppBase Methods
        
        /// <summary>
        /// Adds nothing to the base load behavior; step state is set up later, in
        /// OnDataFromPreviousForm.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();
        }

        /// <summary>
        /// The incoming objParams are not used, and the base method is called without them. The
        /// steps are initialized first, so the map is filled before any navigation event subscribed
        /// below can arrive. Initialization runs only when the map is empty, so a repeated call
        /// does not reset the steps.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm();
            InitializeRunSetupStep();

            // Registers the publication only when no handler is attached yet, so a publication
            // already wired up through the attribute is left as it is.
            if (ProgressIndicatorCurrentStepChanged == null)
                CEventBroker.getInstance().AddPublication("SetupProgressIndicator.ProgressIndicatorCurrentStepChanged",
                                                          this,
                                                          ref ProgressIndicatorCurrentStepChanged,
                                                          HandlerRestriction.Any);

            // Navigation events are delivered through the UserInterface handler and end in
            // RunSetupNavigation_CurrentStepChanged, which moves the indicator without publishing.
            CEventBroker.getInstance().AddSubscription("RunSetupNavigation.CurrentStepChanged",
                this, RunSetupNavigation_CurrentStepChanged, new Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface());
        }

        /// <summary>
        /// Releases the step map and then detaches from the broker, undoing both registrations made
        /// in OnDataFromPreviousForm by the same topic names and the same delegate.
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();

            m_stepsInfo.Clear();
            m_stepsInfo = null;

            CEventBroker.getInstance().RemovePublication("SetupProgressIndicator.ProgressIndicatorCurrentStepChanged",
                this, ref ProgressIndicatorCurrentStepChanged);

            CEventBroker.getInstance().RemoveSubscription("RunSetupNavigation.CurrentStepChanged",
                                                          this,
                                                          RunSetupNavigation_CurrentStepChanged);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Both the marker and the title of the first step route here. A click on a disabled step
        /// or on the current step is ignored.
        /// </summary>
        [EventSubscription("SetupProgressIndicator.EnterRunInfoStep.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("SetupProgressIndicator.EnterRunInfoTitle.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void EnterRunInfoStep_OnClick(object sender, EventArgs e)
        {
            if ((m_stepsInfo[RunSetupStep.EnterRunInfo] == RunSetupStepState.DisabledStep) ||
                (m_stepsInfo[RunSetupStep.EnterRunInfo] == RunSetupStepState.CurrentStep))
                return;

            // Returning to the first step keeps DeckSetup reachable if it already was. For
            // example, DeckSetup Completed gives true, so DeckSetup becomes Clickable; DeckSetup
            // Disabled gives false and it stays Disabled.
            bool enableNextStep = (m_stepsInfo[RunSetupStep.DeckSetup] != RunSetupStepState.DisabledStep);
            SetActiveStep(RunSetupStep.EnterRunInfo, enableNextStep, true);
        }

        [EventSubscription("SetupProgressIndicator.DeckSetupTitle.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("SetupProgressIndicator.DeckSetupStep.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void DeckSetupStep_OnClick(object sender, EventArgs e)
        {
            if ((m_stepsInfo[RunSetupStep.DeckSetup] == RunSetupStepState.DisabledStep) ||
                (m_stepsInfo[RunSetupStep.DeckSetup] == RunSetupStepState.CurrentStep))
                return;

            // Always activates DeckSetup with VerifyLabware enabled and publishes the change.
            SetActiveStep(RunSetupStep.DeckSetup, true, true);
        }

        [EventSubscription("SetupProgressIndicator.VerifyLabwareStep.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("SetupProgressIndicator.VerifyLabwareTitle.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void VerifyLabwareStep_OnClick(object sender, EventArgs e)
        {
            // The guard reads VerifyLabware, but the step activated is VerifyLabware_Running. That
            // case disables every visible step except the verify marker, so no other step can be
            // clicked until a navigation event moves the indicator on.
            if ((m_stepsInfo[RunSetupStep.VerifyLabware] == RunSetupStepState.DisabledStep) ||
                (m_stepsInfo[RunSetupStep.VerifyLabware] == RunSetupStepState.CurrentStep))
                return;

            SetActiveStep(RunSetupStep.VerifyLabware_Running, false, true);
        }

        [EventSubscription("SetupProgressIndicator.EnterSampleInfoStep.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("SetupProgressIndicator.EnterSampleInfoTitle.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void EnterSampleInfoStep_OnClick(object sender, EventArgs e)
        {
            // Entering sample info from a click enables ConfirmSetup and ConfirmSetup_2 as the
            // next steps.
            if ((m_stepsInfo[RunSetupStep.EnterSampleInfo] == RunSetupStepState.DisabledStep) ||
                (m_stepsInfo[RunSetupStep.EnterSampleInfo] == RunSetupStepState.CurrentStep))
                return;

            SetActiveStep(RunSetupStep.EnterSampleInfo, true, true);
        }

        [EventSubscription("SetupProgressIndicator.ConfirmSetupStep.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("SetupProgressIndicator.ConfirmSetupTitle.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void ConfirmSetupStep_OnClick(object sender, EventArgs e)
        {
            // The guard checks only ConfirmSetup. After ConfirmSetup becomes current,
            // ConfirmSetup_2 is set Disabled.
            if ((m_stepsInfo[RunSetupStep.ConfirmSetup] == RunSetupStepState.DisabledStep) ||
                (m_stepsInfo[RunSetupStep.ConfirmSetup] == RunSetupStepState.CurrentStep))
                return;

            SetActiveStep(RunSetupStep.ConfirmSetup, true, true);
        }

        #endregion

        #region Util

        /// <summary>
        /// Fills the map only when it is empty. The Add calls would throw on keys that are already
        /// present, and the count check prevents that. The first step starts current and the other
        /// nine disabled.
        /// </summary>
        private void InitializeRunSetupStep()
        {
            if (m_stepsInfo.Count == 0)
            {
                m_stepsInfo.Add(RunSetupStep.EnterRunInfo, RunSetupStepState.CurrentStep);
                m_stepsInfo.Add(RunSetupStep.DeckSetup, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.VerifyLabware, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.EnterSampleInfo, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.ConfirmSetup, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.VerifyLabware_Running, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.ViewLabwareErrorList, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.EnterBaitInfo, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.PrePCRCycleConfiguration, RunSetupStepState.DisabledStep);
                m_stepsInfo.Add(RunSetupStep.ConfirmSetup_2, RunSetupStepState.DisabledStep);
                // Calling with enableNextStep false and publishStepChangedEvent false paints the
                // initial display with DeckSetup disabled and raises no event.
                SetActiveStep(RunSetupStep.EnterRunInfo, false, false);
            }
        }

        /// <summary>
        /// Every case assigns all ten entries, so the resulting map depends only on activeStep and
        /// enableNextStep and not on the previous state. enableNextStep only chooses between
        /// Clickable and Disabled for the step or steps after the active one. The display is always
        /// repainted, and the event is raised only when asked.
        /// </summary>
        private void SetActiveStep(RunSetupStep activeStep, bool enableNextStep, bool publishStepChangedEvent)
        {
            switch (activeStep)
            {
                // With enableNextStep true both VerifyLabware and VerifyLabware_Running become
                // clickable. This keeps the shared verify marker clickable in
                // GetVerifyLabwareState.
                case RunSetupStep.DeckSetup:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.DisabledStep;
                        // PrePCRCycleConfiguration is marked completed here, as in every case
                        // except PrePCRCycleConfiguration and EnterRunInfo, so it never feeds a
                        // current state into the first marker from these cases.
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }

                // EnterSampleInfo follows VerifyLabware, so enableNextStep decides whether it
                // becomes clickable.
                case RunSetupStep.VerifyLabware:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }

                // Every visible step, including the completed EnterRunInfo and DeckSetup, is
                // disabled while verification runs. The verify marker still shows current, because
                // GetVerifyLabwareState treats a current VerifyLabware_Running as current.
                case RunSetupStep.VerifyLabware_Running:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }

                // VerifyLabware itself is disabled here, yet the shared verify marker shows
                // current because ViewLabwareErrorList is current.
                case RunSetupStep.ViewLabwareErrorList:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }

                // No step after this one is made clickable, and enableNextStep has no effect in
                // this case.
                case RunSetupStep.EnterBaitInfo:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }

                // Both ConfirmSetup and ConfirmSetup_2 follow sample entry, so enableNextStep
                // controls both; every verify-related step becomes completed.
                case RunSetupStep.EnterSampleInfo:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        break;
                    }

                // ConfirmSetup_2 is disabled, so the ConfirmSetup_2 branch of UpdateUIStepStatus
                // falls back to ConfirmSetup's state (current).
                case RunSetupStep.ConfirmSetup:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }
                // Shares the first visible marker with EnterRunInfo. Here EnterRunInfo is
                // completed but PrePCRCycleConfiguration is current, and enableNextStep decides
                // whether DeckSetup is clickable.
                case RunSetupStep.PrePCRCycleConfiguration:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }
                // Marks every other step completed and makes ConfirmSetup_2 current, which the
                // shared ConfirmSetup marker shows as current.
                case RunSetupStep.ConfirmSetup_2:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.CompletedStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.CurrentStep;
                        break;
                    }
                // Any step value without its own case, as well as EnterRunInfo, resets the
                // indicator to the first step. For example, (EnterRunInfo, true) gives
                // EnterRunInfo Current, DeckSetup Clickable and the other eight Disabled.
                case RunSetupStep.EnterRunInfo:
                default:
                    {
                        m_stepsInfo[RunSetupStep.EnterRunInfo] = RunSetupStepState.CurrentStep;
                        m_stepsInfo[RunSetupStep.DeckSetup] = enableNextStep ? RunSetupStepState.ClickableStep : RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterSampleInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.VerifyLabware_Running] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ViewLabwareErrorList] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.EnterBaitInfo] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] = RunSetupStepState.DisabledStep;
                        m_stepsInfo[RunSetupStep.ConfirmSetup_2] = RunSetupStepState.DisabledStep;
                        break;
                    }
            }

            // Repainting happens before the event is raised, so subscribers see the indicator
            // already updated.
            UpdateUIStepStatus();

            // False for initialization and for navigation events, so only clicks publish a step
            // change.
            if (publishStepChangedEvent)
                ProgressIndicatorCurrentStepChanged(this,
                    new ProgressIndicatorCurrentStepChangedEventArgs(activeStep));
        }

        /// <summary>
        /// Every key is visited, and several keys paint the same controls. VerifyLabware,
        /// VerifyLabware_Running, EnterBaitInfo and ViewLabwareErrorList all drive the verify
        /// marker. ConfirmSetup and ConfirmSetup_2 drive the confirm marker, and EnterRunInfo and
        /// PrePCRCycleConfiguration drive the first marker. Where those keys disagree, the last one
        /// visited decides the final look. Each line after a marker takes its color from the state
        /// of the step that follows it.
        /// </summary>
        private void UpdateUIStepStatus()
        {
            foreach(RunSetupStep step in m_stepsInfo.Keys)
            {
                if (step == RunSetupStep.DeckSetup)
                {
                    UpdateImageStep((UILayer)colControls["DeckSetupStep"],
                                    (UILayer)colControls["DeckSetupTitle"],
                                    m_stepsInfo[step],
                                    RunSetupStep.DeckSetup.ToString());

                    // The line after DeckSetup is lit only when VerifyLabware is current or
                    // completed.
                    UpdateLineColor((UILayer)colControls["DeckSetupLine"],
                                    m_stepsInfo[RunSetupStep.VerifyLabware]);
                }
                else if (step == RunSetupStep.VerifyLabware ||
                          step == RunSetupStep.VerifyLabware_Running ||
                          step == RunSetupStep.EnterBaitInfo ||
                          step == RunSetupStep.ViewLabwareErrorList)
                {
                    // For every map SetActiveStep produces, the four verify-related keys give the
                    // same state here, so repainting the marker four times gives one consistent
                    // result.
                    UpdateImageStep((UILayer)colControls["VerifyLabwareStep"],
                                    (UILayer)colControls["VerifyLabwareTitle"],
                                    GetVerifyLabwareState(step),
                                    RunSetupStep.VerifyLabware.ToString());

                    UpdateLineColor((UILayer)colControls["VerifyLabwareLine"],
                                    m_stepsInfo[RunSetupStep.EnterSampleInfo]);
                }
                else if (step == RunSetupStep.EnterSampleInfo)
                {
                    UpdateImageStep((UILayer)colControls["EnterSampleInfoStep"],
                                    (UILayer)colControls["EnterSampleInfoTitle"],
                                    m_stepsInfo[step],
                                    RunSetupStep.EnterSampleInfo.ToString());

                    UpdateLineColor((UILayer)colControls["EnterSampleInfoLine"],
                                    m_stepsInfo[RunSetupStep.ConfirmSetup]);
                }
                else if (step == RunSetupStep.ConfirmSetup)
                {
                    // The last marker has no connecting line after it.
                    UpdateImageStep((UILayer)colControls["ConfirmSetupStep"],
                                    (UILayer)colControls["ConfirmSetupTitle"],
                                    m_stepsInfo[step],
                                    RunSetupStep.ConfirmSetup.ToString());
                }
                else if (step == RunSetupStep.ConfirmSetup_2)
                {
                    // Shows current when ConfirmSetup_2 is current and otherwise mirrors
                    // ConfirmSetup. The two branches therefore differ only in the ConfirmSetup_2
                    // case, where ConfirmSetup is completed.
                    UpdateImageStep((UILayer)colControls["ConfirmSetupStep"],
                                    (UILayer)colControls["ConfirmSetupTitle"],
                                    m_stepsInfo[RunSetupStep.ConfirmSetup_2] == RunSetupStepState.CurrentStep ?
                                        RunSetupStepState.CurrentStep :
                                        m_stepsInfo[RunSetupStep.ConfirmSetup],
                                    RunSetupStep.ConfirmSetup.ToString());
                }
                else if (step == RunSetupStep.PrePCRCycleConfiguration)
                {
                    // Shows current when PrePCRCycleConfiguration is current and otherwise mirrors
                    // EnterRunInfo. In the PrePCRCycleConfiguration case, EnterRunInfo's own
                    // branch would give completed instead.
                    UpdateImageStep((UILayer)colControls["EnterRunInfoStep"],
                        (UILayer)colControls["EnterRunInfoTitle"],
                        m_stepsInfo[RunSetupStep.PrePCRCycleConfiguration] == RunSetupStepState.CurrentStep ? 
                            RunSetupStepState.CurrentStep :
                            m_stepsInfo[RunSetupStep.EnterRunInfo],
                        RunSetupStep.EnterRunInfo.ToString());
                    
                    UpdateLineColor((UILayer)colControls["EnterRunInfoLine"],
                        m_stepsInfo[RunSetupStep.DeckSetup]);
                }
                else if (step == RunSetupStep.EnterRunInfo)
                {
                    UpdateImageStep((UILayer)colControls["EnterRunInfoStep"],
                        (UILayer)colControls["EnterRunInfoTitle"],
                        m_stepsInfo[step],
                        RunSetupStep.EnterRunInfo.ToString());

                    UpdateLineColor((UILayer)colControls["EnterRunInfoLine"],
                        m_stepsInfo[RunSetupStep.DeckSetup]);
                }
            }
        }

        /// <summary>
        /// Merges four internal steps into one state for the shared verify marker. Current wins if
        /// any of the four is current. Otherwise a clickable VerifyLabware makes the marker
        /// clickable, and failing both the step's own state is used. For example, in the DeckSetup
        /// case with enableNextStep true, VerifyLabware is Clickable, so every one of the four keys
        /// yields Clickable.
        /// </summary>
        private RunSetupStepState GetVerifyLabwareState(RunSetupStep step)
        {
            RunSetupStepState currentState = m_stepsInfo[step];

            if (m_stepsInfo[RunSetupStep.VerifyLabware] == RunSetupStepState.CurrentStep ||
                m_stepsInfo[RunSetupStep.VerifyLabware_Running] == RunSetupStepState.CurrentStep ||
                m_stepsInfo[RunSetupStep.EnterBaitInfo] == RunSetupStepState.CurrentStep ||
                m_stepsInfo[RunSetupStep.ViewLabwareErrorList] == RunSetupStepState.CurrentStep)
                return RunSetupStepState.CurrentStep;
            else if (m_stepsInfo[RunSetupStep.VerifyLabware] == RunSetupStepState.ClickableStep)
                return m_stepsInfo[RunSetupStep.VerifyLabware];

            return currentState;
        }

        /// <summary>
        /// Lines use only two colors, so current and completed look the same, and so do clickable
        /// and disabled.
        /// </summary>
        private void UpdateLineColor(UILayer line, RunSetupStepState state)
        {
            if (state == RunSetupStepState.CurrentStep ||
                state == RunSetupStepState.CompletedStep)
                line.BackColor = m_activeColor;
            else
                line.BackColor = m_disabledColor;
        }

        /// <summary>
        /// Keeps only the folder part of the current image path and swaps in a file named after
        /// header and state. For example, "Img/Steps/Old.png" with header "DeckSetup" in
        /// CurrentStep becomes "Img/Steps/DeckSetup_CurrentStep.png". With no slash in the
        /// path, LastIndexOf gives -1, so the whole string is removed and the new name has no
        /// folder.
        /// </summary>
        private void UpdateImageStep(UILayer point, UILayer title, RunSetupStepState state, string header)
        {
            string currentImagePath = point.ImagePath;
            int lastSeparatorCharIndex = currentImagePath.LastIndexOf("/");
            currentImagePath = currentImagePath.Remove(currentImagePath.LastIndexOf("/") + 1,
                                                       currentImagePath.Length - currentImagePath.LastIndexOf("/") - 1);

            // A state outside these four cases leaves the image, tag and title color unchanged.
            switch (state)
            {
                case RunSetupStepState.CurrentStep:
                    {
                        point.ImagePath = string.Format("{0}{1}_{2}", currentImagePath, header, "CurrentStep.png");
                        point.Tag = "CurrentStep";
                        title.MainTextColor = m_activeColor;
                        break;
                    }
                case RunSetupStepState.ClickableStep:
                    {
                        point.ImagePath = string.Format("{0}{1}_{2}", currentImagePath, header, "ClickableStep.png");
                        point.Tag = "ClickableStep";
                        title.MainTextColor = m_disabledColor;
                        break;
                    }
                case RunSetupStepState.DisabledStep:
                    {
                        point.ImagePath = string.Format("{0}{1}_{2}", currentImagePath, header, "DisabledStep.png");
                        point.Tag = "DisabledStep";
                        title.MainTextColor = m_disabledColor;
                        break;
                    }
                // Completed reuses the clickable image and tag, so only the title color tells a
                // completed step apart from a clickable one.
                case RunSetupStepState.CompletedStep:
                    {
                        point.ImagePath = string.Format("{0}{1}_{2}", currentImagePath, header, "ClickableStep.png");
                        point.Tag = "ClickableStep";
                        title.MainTextColor = m_completedColor;
                        break;
                    }
            }
        }

        #endregion

        #region Event Subcriptions

        /// <summary>
        /// The same topic is also subscribed by hand in OnDataFromPreviousForm with the
        /// UserInterface handler, and OnDispose removes that subscription.
        /// </summary>
        [EventSubscription("RunSetupNavigation.CurrentStepChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.Publisher))]
        private void RunSetupNavigation_CurrentStepChanged(object sender, EventArgs e)
        {
            try
            {
                // Arguments of another type make this cast throw; the catch below reports it and
                // leaves the indicator unchanged.
                SetupNavigationCurrentStepChangedEvent setupNavigationEvent = (SetupNavigationCurrentStepChangedEvent)e;

                // Lets a navigation event arriving before OnDataFromPreviousForm still find a
                // filled map.
                if (m_stepsInfo.Count == 0)
                    InitializeRunSetupStep();

                // Publishing is off, so a step set by navigation does not raise
                // ProgressIndicatorCurrentStepChanged back out.
                SetActiveStep(setupNavigationEvent.CurrentActiveStep, setupNavigationEvent.EnableNextStep, false);
            }
            catch (Exception ex)
            {
                // Errors are reported with the method name prefixed rather than rethrown, so the
                // broker's delivery continues.
                HandleException.Process("SetupProgressIndicator.cs - RunSetupNavigation_CurrentStepChanged(): " + ex.ToString());
            }
        }

        #endregion
    }

    /// <summary>
    /// This class contains the arguments sent when the active progress indicator step changes.
    /// </summary>
    public class ProgressIndicatorCurrentStepChangedEventArgs : EventArgs
    {
        #region Members

        /// <summary>
        /// The constructor always overwrites this initial value.
        /// </summary>
        private RunSetupStep m_currentStep = RunSetupStep.EnterRunInfo;

        #endregion

        #region Constructor

        /// <summary>
        /// Carries the step passed to SetActiveStep. After a VerifyLabware click that step is
        /// VerifyLabware_Running, not VerifyLabware.
        /// </summary>
        public ProgressIndicatorCurrentStepChangedEventArgs(RunSetupStep currentStep)
        {
            m_currentStep = currentStep;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only, so subscribers cannot change the reported step.
        /// </summary>
        public RunSetupStep CurrentStep
        {
            get { return m_currentStep; }
        }

        #endregion
    }
}
