/*
 * Event arguments for a change of the current run setup step. They carry the step that became
 * active and whether the next step may be enabled, both fixed when the object is created.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// This class is used to generate arguments for current step changed event.
    /// </summary>
    public class SetupNavigationCurrentStepChangedEvent : EventArgs
    {
        RunSetupStep m_crrentActiveStep;

        public RunSetupStep CurrentActiveStep
        {
            get
            {
                return m_crrentActiveStep;
            }
        }

        bool m_enableNextStep;

        public bool EnableNextStep
        {
            get
            {
                return m_enableNextStep;
            }
        }

        /// <summary>
        /// Both values are set only here, and the getters return them unchanged.
        /// </summary>
        public SetupNavigationCurrentStepChangedEvent(RunSetupStep currentStep, bool enableNextStep)
        {
            m_crrentActiveStep = currentStep;
            m_enableNextStep = enableNextStep;
        }
    }
}
