/*
 * Shows a run's summary on a screen: start time, elapsed time, status, user, instrument name,
 * serial number and firmware version. OnLoad looks up seven text layers by name in the inherited
 * control collection and keeps them in fields. Later, OnDataFromPreviousForm receives a
 * RunDataModel, copies its strings into those layers through PerformDataPresentation, then drops
 * its reference to the model. OnLoad must run before data arrives, because presentation writes to
 * the fields that OnLoad fills. Each method catches its own exceptions and passes the message to
 * HandleException.Process instead of rethrowing.
 */
using System;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.ViewPostRunData
{
    /// <summary>
	/// Class Name:   RunDataRunInfo
	/// Date:          09 Feb 2011
	/// Description:  Run Info UI for View Post Run Data.
	/// Functions:    OnLoad()
	///               OnDataFromPreviousForm()
	///               PerformDataPresentation()
	/// History:      09 Feb 2011 - Initial release
	/// </summary>	
    internal class RunDataRunInfo : AppBase
    {
        #region Fields
        // Controls
        private UILayer m_startRunDateTimeInfo = null;
        /// <summary>
        /// Each layer field stays null until OnLoad finds a matching control; the as cast also
        /// yields null when the found control is not a UILayer.
        /// </summary>
        private UILayer m_elapsedTimeInfo = null;
        private UILayer m_runStatusInfo = null;
        private UILayer m_userInfo = null;
        private UILayer m_instrumentNameInfo = null;
        private UILayer m_instrumentSerialNumberInfo = null;
        private UILayer m_firmwareVersionInfo = null;

        // Controls by name                
        private const string START_RUN_DATE_TIME_INFO = "StartRunDateTimeInfo";
        /// <summary>
        /// Each key must equal a control name in colControls exactly, or the matching field ends up
        /// unusable.
        /// </summary>
        private const string ELAPSED_TIME_INFO = "ElapsedTimeInfo";
        private const string RUN_STATUS_INFO = "RunStatusInfo";
        private const string USER_INFO = "UserInfo";
        private const string INSTRUMENT_NAME_INFO = "InstrumentNameInfo";
        private const string INSTRUMENT_SERIAL_NUMBER_INFO = "InstrumentSerialNumberInfo";
        private const string FIRMWARE_VERSION_INFO = "FirmwareVersionInfo";

        //data model
        private RunDataModel m_runDataModel = null;
        #endregion
        #region Methods

        /// <summary>
        /// Function Name: OnLoad()
        /// Date: 09 Feb 2011
        /// Parameters: -
        /// Return:       void
        /// Description:  Instantiates all UI control.
        /// History: 09 Feb 2011 - Initial release
        /// </summary>	
        public override void OnLoad()
        {
            try
            {
                // A wrong-typed entry becomes null here and fails only later, when
                // PerformDataPresentation writes MainText to it.
                m_startRunDateTimeInfo = colControls[START_RUN_DATE_TIME_INFO] as UILayer;
                m_elapsedTimeInfo = colControls[ELAPSED_TIME_INFO] as UILayer;
                m_runStatusInfo = colControls[RUN_STATUS_INFO] as UILayer;
                m_userInfo = colControls[USER_INFO] as UILayer;
                m_instrumentNameInfo = colControls[INSTRUMENT_NAME_INFO] as UILayer;
                m_instrumentSerialNumberInfo = colControls[INSTRUMENT_SERIAL_NUMBER_INFO] as UILayer;
                m_firmwareVersionInfo = colControls[FIRMWARE_VERSION_INFO] as UILayer;


                // Reached only when every lookup above completed; a throwing lookup jumps to the
                // catch and base.OnLoad is skipped.
                base.OnLoad();
            }
            catch (Exception ex)
            {
                // The message is prefixed with file and method name and not rethrown, so the
                // caller carries on.
                HandleException.Process(string.Format("RunDataRunInfo.cs: OnLoad(): {0}", ex.Message));
            }
        }


        /// <summary>
        /// Function Name: OnDataFromPreviousForm()
        /// Date: 09 Feb 2011
        /// Parameters: -
        /// Return:       void
        /// Description:   Load all Data to Model Class
        /// History: 09 Feb 2011 - Initial release
        /// </summary>	
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                // Only the first parameter is read. An empty array or a non-RunDataModel value
                // throws, and the catch then skips closing the progress dialog.
                if (objParams != null)
                {
                    m_runDataModel = (RunDataModel)objParams[0];

                    if (m_runDataModel != null)
                    {
                        PerformDataPresentation();
                        // Cleared right after presentation, so the model is held only for this one
                        // call.
                        m_runDataModel = null;
                    }
                }

                // Closes the progress dialog even when no model arrived, as long as nothing above
                // threw.
                StaticControl.Instance.CloseProgressDialog();
                base.OnDataFromPreviousForm(objParams);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataRunInfo.cs: OnDataFromPreviousForm(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Function Name: PerformDataPresentation()
        /// Date: 09 Feb 2011
        /// Parameters: -
        /// Return:       void
        /// Description:  Prepare and Present all required Data to Control.
        /// History: 09 Feb 2011 - Initial release
        /// </summary>	
        private void PerformDataPresentation()
        {
            try
            {
                // A null layer throws at its assignment; the catch then stops presentation there,
                // so the layers after it keep their earlier text.
                m_startRunDateTimeInfo.MainText = m_runDataModel.StartRunTime;
                m_elapsedTimeInfo.MainText = m_runDataModel.ElapsedTime;
                m_runStatusInfo.MainText = m_runDataModel.RunStatus;
                m_userInfo.MainText = m_runDataModel.User;
                m_instrumentNameInfo.MainText = m_runDataModel.InstrumentName;
                m_instrumentSerialNumberInfo.MainText = m_runDataModel.InstrumentSerialNumber;
                m_firmwareVersionInfo.MainText = m_runDataModel.FirmwareVersion;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataRunInfo.cs: PerformDataPresentation(): {0}", ex.Message));
            }
        }
        #endregion

    }
}
