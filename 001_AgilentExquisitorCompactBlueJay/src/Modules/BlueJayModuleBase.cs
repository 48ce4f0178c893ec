/*
 * Gives subclasses typed commands for firmware devices on a CAN link, such as versions, EEPROM,
 * datalog, tuning, serial number and door or teaching modes, and routes nearly all of them through
 * CommandHandshake. A command is framed and written by PerformCANCommand, and the caller then
 * blocks on a per-device event. Communication_CANResponseReceived sets that event after putting
 * the reply into a per-device queue held by m_handshakeUtility. A set-variable reply whose first
 * data byte is non-zero makes the handshake also wait for a completion notification, for the time
 * the device reports plus five seconds. Error and warning frames are stored or queued by the same
 * receive handler and turned into exceptions or the ExceptionRaised event, and failing devices
 * collect in m_errorModules for FirmwareErrorHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;

using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Exquisitor.Compact.Infrastructure.Modules;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;


namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// Subclasses must supply GetDimensionResolution and may override the Calibration property, the
    /// two validation hooks and the receive handler. Execute throws for any operation here, so
    /// running an operation depends on a subclass overriding it.
    /// </summary>
    public abstract class BlueJayModuleBase : ModuleBase
    {
        protected int m_CANTransmissionDelay = 100; // in miliseconds
		/// <summary>
		/// Milliseconds that SendHandshake, SetErrorCodeReport and the debug-log calls wait for a
		/// device's first reply; ResetErrorCode uses its own fixed 1000 ms instead, and the
		/// completion wait uses a time taken from the reply.
		/// </summary>
		protected int m_responseTimeout = 5000; // in miliseconds

        /// <summary>
        /// The link every frame is written to and read from. While it is null, PerformCANCommand
        /// throws; change it only through the CANCommunication setter so the receive handler is
        /// unsubscribed from the old link and subscribed to the new one.
        /// </summary>
        protected ICANCommunication m_communication;
        /// <summary>
        /// Selects which command byte pair PerformCANCommand uses. When false, the receive handler
        /// drops every frame and CommandHandshakeRetryable returns null straight after validation.
        /// The constructor sets it to true.
        /// </summary>
        protected bool m_isCAN2;
        protected bool m_isUpdateCalibrationFromEepromSuccess = false;
        protected bool m_isWriteCalibrationToEepromSuccess = false;
        /// <summary>
        /// Held by the send-and-first-reply part of each handshake, by ResetErrorCode's exchange
        /// and by ResetCommunication, so queues are not cleared while a device's reply is being
        /// waited for and two locked exchanges never interleave. The completion wait in
        /// CommandHandshakeRetryable runs outside this lock, so other commands can be sent while a
        /// device is still busy.
        /// </summary>
        private Object m_syncObject = new Object();

        /// <summary>
        /// Source addresses this module owns. The receive handler drops frames from any other
        /// source, and the broadcast methods (door and teaching modes, stop, communication reset)
        /// walk it in array order.
        /// </summary>
        protected byte[] m_moduleDevices;

        /// <summary>
        /// Used only when MaxRetry is above 1; it calls back into CommandHandshakeRetryable,
        /// RequestRetry, ResetError and OverRetryLimit.
        /// </summary>
        private RetryManager<HandShakeParameters, CANData> m_retryManager = new RetryManager<HandShakeParameters, CANData>();
        /// <summary>
        /// Per-device events, reply and notification queues, stored error frames and wait flags,
        /// shared between calling threads and the receive handler; it is built over the same device
        /// list as m_moduleDevices.
        /// </summary>
        protected HandshakeUtility m_handshakeUtility;

        /// <summary>
        /// Devices that failed a write, timed out, failed validation or reported an error. Each Add
        /// is preceded by a Contains check, so an address appears at most once; Reboot and a
        /// successful ResetErrorCode remove one entry, and FirmwareErrorHandler clears the list
        /// after its reboot step.
        /// </summary>
        protected List<byte> m_errorModules = new List<byte>();

        /// <summary>
        /// When true, FirmwareErrorHandler skips its reboot step; nothing here sets it, so it stays
        /// false unless a subclass assigns it.
        /// </summary>
        protected bool m_isCoreModule;


        /// <summary>
        /// The link is assigned through the property so the receive handler is subscribed at
        /// construction, and the handshake utility is built for the same device addresses the
        /// broadcast methods loop over.
        /// </summary>
        public BlueJayModuleBase(ICANCommunication communication, byte[] moduleDevices)
        {
            this.IsCAN2 = true;
            this.CANCommunication = communication;
            this.m_moduleDevices = moduleDevices;
            this.m_modulesControllerType = typeof(BlueJayModulesController);
            this.m_handshakeUtility = new HandshakeUtility(moduleDevices);
            // With three attempts the handshake goes through the retry manager; setting MaxRetry
            // to 1 or 0 makes each CommandHandshake a single direct attempt.
            this.MaxRetry = 3;
        }

        /// <summary>
        /// Steps per millimetre for a dimension, since ConvertMMToStep multiplies by it and
        /// ConvertStepToMM divides by it; a result of zero makes ConvertStepToMM return infinity or
        /// NaN rather than throw.
        /// </summary>
        public abstract double GetDimensionResolution(ModuleDimension dimension);

        #region Properties

        public virtual Calibration Calibration { get; set; }

        /// <summary>
        /// Assigning the same instance again returns early, so the handler is never subscribed
        /// twice; assigning null detaches the old link and leaves the module without one.
        /// </summary>
        public ICANCommunication CANCommunication
        {
            get
            {
                return m_communication;
            }

            set
            {
                if (m_communication == value)
                {
                    return;
                }

                if (m_communication != null)
                {
                    // CleanUp reads m_communication, so it has to run before the field is
                    // overwritten or it would unsubscribe from the new link and leave the old one
                    // still calling this module.
                    this.CleanUp();
                }

                m_communication = value;

                if (m_communication != null)
                {
                    // From here on every frame the link raises passes through
                    // Communication_CANResponseReceived, which feeds the queues and events that
                    // all handshakes wait on.
                    m_communication.CANResponseReceived += new EventHandler<CANDataReceivedEventArgs>(Communication_CANResponseReceived);
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Removing a freshly built delegate works because C# delegate removal matches by target
        /// and method, not by instance. ResetCommunication then empties all queues and events so
        /// nothing from the old link is seen by later handshakes.
        /// </summary>
        public override void CleanUp()
        {
            if (m_communication != null)
            {
                m_communication.CANResponseReceived -= new EventHandler<CANDataReceivedEventArgs>(Communication_CANResponseReceived);
                ResetCommunication();
            }
        }

        /// <summary>
        /// Same as CleanUp, kept under a second capitalisation so both names can be called.
        /// </summary>
        public void Cleanup()
        {
            this.CleanUp();
        }

        #region Public Properties

        public int TransmissionDelay
        {
            get
            {
                return m_CANTransmissionDelay;
            }
            set
            {
                m_CANTransmissionDelay = value;
            }
        }

        public int ResponseTimeout
        {
            get
            {
                return m_responseTimeout;
            }
            set
            {
                m_responseTimeout = value;
            }
        }

        public bool IsCAN2
        {
            get
            {
                return m_isCAN2;
            }
            set
            {
                m_isCAN2 = value;
            }
        }

        /// <summary>
        /// Raised by the receive handler when a system-condition frame arrives, and cleared when a
        /// handshake hands that warning on or by ResetCommunication. It is one flag for all
        /// devices, while the warning itself sits in the sending device's notification queue.
        /// </summary>
        public bool IsSystemWarning
        {
            get;
            protected set;
        }

        /// <summary>
        /// True while an error frame is stored for the device. The receive handler and
        /// OnExceptionRaised store it; ClearSystemError, called once the error has been turned into
        /// an exception or event, or after a successful ResetErrorCode, removes it.
        /// </summary>
        public bool IsModuleError(byte id)
        {
            CANData data = m_handshakeUtility.GetSystemError(id);
            return data != null;
        }

        public override bool IsUpdateCalibrationFromEepromSuccess
        {
            get
            {
                return m_isUpdateCalibrationFromEepromSuccess;
            }
        }

        public override bool IsWriteCalibrationToEepromSuccess
        {
            get
            {
                return m_isWriteCalibrationToEepromSuccess;
            }
        }

        /// <summary>
        /// Returns the stored error frame for the device, or null when none is stored, without
        /// clearing it.
        /// </summary>
        public CANData SystemErrorBytes(byte id)
        {
            return m_handshakeUtility.GetSystemError(id);
        }

        /// <summary>
        /// Above 1, CommandHandshake routes through the retry manager with this many attempts; at 1
        /// or 0 it makes a single direct attempt. The constructor sets 3.
        /// </summary>
        public uint MaxRetry
        {
            get;
            set;
        }

        #endregion Public Properties

        #region Events

        /// <summary>
        /// Handlers run on whichever thread raises them: CommandResponsed on the caller's handshake
        /// thread, ProgressNotification on the receive path, ExceptionRaised on a thread-pool
        /// thread, and NotificationReceived on either the receive path or, from ValidateResponse,
        /// the caller's thread.
        /// </summary>
        public event EventHandler<CANDataReceivedEventArgs> DatalogResponsed;
        public event EventHandler<CANDataReceivedEventArgs> CommandResponsed;
        public event EventHandler<CANDataReceivedEventArgs> NotificationReceived;
        public event EventHandler<CANDataReceivedEventArgs> ExceptionRaised;
        public event EventHandler<CANDataReceivedEventArgs> ProgressNotification;
        #endregion Events

        #region Public Commands

        /// <summary>
        /// The handshake has already reversed the first DataSize bytes once; reversing them again
        /// here puts them back in the order the frame carried them. A 4-byte reply 01 02 00 07
        /// gives "1.2.0000.0007", a 6-byte reply uses two bytes each for release and build, and any
        /// other size gives an empty string while the raw bytes are still returned.
        /// </summary>
        public byte[] GetFirmwareVersion(byte deviceID, out string version)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.GET_MODULE_FW_VERSION, Command.GETVAR);
            Array.Reverse(response.DataBytes, 0, response.DataSize);

            if (response.DataSize == 4)
            {
                version = string.Format("{0}.{1}.{2}.{3}",
                    response.DataBytes[0].ToString("D"),
                    response.DataBytes[1].ToString("D"),
                    response.DataBytes[2].ToString("D4"),
                    response.DataBytes[3].ToString("D4"));
            }
            else if (response.DataSize == 6)
            {
                //fw version 5 and above is using 2 bytes each for Releease and build number
                version = String.Format("{0}.{1}.{2}.{3}",
                  response.DataBytes[0].ToString("D"),
                  response.DataBytes[1].ToString("D"),
                  CANUtility.MakeDword(response.DataBytes[2], response.DataBytes[3]).ToString("D4"), //release number
                  CANUtility.MakeDword(response.DataBytes[4], response.DataBytes[5]).ToString("D4")); //build number
            }
            else
            {
                version = String.Empty;
            }
            return response.DataBytes;
        }
 
        /// <summary>
        /// Same request and the same second reversal as the overload above, returning the bytes
        /// without formatting them.
        /// </summary>
        public byte[] GetFirmwareVersion(byte deviceID)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.GET_MODULE_FW_VERSION, Command.GETVAR);
            Array.Reverse(response.DataBytes, 0, response.DataSize);
            return response.DataBytes;
        }

        public byte[] GetHardwareVersion(byte deviceID)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.GET_MODULE_PCB_VERSION, Command.GETVAR);
            return response.DataBytes;
        }

        public byte[] GetHardwareType(byte deviceID)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.GET_MODULE_PCB_TYPE, Command.GETVAR);
            return response.DataBytes;
        }

        /// <summary>
        /// Both values are sent most significant byte first. On a little-endian host BitConverter
        /// yields the low byte first and the reversal flips that, so page 0x0102 with 3 pages sends
        /// 01 02 00 03.
        /// </summary>
        public void Eeprom_PageReset(byte deviceID, ushort pageAddress, ushort totalPages)
        {
            byte[] parameters = new byte[4];
            byte[] pageAddrBytes = BitConverter.GetBytes(pageAddress);
            Array.Reverse(pageAddrBytes);
            pageAddrBytes.CopyTo(parameters, 0);

            byte[] totalPagesBytes = BitConverter.GetBytes(totalPages);
            Array.Reverse(totalPagesBytes);
            totalPagesBytes.CopyTo(parameters, 2);

            CommandHandshake(deviceID, parameters, (byte)ModuleCommand.EEPROM_PAGE_RESET, Command.SETVAR);
        }

        public byte[] Eeprom_RevisionFw(byte deviceID)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.EEPROM_REV_FW, Command.GETVAR);
            return response.DataBytes;
        }

        public void Eeprom_PowerReset(byte deviceID)
        {
            CommandHandshake(deviceID, null, (byte)ModuleCommand.EEPROM_POWER_RESET, Command.SETVAR);
        }

        public byte[] Eeprom_Validate(byte deviceID)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.EEPROM_VALIDATE, Command.GETVAR);
            return response.DataBytes;
        }

        /// <summary>
        /// Reads the first two reply bytes, in the order the handshake left them, in host byte
        /// order.
        /// </summary>
        public short GetProjectName(byte deviceID)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.GET_MODULE_PROJECT_NAME, Command.GETVAR);
            return BitConverter.ToInt16(response.DataBytes, 0);
        }

        public void Datalog_Reset(byte deviceID)
        {
            CommandHandshake(deviceID, null, (byte)ModuleCommand.DATALOG_RESET, Command.SETVAR);
        }

        /// <summary>
        /// The interval goes out as four bytes, most significant first on a little-endian host, so
        /// 1000 sends 00 00 03 E8.
        /// </summary>
        public void Datalog_SetInterval(byte deviceID, int interval)
        {
            byte[] intervalArry = BitConverter.GetBytes(interval);
            Array.Reverse(intervalArry);
            CommandHandshake(deviceID, intervalArry, (byte)ModuleCommand.DATALOG_SET_INTERVAL, Command.SETVAR);
        }

        public void Datalog_GetInterval(byte deviceID)
        {
            CommandHandshake(deviceID, null, (byte)ModuleCommand.DATALOG_SET_INTERVAL, Command.GETVAR);
        }

        /// <summary>
        /// The flags go out as four bytes, most significant first, in the same way as the interval.
        /// </summary>
        public void Datalog_SetupParameterList(byte deviceID, int tuningFlags)
        {
            byte[] tuning = BitConverter.GetBytes(tuningFlags);
            Array.Reverse(tuning);
            CommandHandshake(deviceID, tuning, (byte)ModuleCommand.DATALOG_PARAMS, Command.SETVAR);
        }

        /// <summary>
        /// Only the first byte from BitConverter is sent, which is the low byte on a little-endian
        /// host, so indices above 255 wrap: 258 sends 0x02.
        /// </summary>
        public byte[] Datalog_GetParameterValue(byte deviceID, int paramIndex)
        {
            byte[] paramIds = BitConverter.GetBytes(paramIndex);
            byte[] paramId = new byte[] { paramIds.First() };
            var response = CommandHandshake(deviceID, paramId, (byte)ModuleCommand.DATALOG_COLLECTED_PARAMS, Command.GETVAR);
            return response.DataBytes;
        }

        /// <summary>
        /// Interprets the first four reply bytes, as left by the handshake's reversal, in host byte
        /// order.
        /// </summary>
        public int Datalog_GetSampleCount(byte deviceID)
        {
            var response = CommandHandshake(deviceID, null, (byte)ModuleCommand.DATALOG_SAMPLES, Command.GETVAR);
            return BitConverter.ToInt32(response.DataBytes, 0);
        }

        /// <summary>
        /// As with the parameter index, only the low byte of startstop is sent; Datalog_ThreadStart
        /// passes 1.
        /// </summary>
        public void Datalog_SetTrigger(byte deviceID, int startstop)
        {
            byte[] startstops = BitConverter.GetBytes(startstop);
            byte[] startstop2 = new byte[] { startstops.First() };
            CommandHandshake(deviceID, startstop2, (byte)ModuleCommand.DATALOG_TRIGGER_START_STOP, Command.SETVAR);
        }

        /// <summary>
        /// Four bytes, most significant first on a little-endian host: 5 sends 00 00 00 05 and -1
        /// sends FF FF FF FF.
        /// </summary>
        public void SetTuning(byte deviceID, byte tuningCode, int value)
        {
            byte[] buff = BitConverter.GetBytes(value);
            Array.Reverse(buff);

            CommandHandshake(deviceID, buff, tuningCode, Command.SETVAR);
        }

        /// <summary>
        /// The bytes go out exactly as given, so the caller decides their order and length.
        /// </summary>
        public void SetTuning(byte deviceID, byte tuningCode, byte[] value)
        {
            CommandHandshake(deviceID, value, tuningCode, Command.SETVAR);
        }

        public void SetTuning(byte deviceID, byte tuningCode, uint value)
        {
            byte[] buff = BitConverter.GetBytes(value);
            Array.Reverse(buff);

            CommandHandshake(deviceID, buff, tuningCode, Command.SETVAR);
        }

        /// <summary>
        /// The IEEE 754 single-precision bytes are sent most significant first, so 1.0f sends 3F 80
        /// 00 00 on a little-endian host.
        /// </summary>
        public void SetTuning(byte deviceID, byte tuningCode, float value)
        {
            byte[] buff = BitConverter.GetBytes(value);
            Array.Reverse(buff);

            CommandHandshake(deviceID, buff, tuningCode, Command.SETVAR);
        }

        /// <summary>
        /// Copies exactly DataSize bytes, so the caller gets no bytes beyond the reply's length, in
        /// the order the handshake's reversal left them.
        /// </summary>
        public byte[] ReadTuning(byte deviceID, byte tuningCode)
        {
            CANData response = CommandHandshake(deviceID, null, tuningCode, Command.GETVAR);
            byte[] retval = new byte[response.DataSize];
            Array.Copy(response.DataBytes, retval, response.DataSize);
            return retval;
        }

        /// <summary>
        /// Four separate blocking handshakes in a fixed order: reset, interval, parameter list,
        /// then trigger 1. An exception from any step stops the sequence and leaves the earlier
        /// steps applied.
        /// </summary>
        public void Datalog_ThreadStart(byte deviceID, int interval, int tuningParam)
        {
            this.Datalog_Reset(deviceID);
            this.Datalog_SetInterval(deviceID, interval);
            this.Datalog_SetupParameterList(deviceID, tuningParam);
            this.Datalog_SetTrigger(deviceID, 1);
        }

        /// <summary>
        /// Used for setting error reporting option to firmware,see Firmware document.
        /// </summary>
        public void SetErrorCodeReport(byte deviceID, byte[] errorCodeArray, ErrorCodeMask maskAction, ErrorCodeAction errorAction, UInt16 delay)
        {
            // Sends four error-code bytes, the mask action, the error action and the delay most
            // significant byte first, eight bytes in all, so a delay of 500 ends in 01 F4. It goes
            // straight through PerformCANCommand, with no lock, retry or validation.
            const int BLUEJAY_ERROR_AND_WARNING_CODES = 21;
            byte canResponse;

            byte[] actionDelay = BitConverter.GetBytes(delay);
            Array.Reverse(actionDelay, 0, actionDelay.Length);

            // The length is checked before anything is written, so a wrong-sized code array throws
            // without touching the bus.
            if (errorCodeArray.Length != 4)
            {
                throw ErrorResources.GetSystemException(@"Invalid length of error code expected 4bytes");
            }

            List<byte> parameters = new List<byte>();
            parameters.AddRange(errorCodeArray);
            parameters.Add((byte)maskAction);
            parameters.Add((byte)errorAction);
            parameters.AddRange(actionDelay);

            // A write result other than 1 is treated as a failed write everywhere in this class.
            int result = this.PerformCANCommand(deviceID, parameters.ToArray(), BLUEJAY_ERROR_AND_WARNING_CODES, Command.SETVAR, out canResponse);
            if (result != 1)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Unable write into CAN bus. Error code:{0} Module :{1}", result, ModuleName.ModuleDictionary[deviceID]);
                exception.ModuleName = ModuleName.ModuleDictionary[deviceID];
                throw exception;
            }

            // Waits on the same set-variable event a normal handshake uses; when nothing arrives
            // within m_responseTimeout the method returns without raising an error, and only a
            // received reply is dequeued and logged.
            var status = this.m_handshakeUtility.SetVarAutoResetEvent(deviceID).WaitOne(this.m_responseTimeout, false);

            if (status == true)
            {
                var response = m_handshakeUtility.ResponseQueue(deviceID).Dequeue();

                this.ShowDebugMessage(
                    string.Format(@"<<{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, RespByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                        SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                        response.SourceAddress.ToString(@"X2"),
                        response.DestinationAddress.ToString(@"X2"),
                        response.Priority.ToString(@"X2"),
                        response.DataID.ToString(@"X2"),
                        response.Command.ToString(@"X2"),
                        response.DataSize.ToString(@"X2"),
                        BitConverter.ToString(response.DataBytes, 0, response.DataSize),
                        this.m_isCAN2,
                        ModuleName.ModuleDictionary[response.SourceAddress]));
            }
        }

        /// <summary>
        /// Selector 0x00 in the request asks the device for its error codes. When
        /// ErrorLibrary.Instance exists, the reply bytes become a BitArray (bit 0 of byte 0 first)
        /// and are mapped to handling data; otherwise only the raw CANData is filled in.
        /// </summary>
        public ErrorCodeReportData GetErrorCodeReportCode(byte deviceID)
        {
            const int BLUEJAY_ERROR_AND_WARNING_CODES = 21;
            const byte REPORT_ERROR_CODES = 0x00;

            byte[] parameters = new byte[1] { REPORT_ERROR_CODES };
            CANData response = CommandHandshake(deviceID, parameters, BLUEJAY_ERROR_AND_WARNING_CODES, Command.GETVAR);
            var data = new ErrorCodeReportData();
            data.CANData = response;

            if (ErrorLibrary.Instance != null && response != null)
            {
                data.ErrorHandlingData = ErrorLibrary.Instance.GetErrorHandling(ModuleName.ModuleDictionary[deviceID], new BitArray(response.DataBytes));
            }

            return data;
        }

        /// <summary>
        /// Selector 0x01 requests the mask instead. The bits are built with
        /// CANUtility.ConvertToBitArray, and null comes back when there is no ErrorLibrary instance
        /// or no reply.
        /// </summary>
        public List<ErrorHandlingData> GetErrorCodeReportMask(byte deviceID)
        {
            const int BLUEJAY_ERROR_AND_WARNING_CODES = 21;
            const byte REPORT_MASK = 0x01;

            byte[] parameters = new byte[1] { REPORT_MASK };
            CANData response = CommandHandshake(deviceID, parameters, BLUEJAY_ERROR_AND_WARNING_CODES, Command.GETVAR);

            if (ErrorLibrary.Instance != null && response != null)
            {
                return ErrorLibrary.Instance.GetErrorHandling(ModuleName.ModuleDictionary[deviceID], CANUtility.ConvertToBitArray(response.DataBytes));
            }

            return null;
        }

        /// <summary>
        /// Shorthand for SetErrorCodeReport with the NoAction mask and the SetID action.
        /// </summary>
        public void ErrorCodeReport(byte deviceID, byte[] errorCode, UInt16 delay)
        {
            this.SetErrorCodeReport(deviceID, errorCode, ErrorCodeMask.NoAction, ErrorCodeAction.SetID, delay);
        }

        /// <summary>
        /// The attempt is logged as a problem before the frame is sent, so the log shows it even
        /// when the write fails.
        /// </summary>
        public void ResetErrorCode(byte deviceID)
        {
            Logger.Instance.LogData(new LogData()
            {
                Area = LogArea.System,
                Class = LogDataType.Problem,
                Description = String.Format("Reseting device {0}", ModuleName.ModuleDictionary[deviceID]),
                Operation = this.CurrentOperationID,
                Process = this.CurrentProcessName
            });

            // Holding m_syncObject keeps this exchange from interleaving with a handshake or a
            // communication reset on another thread.
            lock (m_syncObject)
            {
				const int BLUEJAY_ERROR_AND_WARNING_CODES = 21;
				byte canResponse;

                byte[] parameters = new byte[8];
                parameters[0] = 0xFF;
                parameters[1] = 0xFF;
                parameters[2] = 0xFF;
                parameters[3] = 0xFF;
                parameters[4] = 0xFF;
                parameters[5] = 0x00;
                parameters[6] = 0xFF;
                parameters[7] = 0xFF;

                int result = this.PerformCANCommand(deviceID, parameters, BLUEJAY_ERROR_AND_WARNING_CODES, Command.SETVAR, out canResponse);
                if (result != 1)
                {
                    SystemErrorException exception = ErrorResources.GetSystemException(@"Unable write into CAN bus. Error code:{0} Module :{1}", result, ModuleName.ModuleDictionary[deviceID]);
                    exception.ModuleName = ModuleName.ModuleDictionary[deviceID];
                    throw exception;
                }

                // A fixed 1000 ms wait. Only when a reply arrives are the stored error and the
                // m_errorModules entry cleared; on a timeout both stay, so the next handshake for
                // the device still sees IsModuleError.
                var status = m_handshakeUtility.SetVarAutoResetEvent(deviceID).WaitOne(1000, false);

                if (status == true)
                {
                    this.m_handshakeUtility.ClearSystemError(deviceID);
                    if (this.m_errorModules.Contains(deviceID))
                    {
                        this.m_errorModules.Remove(deviceID);
                    }

                    var response = m_handshakeUtility.ResponseQueue(deviceID).Dequeue();
                    this.ShowDebugMessage(
                        string.Format(@"<<{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, RespByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                            SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                            response.SourceAddress.ToString(@"X2"),
                            response.DestinationAddress.ToString(@"X2"),
                            response.Priority.ToString(@"X2"),
                            response.DataID.ToString(@"X2"),
                            response.Command.ToString(@"X2"),
                            response.DataSize.ToString(@"X2"),
                            BitConverter.ToString(response.DataBytes, 0, response.DataSize),
                            this.m_isCAN2,
                            ModuleName.ModuleDictionary[response.SourceAddress]));
                }
            }
        }

        /// <summary>
        /// The device leaves m_errorModules before the reboot command is sent, so it stays removed
        /// even if the handshake throws. An empty payload is sent.
        /// </summary>
        public void Reboot(byte deviceID)
        {
            if (this.m_errorModules.Contains(deviceID))
            {
                this.m_errorModules.Remove(deviceID);
            }

            this.CommandHandshake(deviceID, new byte[0], (byte)ModuleCommand.MOTOR_DOOR_ACTION_FW_REBOOT, Command.SETVAR);
            // Blocks the caller for five seconds after the handshake returns, before anything else
            // is sent to the module.
            Thread.Sleep(5000);
        }

        /// <summary>
        /// Sends the same reboot command as Reboot but neither waits afterwards nor removes the
        /// device from m_errorModules.
        /// </summary>
        public void QuickReboot(byte deviceID)
        {
            this.CommandHandshake(deviceID, new byte[0], (byte)ModuleCommand.MOTOR_DOOR_ACTION_FW_REBOOT, Command.SETVAR);
        }

        /// <summary>
        /// Sets the stop flag, then signals all four per-device events so any blocked wait returns
        /// at once and its handshake finds the flag and throws UserAbortedException.
        /// </summary>
        public void UserStopDiagnosticOperation()
        {
            IsUserStopDiagnosticOperation = true;

            foreach (var device in this.m_moduleDevices)
            {
                this.m_handshakeUtility.WaitCompleteAutoResetEvent(device).Set();
                this.m_handshakeUtility.WaitErrorHandledAutoResetEvent(device).Set();
                this.m_handshakeUtility.GetVarAutoResetEvent(device).Set();
                this.m_handshakeUtility.SetVarAutoResetEvent(device).Set();
            }

            // A handshake waiting for its first reply holds m_syncObject, so this reset blocks
            // until that handshake has seen the stop flag and left its locked section. The reset
            // then clears the flag and all queues.
            this.ResetCommunication();
        }

        /// <summary>
        /// Convert.ToInt32 rounds halves to even: with a resolution of 100, 0.125 mm gives 12.5 and
        /// becomes 12 steps, while 0.375 mm gives 37.5 and becomes 38.
        /// </summary>
        public int ConvertMMToStep(ModuleDimension dimension, double millimeter)
        {
            return Convert.ToInt32(millimeter * this.GetDimensionResolution(dimension));
        }

        /// <summary>
        /// With a resolution of 100, 12 steps give 0.12 mm; no rounding is applied on this
        /// direction.
        /// </summary>
        public double ConvertStepToMM(ModuleDimension dimension, int steps)
        {
            return (double)steps / this.GetDimensionResolution(dimension);
        }

        public override bool UpdateCalibrationSettingsFromEeprom()
        {
            return this.UpdateCalibrationSettingsFromEeprom(false);
        }

        /// <summary>
        /// A debug command is framed with code 0x07 in both directions, and the receive handler
        /// puts 0x07 frames into a single DebugQueue shared by all of this module's devices. Any
        /// device's debug frame can therefore satisfy this wait. There is no lock or retry here.
        /// </summary>
        private CANData RetrieveCANLog(byte id)
        {
            const int BLUEJAY_DEBUG = 4;
            byte canResponse;

            // Get LOG data from module
            int result = this.PerformCANCommand(id, null, BLUEJAY_DEBUG, Command.DEBUG, out canResponse);
            if (result != 1)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Unable write into CAN bus. Error code:{0} Module :{1}", result, ModuleName.ModuleDictionary[id]);
                exception.ModuleName = ModuleName.ModuleDictionary[id];
                throw exception;
            }

            // Times out with an exception after m_responseTimeout; on success the head of the
            // shared debug queue is returned.
            var status = m_handshakeUtility.DebugAutoResetEvent.WaitOne(m_responseTimeout, false);
            if (status == false)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Response timeout. Module {0}", ModuleName.ModuleDictionary[id]);
                exception.ModuleName = ModuleName.ModuleDictionary[id];
                throw exception;
            }

            return m_handshakeUtility.DebugQueue.Dequeue();
        }

        /// <summary>
        /// Reads count log entries one frame at a time. An exception stops the loop, is written to
        /// the debug output with how far it got, and the entries read so far are still returned.
        /// </summary>
        public List<CANData> RetrieveCANLog(byte deviceID, int count)
        {
            // Destination filtering on the link is turned off for the duration and turned back on
            // in the finally block, whether the loop finishes or fails.
            this.m_communication.IsFilteringDestinationAddress = false;
            List<CANData> list = new List<CANData>();
            int i = 0;

            try
            {
                for (i = 0; i < count; i++)
                {
                    list.Add(this.RetrieveCANLog(deviceID));
                }
            }
            catch (Exception ex)
            {
                // i is the index of the entry that failed, so "3/10" means entries 0 to 2 were
                // collected.
                this.ShowDebugMessage(string.Format("Caught exception during RetrieveCANLog {0}/{1}", i, count));
                this.ShowDebugMessage(ex.ToString());
            }
            finally
            {
                this.m_communication.IsFilteringDestinationAddress = true;
            }

            return list;
        }

        public void ResetCANLog(byte id)
        {
            const int BLUEJAY_RESET_DEBUG = 6;
            byte canResponse;

            // Reset LOG data at module
            int result = this.PerformCANCommand(id, null, BLUEJAY_RESET_DEBUG, Command.DEBUG, out canResponse);
            if (result != 1)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Unable write into CAN bus. Error code:{0} Module :{1}", result, ModuleName.ModuleDictionary[id]);
                exception.ModuleName = ModuleName.ModuleDictionary[id];
                throw exception;
            }

            var status = m_handshakeUtility.DebugAutoResetEvent.WaitOne(m_responseTimeout, false);
            if (status == false)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Response timeout. Module {0}", ModuleName.ModuleDictionary[id]);
                exception.ModuleName = ModuleName.ModuleDictionary[id];
                throw exception;
            }

            m_handshakeUtility.DebugQueue.Dequeue();
        }


        /// <summary>
        /// Reads up to 400 entries and stops at the first one whose Command or DataID is zero.
        /// Unlike the counted overload, exceptions reach the caller, although filtering is still
        /// restored.
        /// </summary>
        public List<CANData> RetrieveFullCANLog(byte id)
        {
            this.m_communication.IsFilteringDestinationAddress = false;
            List<CANData> list = new List<CANData>();

            try
            {
                for (int i = 0; i < 400; i++)
                {
                    var data = RetrieveCANLog(id);
                    // A null entry, or one with a zero Command or DataID, ends the log, and the
                    // entries gathered so far are returned.
                    if (data != null && data.Command != 0 && data.DataID != 0)
                    {
                        list.Add(data);
                    }
                    else
                    {
                        // no more CAN log content
                        return list;
                    }
                }
            }
            finally
            {
                this.m_communication.IsFilteringDestinationAddress = true;
            }

            return list;
        }

        /// <summary>
        /// Same exchange as ResetCANLog with a different debug code; the reply is taken off the
        /// shared debug queue and discarded.
        /// </summary>
        public void ResetSystemCANLog(byte id)
        {
            const int BLUEJAY_RESET_SYSTEM_DEBUG = 9;
            byte canResponse;

            // Reset LOG data at module
            int result = this.PerformCANCommand(id, null, BLUEJAY_RESET_SYSTEM_DEBUG, Command.DEBUG, out canResponse);
            if (result != 1)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Unable write into CAN bus. Error code:{0} Module :{1}", result, ModuleName.ModuleDictionary[id]);
                exception.ModuleName = ModuleName.ModuleDictionary[id];
                throw exception;
            }

            var status = m_handshakeUtility.DebugAutoResetEvent.WaitOne(m_responseTimeout, false);
            if (status == false)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Response timeout. Module {0}", ModuleName.ModuleDictionary[id]);
                exception.ModuleName = ModuleName.ModuleDictionary[id];
                throw exception;
            }

            m_handshakeUtility.DebugQueue.Dequeue();
        }

        #endregion Public Commands

        #region Serial Number

        /// <summary>
        /// Writes the serial number as three chunks of up to four characters at indexes 0, 1 and 2,
        /// so at most 12 characters are stored. "ABCDEFGHIJ" goes out as "ABCD", "EFGH" and "IJ".
        /// An empty string writes each chunk with zeros after its index byte.
        /// </summary>
        public void WriteSerialNumber(byte deviceID, string serialNumber)
        {
            int length = 0;
            int index = 0;
            int strPos = 0;
            int maxIteration = 3;
            int strLength = 4;

            if (!String.IsNullOrEmpty(serialNumber))
            {
               length = serialNumber.Length;
            }
            
            while (index < maxIteration)
            {
                // Once the remaining length drops below four, the chunk shrinks to fit: with 10
                // characters the third pass has length 2, so it takes 2.
                if (length > 0 && length < 4)
                {
                    strLength = length;
                }

                if (!String.IsNullOrEmpty(serialNumber))
                {
                    WriteSerialNumberByIndex(deviceID, index, serialNumber.Substring(strPos, strLength));
                }
                else
                {
                    WriteSerialNumberByIndex(deviceID, index, serialNumber);
                }
                strPos = strPos + 4;
                index++;

                if (length > 0)
                {
                    length = length - 4;
                }
            }
        }

        /// <summary>
        /// Concatenates the three chunks and strips NUL characters, so zero padding in a short
        /// chunk disappears: "ABCD", "EFGH" and "IJ" followed by two NULs read back as
        /// "ABCDEFGHIJ".
        /// </summary>
        public string ReadSerialNumber(byte deviceID)
        {
            int index = 0;
            string data = string.Empty;

            while (index < 3)
            {
                data += ReadSerialNumberByIndex(deviceID, index); 
                index++;
            }

            return data.Replace("\0", "");
        }

        /// <summary>
        /// Builds a 5-byte payload: the index byte, then the ASCII bytes in reverse order. "AB" at
        /// index 1 gives 01 42 41 00 00. Values longer than four characters are refused before any
        /// frame is sent.
        /// </summary>
        public void WriteSerialNumberByIndex(byte deviceID, int index, string value)
        {
            if (value != null && value.Length > 4)
            {
                throw ErrorResources.GetSystemException(@"Maximum supported length is {0}", 4);
            }

            Encoding encoding = Encoding.ASCII;

            byte[] indexByte = BitConverter.GetBytes(index);
            Array.Reverse(indexByte);

            // Encoding.ASCII replaces characters outside ASCII with '?', so such characters are
            // stored as 0x3F.
            var encodingValue = encoding.GetBytes(value);

            byte[] payload = new byte[5];

            // After the reversal, element 3 is the index's low byte on a little-endian host, so
            // indexes 0 to 2 are sent as a single byte.
            Array.Copy(indexByte, 3, payload, 0, 1);

            Array.Reverse(encodingValue);
            Array.Copy(encodingValue, 0, payload, 1, encodingValue.Length);

            CommandHandshake(deviceID, payload, (byte)ModuleCommand.SERIAL_NUMBER, Command.SETVAR, false);
        }

        /// <summary>
        /// Sends the one-byte index and decodes DataSize reply bytes as ASCII, in the order the
        /// handshake's reversal left them.
        /// </summary>
        public string ReadSerialNumberByIndex(byte deviceID, int index)
        {
            byte[] indexByte = BitConverter.GetBytes(index);

            Encoding encoding = Encoding.ASCII;
            byte[] payload = new byte[1];

            Array.Reverse(indexByte);

            Array.Copy(indexByte, 3, payload, 0, 1);

            var response = CommandHandshake(deviceID, payload, (byte)ModuleCommand.SERIAL_NUMBER, Command.GETVAR);
     
            return encoding.GetString(response.DataBytes, 0, response.DataSize);
        }

        #endregion Serial Number

        #region Protected Methods

        /// <summary>
        /// Takes m_syncObject, so it waits for any handshake's locked section to finish. The 100 ms
        /// pause also happens inside the lock, so frames that land during it are cleared with the
        /// rest. With an empty device list, only the two flags are reset.
        /// </summary>
        public override void ResetCommunication()
        {
            lock (m_syncObject)
            {
                Thread.Sleep(100);
                foreach (var device in this.m_moduleDevices)
                {
                    this.m_handshakeUtility.WaitCompleteAutoResetEvent(device).Reset();
                    this.m_handshakeUtility.WaitErrorHandledAutoResetEvent(device).Reset();
                    this.m_handshakeUtility.GetVarAutoResetEvent(device).Reset();
                    this.m_handshakeUtility.SetVarAutoResetEvent(device).Reset();
                    // The debug event and debug queue are shared by all devices, so resetting them
                    // on each pass leaves the same end state as doing it once.
                    this.m_handshakeUtility.DebugAutoResetEvent.Reset();
                    this.m_handshakeUtility.ResponseQueue(device).Clear();
                    this.m_handshakeUtility.NotificationQueue(device).Clear();
                    this.m_handshakeUtility.SetWaitComplete(device, false);
                    this.m_handshakeUtility.DebugQueue.Clear();
                }

                this.IsSystemWarning = false;
                this.IsUserStopDiagnosticOperation = false;
            }
        }

        /// <summary>
        /// Passes false for isSkipWaitCompletionNotification, so the call also waits for a
        /// completion notification whenever the device's reply asks for one.
        /// </summary>
        public CANData CommandHandshake(byte deviceID, byte[] payload, byte moduleCommand, Command setget)
        {
            return this.CommandHandshake(deviceID, payload, moduleCommand, setget, false);
        }

        /// <summary>
        /// Marks the device as handshaking for the whole call, including retries. While the mark is
        /// set, the receive handler stores error frames for this handshake instead of raising them
        /// as idle-module events; the finally block removes the mark even when the call throws.
        /// </summary>
        public CANData CommandHandshake(byte deviceID, byte[] payload, byte moduleCommand, Command setget, bool isSkipWaitCompletionNotification)
        {
            m_handshakeUtility.SetIsHandshaking(deviceID, true);
            try
            {
                var handShakeData = new HandShakeParameters(deviceID, payload, moduleCommand, setget, isSkipWaitCompletionNotification, new HandshakeResult());
                string moduleName = string.Empty;
                // TryGetValue leaves moduleName null for an address missing from the dictionary,
                // so the retry manager gets a null name instead of an exception.
                ModuleName.ModuleDictionary.TryGetValue(deviceID, out moduleName);

                // The retry manager gets RequestRetry to decide on another attempt, ResetError
                // (always true) and OverRetryLimit, which throws once the attempts run out.
                if (this.MaxRetry > 1)
                {
                    return this.m_retryManager.PerformAction(this.MaxRetry, moduleName, deviceID, this.CommandHandshakeRetryable, handShakeData, this.RequestRetry, this.ResetError, this.OverRetryLimit);
                }
                else
                {
                    return this.CommandHandshakeRetryable(handShakeData);
                }
            }
            finally
            {
                m_handshakeUtility.SetIsHandshaking(deviceID, false);
            }
        }

        /// <summary>
        /// Runs a single attempt on a new thread, without the retry manager or the handshaking
        /// mark, and returns the HandshakeResult at once. The same object travels inside
        /// HandShakeParameters, so the attempt fills it in as the reply and the completion arrive.
        /// </summary>
        public HandshakeResult CommandHandshakeThreading(byte deviceID, byte[] payload, byte moduleCommand, Command setget)
        {
            var retval = new HandshakeResult();
            var thread = new Thread(() =>
            {
                try
                {
                    var handShakeData = new HandShakeParameters(deviceID, payload, moduleCommand, setget, false, retval);
                    var response = this.CommandHandshakeRetryable(handShakeData);

                    // Records the returned frame by its HandshakeLevel; any other level leaves the
                    // result as the attempt itself set it.
                    switch (response.HandshakeLevel)
                    {
                        case HandshakeLevel.Responsed:
                            retval.SetResponse(response);
                            break;
                        case HandshakeLevel.Completed:
                            retval.SetComplete(response);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    retval.SetAbort(ex);
                }
            });

            // The thread is named after the module and command so it can be picked out in debug
            // output; new threads are foreground by default, so a running handshake keeps the
            // process alive.
            thread.Name = string.Format(@"{0} - ModuleCommand:{1}", ModuleName.ModuleDictionary[deviceID], moduleCommand.ToString("X2"));
            thread.Start();

            return retval;
        }

        /// <summary>
        /// Sends an IC reset to the stepper-motor devices (syringe and wash station variants) or
        /// the BLDC sample loader; any other device gets nothing.
        /// </summary>
        public void ResetICForMotor(byte deviceID, MainDoorAction actionMode, bool isResetIC)
        {
            switch (deviceID)
            {
                case ModuleName.Syringe:
                case ModuleName.SyringeXIfav148:
                case ModuleName.WashStation:
                case ModuleName.WashStationXIfav148: //Stepper Motor
                    StepperResetIC(deviceID, actionMode, isResetIC);
                    break;

                case ModuleName.SampleLoader: //BLDC Motor
                    BLDCResetIC(deviceID, actionMode, isResetIC);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only the Execute action triggers the reset, and only when isResetIC is true.
        /// </summary>
        public void StepperResetIC(byte deviceID, MainDoorAction actionMode, bool isResetIC)
        {
            //Motor IC need maximum 500ms to response after power up. 
            //To prevent hardware communication fail and become abnormal during firmware switching on the IC,
            //Reset IC function is developed to perform necessary delay by host

            if (isResetIC == true)
            {
                switch (actionMode)
                {
                    case MainDoorAction.Execute:
                        {
                            StepperMotorResetICCommand(deviceID);
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        public void BLDCResetIC(byte deviceID, MainDoorAction actionMode, bool isResetIC)
        {
            //Motor IC need maximum 500ms to response after power up. 
            //To prevent hardware communication fail and become abnormal during firmware switching on the IC,
            //Reset IC function is developed to perform necessary delay by host

            if (isResetIC == true)
            {
                switch (actionMode)
                {
                    case MainDoorAction.Execute:
                        {
                            BLDCMotorResetICCommand(deviceID);
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Teaching-mode counterpart of the door overload: it dispatches on the same device
        /// addresses, and only TeachModeOn leads to a reset.
        /// </summary>
        public void ResetICForMotor(byte deviceID, TeachingModeAction actionMode, bool isResetIC)
        {
            switch (deviceID)
            {
                case ModuleName.Syringe:
                case ModuleName.SyringeXIfav148:
                case ModuleName.WashStation:
                case ModuleName.WashStationXIfav148: //Stepper Motor
                    StepperResetIC(deviceID, actionMode, isResetIC);
                    break;

                case ModuleName.SampleLoader: //BLDC Motor
                    BLDCResetIC(deviceID, actionMode, isResetIC);
                    break;

                default:
                    break;
            }
        }

        public void StepperResetIC(byte deviceID, TeachingModeAction actionMode, bool isResetIC)
        {
            //Motor IC need maximum 500ms to response after power up. 
            //To prevent hardware communication fail and become abnormal during firmware switching on the IC,
            //Reset IC function is developed to perform necessary delay by host

            if (isResetIC == true)
            {
                switch (actionMode)
                {
                    case TeachingModeAction.TeachModeOn:
                        {
                            StepperMotorResetICCommand(deviceID);
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        public void BLDCResetIC(byte deviceID, TeachingModeAction actionMode, bool isResetIC)
        {
            //Motor IC need maximum 500ms to response after power up. 
            //To prevent hardware communication fail and become abnormal during firmware switching on the IC,
            //Reset IC function is developed to perform necessary delay by host

            if (isResetIC == true)
            {
                switch (actionMode)
                {
                    case TeachingModeAction.TeachModeOn:
                        {
                            BLDCMotorResetICCommand(deviceID);
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        public void SetDoorActionStatus(byte deviceID, MainDoorAction actionMode)
        {
            SetDoorActionStatus(deviceID, actionMode, true);
        }

        /// <summary>
        /// The IC reset handshake runs before the door command, and the order matters because an
        /// exception from the reset means the door command is never sent.
        /// </summary>
        public void SetDoorActionStatus(byte deviceID, MainDoorAction actionMode, bool isResetIC)
        {
            ResetICForMotor(deviceID, actionMode, isResetIC);
            // Eight bytes: selector Door, then the action; the remaining six stay zero.
            byte[] param = new byte[8];
            param[0] = (byte)DoorTeachingAction.Door;
            param[1] = (byte)actionMode;
            this.CommandHandshake(deviceID, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.SETVAR);
        }

        public void SetDoorActionStatus(MainDoorAction actionMode)
        {
            SetDoorActionStatus(actionMode, true);
        }

        /// <summary>
        /// Handles each device in turn with the IC reset first; an exception stops the loop, so
        /// later devices keep their old mode.
        /// </summary>
        public void SetDoorActionStatus(MainDoorAction actionMode, bool isResetIC)
        {
            foreach (var device in this.m_moduleDevices)
            {
                ResetICForMotor(device, actionMode, isResetIC);
                byte[] param = new byte[8];
                param[0] = (byte)DoorTeachingAction.Door;
                param[1] = (byte)actionMode;
                this.CommandHandshake(device, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.SETVAR);
            }
        }

        public void SetDoorActionStatusOneTime(MainDoorAction actionMode)
        {
            SetDoorActionStatusOneTime(actionMode, true);
        }

        /// <summary>
        /// Sends the mode only to devices not already in it. The status read and, when enabled, the
        /// IC reset still happen for every device, so a repeated call costs one read and one reset
        /// per device.
        /// </summary>
        public void SetDoorActionStatusOneTime(MainDoorAction actionMode, bool isResetIC)
        {
            foreach (var device in this.m_moduleDevices)
            {
                // The status is read before the IC reset so the comparison reflects the state the
                // device had before this call.
                MainDoorAction previousStatus = this.GetDoorActionStatus(device);
                ResetICForMotor(device, actionMode, isResetIC);
                if (previousStatus != actionMode)
                {
                    byte[] param = new byte[8];
                    param[0] = (byte)DoorTeachingAction.Door;
                    param[1] = (byte)actionMode;
                    this.CommandHandshake(device, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.SETVAR);
                }
            }
        }

        /// <summary>
        /// Asks with the Door selector. The whole DataBytes buffer is reversed again after the
        /// handshake's own reversal, and the byte then at index 1 is read as the mode.
        /// </summary>
        public MainDoorAction GetDoorActionStatus(byte deviceID)
        {
            byte[] param = new byte[1];
            param[0] = (byte)DoorTeachingAction.Door;
            var response = CommandHandshake(deviceID, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.GETVAR);
            Array.Reverse(response.DataBytes);
            return (MainDoorAction)response.DataBytes[1];
        }


        public void SetTeachingActionStatus(byte deviceID, TeachingModeAction actionMode)
        {
            SetTeachingActionStatus(deviceID, actionMode, true);
        }

        public void SetTeachingActionStatus(byte deviceID, TeachingModeAction actionMode, bool isResetIC)
        {
            ResetICForMotor(deviceID, actionMode, isResetIC);
            byte[] param = new byte[8];
            param[0] = (byte)DoorTeachingAction.Teaching;
            param[1] = (byte)actionMode;
            this.CommandHandshake(deviceID, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.SETVAR);
        }

        public void SetTeachingActionStatus(TeachingModeAction actionMode)
        {
            SetTeachingActionStatus(actionMode, true);
        }

        public void SetTeachingActionStatus(TeachingModeAction actionMode, bool isResetIC)
        {
            foreach (var device in this.m_moduleDevices)
            {
                ResetICForMotor(device, actionMode, isResetIC);
                byte[] param = new byte[8];
                param[0] = (byte)DoorTeachingAction.Teaching;
                param[1] = (byte)actionMode;
                this.CommandHandshake(device, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.SETVAR);
            }
        }

        public void SetTeachingActionStatusOneTime(TeachingModeAction actionMode)
        {
            SetTeachingActionStatusOneTime(actionMode, true);
        }


        public void SetTeachingActionStatusOneTime(TeachingModeAction actionMode, bool isResetIC)
        {
            foreach (var device in this.m_moduleDevices)
            {
                TeachingModeAction previousStatus = this.GetTeachingActionStatus(device);
                ResetICForMotor(device, actionMode, isResetIC);

                if (previousStatus != actionMode)
                {
                    byte[] param = new byte[8];
                    param[0] = (byte)DoorTeachingAction.Teaching;
                    param[1] = (byte)actionMode;
                    this.CommandHandshake(device, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.SETVAR);
                }
            }
        }

        public TeachingModeAction GetTeachingActionStatus(byte deviceID)
        {
            byte[] param = new byte[1];
            param[0] = (byte)DoorTeachingAction.Teaching;
            var response = CommandHandshake(deviceID, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.GETVAR);
            Array.Reverse(response.DataBytes);
            return (TeachingModeAction)response.DataBytes[1];
        }



        /// <summary>
        /// Asks with the FirmwareTimeTick selector and returns reply bytes 0 to 3 read as an
        /// unsigned integer in host byte order.
        /// </summary>
        public uint GetFirmwareTicksActionStatus(byte deviceID)
        {
            byte[] param = new byte[1];
            param[0] = (byte)DoorTeachingAction.FirmwareTimeTick;
            var response = CommandHandshake(deviceID, param, (byte)ModuleCommand.MOTOR_DOOR_TEACHING_ACTION, Command.GETVAR);
            Array.Reverse(response.DataBytes, 4, 4);
            return BitConverter.ToUInt32(response.DataBytes, 0);
        }

        /// <summary>
        /// The address is the low 16 bits of index, most significant first, followed by exactly
        /// four data bytes: index 0x0102 with data 0A 0B 0C 0D sends 01 02 0A 0B 0C 0D. Higher
        /// index bits are dropped, bytes beyond four are ignored, and shorter data throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void Eeprom_Write(byte deviceID, int index, byte[] data)
        {
            var indexes = BitConverter.GetBytes(index);
            Array.Reverse(indexes);

            byte[] param = new byte[6];
            param[0] = indexes[2];
            param[1] = indexes[3];
            param[2] = data[0];
            param[3] = data[1];
            param[4] = data[2];
            param[5] = data[3];


            CommandHandshake(deviceID, param, (byte)ModuleCommand.EEPROM_WRITE, Command.SETVAR);
        }

        /// <summary>
        /// Reads use the EEPROM_WRITE code as a get, with the same two-byte address as
        /// Eeprom_Write.
        /// </summary>
        public byte[] Eeprom_Read(byte deviceID, int index)
        {
            var indexes = BitConverter.GetBytes(index);
            Array.Reverse(indexes);

            byte[] param = new byte[2];
            param[0] = indexes[2];
            param[1] = indexes[3];

            var response = CommandHandshake(deviceID, param, (byte)ModuleCommand.EEPROM_WRITE, Command.GETVAR);
            return response.DataBytes;
        }

        public override byte[] GetModuleDevices()
        {
            return m_moduleDevices;
        }

        /// <summary>
        /// Given to the retry manager as its error-reset step; it always reports success without
        /// touching the device.
        /// </summary>
        private bool ResetError()
        {
            return (true);
        }

        /// <summary>
        /// Calls the per-device handler for each failed device, resets communication, and then, for
        /// a non-core module, reboots one device and clears the list.
        /// </summary>
        public override void FirmwareErrorHandler()
        {
            // An empty list means no device failed since the last cleanup, so no handling, reset
            // or reboot takes place.
            if (this.m_errorModules.Count == 0)
            {
                //no need to reboot
                return;
            }
            try
            {
                foreach (var id in this.m_errorModules)
                {
                    Logger.Instance.LogData(new LogData()
                    {
                        Class = LogDataType.Observation,
                        Description = string.Format("Firmware error handler : {0}", ModuleName.ModuleDictionary[id]),
                        Operation = this.CurrentOperationID,
                        Process = this.CurrentProcessName
                    });

                    // An exception here ends the loop, so later devices in the list are not
                    // handled; it is only logged, and the reboot step below still runs.
                    this.FirmwareErrorHandler(id);
                }
            }
            catch (Exception ex)
            {
                // A wrapped UserAbortedException is not logged; any other wrapped exception is
                // logged with its inner message, and an unwrapped one with its own message.
                if (ex.InnerException != null && ex.InnerException.GetType() != typeof(UserAbortedException))
                {
                    LogData log = new LogData();
                    log.Class = LogDataType.Problem;
                    log.Description = string.Format("Exception happen during firmware error handling. {0}", ex.InnerException.Message);
                    log.StackTrace = ex.StackTrace;
                    Logger.Instance.Log(log);
                }
                else if (ex.InnerException == null)
                {
                    LogData log = new LogData();
                    log.Class = LogDataType.Problem;
                    log.Description = string.Format("Exception happen during firmware error handling. {0}", ex.Message);
                    log.StackTrace = ex.StackTrace;
                    Logger.Instance.Log(log);
                }
            }
            finally
            {
                // Runs whether handling succeeded or not, so queued frames from the failed
                // exchange do not reach the reboot handshake.
                this.ResetCommunication();
            }

            // Reboots the first device in the list and logs "Success" or "Failed"; the finally
            // block then clears the whole list and resets communication again, whatever the
            // outcome.
            if (this.m_isCoreModule != true)
            {
                {
                    var deviceID = m_errorModules[0];
                    string status = "Success";

                    try
                    {
                        Reboot(deviceID);
                    }
                    catch
                    {
                        status = "Failed";
                    }
                    finally
                    {
                        Logger.Instance.LogData(new LogData()
                        {
                            Class = LogDataType.Observation,
                            Description = string.Format("Reboot module {0} : {1}", ModuleName.ModuleDictionary[deviceID], status),
                            Operation = CurrentOperationID,
                            Process = CurrentProcessName
                        });

                        this.m_errorModules.Clear();
                        this.ResetCommunication();
                    }
                }
            }
        }

        /// <summary>
        /// One attempt: send and wait for the reply under the lock, validate it, and, when the
        /// reply announces follow-up work, wait outside the lock for the completion notification.
        /// Every failure throws so the retry manager can react, and both success paths reverse the
        /// first DataSize reply bytes before returning.
        /// </summary>
        private CANData CommandHandshakeRetryable(HandShakeParameters data)
        {
            byte deviceID = data.DeviceID;
            byte[] payload = data.Payload;
            byte moduleCommand = data.ModuleCommand;
            Command setget = data.SetGet;
            bool isSkipWaitCompletionNotification = data.IsSkipWaitCompletionNotification;
            var handshakeResult = data.HandshakeResult;
            CANData response = null;

            byte canResponse;
            bool sendSuccess = false;
            OperationResult result = 0;

            // A stop requested before sending is consumed here, so the flag is cleared before the
            // exception and does not abort the next command too.
            if (this.IsUserStopDiagnosticOperation)
            {
                this.ShowDebugMessage(string.Format("Abort module: {0} commandID:{1} before any command handshake", data.DeviceID, data.ModuleCommand));
                this.IsUserStopDiagnosticOperation = false;
                throw new UserAbortedException(@"User aborted operations");
            }

            lock (m_syncObject)
            {
                // Clear response buffers
                this.m_handshakeUtility.ResponseQueue(deviceID).Clear();
                // Stale replies are dropped so the Dequeue below takes this command's reply.
                // Queued notifications are kept, because warnings and completions are read from
                // that queue later in this method.
                this.m_handshakeUtility.NotificationQueue(deviceID).TrimExcess();

                this.SendHandshake(deviceID, payload, moduleCommand, setget, out canResponse, out sendSuccess);

                if (sendSuccess == false)
                {
                    // A timeout gets one immediate resend, but only when the link's own DeviceID
                    // is 0 and no warning is pending; otherwise the timeout is reported below.
                    if ((m_communication.DeviceID == 0)
                      && (IsSystemWarning == false))
                    {
                        this.ShowDebugMessage(@"First timeout response, retry...");

                        this.SendHandshake(deviceID, payload, moduleCommand, setget, out canResponse, out sendSuccess);
                    }
                }

                // An error frame stored while waiting is handed to OnExceptionRaised without the
                // event path, which throws FirmwareErrorException, so a device error aborts the
                // handshake even if the reply arrived.
                if (this.IsModuleError(deviceID))
                {
                    this.OnExceptionRaised(this.m_handshakeUtility.GetSystemError(deviceID), false);
                }

                // The head of this device's notification queue is taken as the warning;
                // OnExceptionRaised throws FirmwareWarningException for a system-condition frame,
                // so any pending warning also aborts the command.
                if (this.IsSystemWarning)
                {
                    var warning = this.m_handshakeUtility.NotificationQueue(deviceID).Dequeue();
                    this.IsSystemWarning = false;
                    this.OnExceptionRaised(warning, false);
                }

                // A stop signalled during the wait wakes the event, so the stop is checked before
                // the timeout and the flag and reply queue are cleared before throwing.
                if (this.IsUserStopDiagnosticOperation)
                {
                    this.IsUserStopDiagnosticOperation = false;
                    this.m_handshakeUtility.ResponseQueue(deviceID).Clear();
                    throw new UserAbortedException(@"User aborted operations");
                }

                if (sendSuccess == false)
                {
                    SystemErrorException exception = ErrorResources.GetSystemException(@"Response timeout. Module {0}", ModuleName.ModuleDictionary[deviceID]);
                    exception.ModuleName = ModuleName.ModuleDictionary[deviceID];
                    throw exception;
                }

                // CommandResponsed fires before validation, so listeners also see replies that are
                // then rejected.
                response = this.m_handshakeUtility.ResponseQueue(deviceID).Dequeue();
                this.OnCommandResponsed(response);

                // ValidateResponse throws on most mismatches itself; the branch below covers an
                // override that returns a result other than Success.
                result = this.ValidateResponse(deviceID, canResponse, moduleCommand, response, this.m_isCAN2);

                if (result != OperationResult.Success)
                {
                    if (!this.m_errorModules.Contains(deviceID))
                    {
                        this.m_errorModules.Add(deviceID);
                    }

                    throw ErrorResources.GetSystemException(@"Response validation failed. Module {0}", base.Name);
                }

                // On CAN 1.0 the handshake ends at validation and returns no frame.
                if (this.m_isCAN2 == false)
                {
                    return null;
                }

                // When the caller skips completion, the reply is reversed and returned at once,
                // and the wait flag that the receive handler may have set for this device is
                // cleared.
                if (result == OperationResult.Success && isSkipWaitCompletionNotification == true)
                {
                    Array.Reverse(response.DataBytes, 0, response.DataSize);
                    m_handshakeUtility.SetWaitComplete(deviceID, false);
                    return (response);
                }
                else if (result != OperationResult.Success)
                {
                    if (!this.m_errorModules.Contains(deviceID))
                    {
                        this.m_errorModules.Add(deviceID);
                    }

                    throw ErrorResources.GetSystemException(@"Operation not success. Module {0}", base.Name);
                }
            }

            // The threaded caller sees the reply here, before any completion wait starts.
            if (handshakeResult != null)
            {
                handshakeResult.SetResponse(response);
            }

            var responseCommand = response.Command;

            // Command 0x03 is the CAN 2.0 set-variable reply (see PerformCANCommand). A non-zero
            // first data byte announces a completion, and bytes 1 to 4, most significant first,
            // give the wait time: 01 00 00 0B B8 means 3000, plus 5000 gives an 8000 ms wait.
            if ((response.DataSize > 0) && (response.DataBytes[0] > 0) && (responseCommand == (byte)0x03))
            {
                byte[] bytes = new byte[4];
                Array.Copy(response.DataBytes, 1, bytes, 0, 4);
                Array.Reverse(bytes);
                var delay = BitConverter.ToInt32(bytes, 0) + 5000;

                // The receive handler already raised this flag when the reply arrived, so a
                // completion that lands before this line is still queued and signalled; the
                // AutoResetEvent stays set until this wait consumes it.
                m_handshakeUtility.SetWaitComplete(deviceID, true);
                sendSuccess = m_handshakeUtility.WaitCompleteAutoResetEvent(deviceID).WaitOne(delay, false);
                m_handshakeUtility.SetWaitComplete(deviceID, false);

                // An error frame makes the receive handler wake this wait, and the stored frame
                // then turns into FirmwareErrorException here.
                if (this.IsModuleError(deviceID))
                {
                    this.OnExceptionRaised(this.m_handshakeUtility.GetSystemError(deviceID), false);
                }

                if (this.IsSystemWarning)
                {
                    var warning = this.m_handshakeUtility.NotificationQueue(deviceID).Dequeue();
                    this.IsSystemWarning = false;
                    this.OnExceptionRaised(warning, false);
                }

                if (this.IsUserStopDiagnosticOperation)
                {
                    this.IsUserStopDiagnosticOperation = false;
                    throw new UserAbortedException(@"User aborted operations");
                }

                // A missing completion puts the device in m_errorModules so FirmwareErrorHandler
                // deals with it later.
                if (sendSuccess == false)
                {
                    if (!this.m_errorModules.Contains(deviceID))
                    {
                        this.m_errorModules.Add(deviceID);
                    }

                    SystemErrorException exception = ErrorResources.GetSystemException("Complete timeout. Module {0}", ModuleName.ModuleDictionary[deviceID]);
                    exception.ModuleName = ModuleName.ModuleDictionary[deviceID];
                    throw exception;
                }

                // ValidateCompletion takes the completion frame off the notification queue; a
                // result other than Success counts as a device failure.
                result = this.ValidateCompletion(deviceID, moduleCommand, response, this.m_isCAN2);

                if (result != OperationResult.Success)
                {
                    if (!this.m_errorModules.Contains(deviceID))
                    {
                        this.m_errorModules.Add(deviceID);
                    }

                    throw ErrorResources.GetSystemException(@"Operation not success. Module {0}", base.Name);
                }

                // The reply is reversed only after completion validation, so the threaded caller's
                // SetComplete gets the same reversed frame that is returned.
                Array.Reverse(response.DataBytes, 0, response.DataSize);

                if (handshakeResult != null)
                {
                    handshakeResult.SetComplete(response);
                }

                return response;
            }
            else
            {
                // Replies that announce no completion are reversed and returned as they are.
                Array.Reverse(response.DataBytes, 0, response.DataSize);
                return response;
            }
        }

        /// <summary>
        /// Writes the frame and waits for the reply event that matches setget. For any setget other
        /// than SETVAR or GETVAR no wait happens and sendSuccess comes back false.
        /// </summary>
        private void SendHandshake(byte deviceID,
                  byte[] payload,
                  byte moduleCommand,
                  Command setget,
                  out byte canResponse,
                  out bool sendSuccess)
        {
            bool send_success = false;

            // Send command to detector
            int result = this.PerformCANCommand(deviceID, payload, moduleCommand, setget, out canResponse);
            // A failed write puts the device in m_errorModules before throwing, so it is handled
            // even though no reply was awaited.
            if (result != 1)
            {
                SystemErrorException exception = ErrorResources.GetSystemException(@"Unable write into CAN bus. Error code:{0} Module :{1}", result, ModuleName.ModuleDictionary[deviceID]);
                exception.ModuleName = ModuleName.ModuleDictionary[deviceID];

                if (!m_errorModules.Contains(deviceID))
                {
                    m_errorModules.Add(deviceID);
                }

                throw exception;
            }

            // Handle response from detector
            if (result == 1)
            {
                // Set replies signal SetVarAutoResetEvent and get replies signal
                // GetVarAutoResetEvent, both per device and both raised by the receive handler.
                if (setget == Command.SETVAR)
                {
                    send_success = m_handshakeUtility.SetVarAutoResetEvent(deviceID).WaitOne(m_responseTimeout, false);
                }
                else if (setget == Command.GETVAR)
                {
                    send_success = m_handshakeUtility.GetVarAutoResetEvent(deviceID).WaitOne(m_responseTimeout, false);
                }
            }

            sendSuccess = send_success;
        }

        /// <summary>
        /// Threads named in the filter list return without setting args.IsRetry; otherwise the
        /// device is marked failed and OnOperationCompleted decides whether the retry manager tries
        /// again.
        /// </summary>
        private void RequestRetry(RequestRetryEventArgs args)
        {
            if (RetryManagerConfiguration.FilterThreadList.Contains(Thread.CurrentThread.Name) == true)
            {
                return;
            }

            var device = (byte)args.ModuleID;

            if (!this.m_errorModules.Contains(device))
            {
                this.m_errorModules.Add(device);
            }

            args.IsRetry = this.OnOperationCompleted(this.m_operation, OperationResult.LookupErrorLibrary, args.InnerException, args.ModuleName);
        }

        /// <summary>
        /// Logs the problem and throws with the last attempt's exception as inner exception, so the
        /// caller sees both the limit and the cause.
        /// </summary>
        private void OverRetryLimit(OverRetryLimitEventArgs args)
        {
            Logger.Instance.LogData(new LogData()
            {
                Area = LogArea.System,
                Class = LogDataType.Problem,
                Description = @"Over retry limits",
                Operation = this.CurrentOperationID,
                Process = this.CurrentProcessName
            });

            throw new OverRetryLimitException(string.Format(@"Over retry limit {0}", args.MaxRetry), args.InnerException, this.Name);
        }

        protected void OnDatalogResponsed(CANData data)
        {
            // Copying the delegate into a local first means a handler removed between the null
            // check and the call cannot cause a NullReferenceException.
            EventHandler<CANDataReceivedEventArgs> datalogResponsed = this.DatalogResponsed;
            if (datalogResponsed != null)
            {
                datalogResponsed(this, new CANDataReceivedEventArgs(data));
            }
        }

        protected void OnCommandResponsed(CANData data)
        {
            EventHandler<CANDataReceivedEventArgs> commandResponsed = this.CommandResponsed;
            if (commandResponsed != null)
            {
                commandResponsed(this, new CANDataReceivedEventArgs(data));
            }
        }

        protected void OnNotificationReceived(CANData data)
        {
            EventHandler<CANDataReceivedEventArgs> notificationReceived = this.NotificationReceived;
            if (notificationReceived != null)
            {
                notificationReceived(this, new CANDataReceivedEventArgs(data));
            }
        }

        protected virtual void OnProgressNotification(CANData data)
        {
            EventHandler<CANDataReceivedEventArgs> progressNotification = this.ProgressNotification;
            if (progressNotification != null)
            {
                progressNotification(this, new CANDataReceivedEventArgs(data));
            }
        }

        /// <summary>
        /// Empty when no operation is running, so log entries written outside an operation still
        /// build.
        /// </summary>
        protected string CurrentOperationID
        {
            get
            {
                if (this.m_operation != null)
                {
                    return this.m_operation.ID.ToString();
                }

                return string.Empty;
            }
        }

        protected string CurrentProcessName
        {
            get
            {
                if (this.m_operation != null)
                {
                    return this.m_operation.ProcessName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Maps Command to a send and reply byte pair: CAN 2.0 SETVAR sends 0x04 and expects 0x03,
        /// GETVAR sends 0x05 and expects 0x02; CAN 1.0 uses 0x01/0x02 and 0x03/0x04. The expected
        /// byte goes back through canResponse for ValidateResponse.
        /// </summary>
        protected int PerformCANCommand(byte deviceID, byte[] payload, byte moduleCommand, Command setget, out byte canResponse)
        {
            if (m_communication == null)
            {
                throw ErrorResources.GetSystemException(@"Communication service is not initialized");
            }

            byte setgetCommand;

            //get command
            if (this.m_isCAN2 == false)
            {
                if (setget == Command.SETVAR)
                {
                    // CAN 1.0 - Set Variable
                    setgetCommand = 0x01;
                    canResponse = 0x02;
                }
                else
                {
                    // CAN 1.0 - Get Variable
                    setgetCommand = 0x03;
                    canResponse = 0x04;
                }
            }
            else
            {
                if (setget == Command.SETVAR)
                {
                    // CAN 2.0 - Set Variable
                    setgetCommand = 0x04;
                    canResponse = 0x03;
                }
                else if (setget == Command.GETVAR)
                {
                    // CAN 2.0 - Get Variable
                    setgetCommand = 0x05;
                    canResponse = 0x02;
                }
                else
                {
                    // On CAN 2.0, any other command, such as DEBUG, sends 0x07 and expects 0x07,
                    // the code the receive handler routes into the debug queue.
                    setgetCommand = 0x07;
                    canResponse = 0x07; //for reset can only
                }
            }

            // The link's own DeviceID is the source address, and replies are later accepted only
            // when they are addressed to it or to 0x1F.
            CANData data = m_communication.GetCANFormat(IsCAN2, m_communication.DeviceID, deviceID, 0x02, setgetCommand, moduleCommand, payload);

            this.ShowDebugMessage(
                string.Format(@">>{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, SendByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                    SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                    data.SourceAddress.ToString(@"X2"),
                    data.DestinationAddress.ToString(@"X2"),
                    data.Priority.ToString(@"X2"),
                    data.DataID.ToString(@"X2"),
                    data.Command.ToString(@"X2"),
                    data.DataSize.ToString(@"X2"),
                    BitConverter.ToString(data.DataBytes, 0, data.DataSize),
                    this.m_isCAN2,
                    ModuleName.ModuleDictionary[data.DestinationAddress]));

            // The link's write status is passed back unchanged; callers treat 1 as success and
            // anything else as a failed write.
            return m_communication.Write(data);
        }

        /// <summary>
        /// Checks in a fixed order: stop flag, null frame, source address, then the kind of reply.
        /// A notification counts as success, a firmware reject or a mismatch throws, and a DataID
        /// equal to the command with the expected reply byte is success.
        /// </summary>
        protected virtual OperationResult ValidateResponse(byte deviceID, byte canResponse, byte moduleCommand, CANData responseData, bool isCAN2)
        {
            if (this.IsUserStopDiagnosticOperation)
            {
                this.IsUserStopDiagnosticOperation = false;
                throw new UserAbortedException(@"User aborted operations");
            }

            if (responseData == null)
            {
                throw ErrorResources.GetSystemException(@"Firmware wrote null data response");
            }

            this.ShowDebugMessage(
                string.Format(@"<<{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, RespByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                    SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                    responseData.SourceAddress.ToString(@"X2"),
                    responseData.DestinationAddress.ToString(@"X2"),
                    responseData.Priority.ToString(@"X2"),
                    responseData.DataID.ToString(@"X2"),
                    responseData.Command.ToString(@"X2"),
                    responseData.DataSize.ToString(@"X2"),
                    BitConverter.ToString(responseData.DataBytes, 0, responseData.DataSize),
                    this.m_isCAN2,
                    ModuleName.ModuleDictionary[responseData.SourceAddress]));

            // A reply from a different device means the queue held a foreign frame, so the attempt
            // fails rather than using it.
            if (responseData.SourceAddress != deviceID)
            {
                throw ErrorResources.GetSystemException(@"Mismatched CAN device ID. Expected {0}. Got {1}", @"0x" + deviceID.ToString(@"X2"), @"0x" + responseData.SourceAddress.ToString(@"X2"));
            }

            // While a completion wait is running for this device, a notification reply raises the
            // stop flag and wakes that wait, so the wait ends with UserAbortedException.
            if (responseData.DataID == (byte)ModuleCommand.NOTIFICATION) //DataID = 19 i.e 0x13
            {
                if (m_handshakeUtility.GetWaitComplete(deviceID) == true)
                {
                    this.IsUserStopDiagnosticOperation = true;
                    this.m_handshakeUtility.WaitCompleteAutoResetEvent(deviceID).Set();
                }

                OnNotificationReceived(responseData);
                return (OperationResult.Success);
            }
            else if ((responseData.Command == (byte)0x01) && (responseData.DataID == (byte)0x02)) //Error returned from firmware
            {
                throw ErrorResources.GetSystemException(@"Firmware rejected command {0}", moduleCommand.ToString(@"X2"));
            }
            else if ((responseData.DataID == moduleCommand) && (responseData.Command == canResponse))
            {
                return (OperationResult.Success);
            }

            this.ShowDebugMessage(
                string.Format(@"Validation failed, SrcID:{0}, DstID:{1}, DataID:{2}/{3}, CommandResponse:{4}/{5}",
                    responseData.SourceAddress.ToString(@"X2"),
                    responseData.DestinationAddress.ToString(@"X2"),
                    responseData.DataID.ToString(@"X2"),
                    moduleCommand.ToString(@"X2"),
                    responseData.Command.ToString(@"X2"),
                    canResponse.ToString(@"X2")));

            throw ErrorResources.GetSystemException(@"Response validation failed. Module {0}", base.Name);
        }

        /// <summary>
        /// Takes the head of the notification queue, where the receive handler put the completion
        /// frame, and logs it. The base version returns Success without further checks; subclasses
        /// can override it to inspect the frame.
        /// </summary>
        protected virtual OperationResult ValidateCompletion(byte deviceID, byte moduleCommand, CANData responseData, bool isCAN2)
        {
            if (responseData == null)
            {
                throw ErrorResources.GetSystemException(@"Firmware wrote null data response");
            }

            responseData = this.m_handshakeUtility.NotificationQueue(deviceID).Dequeue();

            this.ShowDebugMessage(
                string.Format(@"<<{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, NotifByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                    SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                    responseData.SourceAddress.ToString(@"X2"),
                    responseData.DestinationAddress.ToString(@"X2"),
                    responseData.Priority.ToString(@"X2"),
                    responseData.DataID.ToString(@"X2"),
                    responseData.Command.ToString(@"X2"),
                    responseData.DataSize.ToString(@"X2"),
                    BitConverter.ToString(responseData.DataBytes, 0, responseData.DataSize),
                    this.m_isCAN2,
                    ModuleName.ModuleDictionary[responseData.SourceAddress]));

            return (OperationResult.Success);
        }

        /// <summary>
        /// Runs for every frame the link reports. Frames are dropped on CAN 1.0, from devices this
        /// module does not own, or addressed elsewhere; the rest are routed by command byte into
        /// queues and events, or into error, warning and notification handling.
        /// </summary>
        protected virtual void Communication_CANResponseReceived(object sender, CANDataReceivedEventArgs e)
        {
            if (m_isCAN2 == false)
            {
                return;
            }

            if (m_moduleDevices.Contains(e.Data.SourceAddress) == false)
            {
                return;
            }

            // A frame must be addressed to the link's own DeviceID or to 0x1F, which keeps replies
            // meant for other hosts out of the queues.
            if ((e.Data.DestinationAddress != m_communication.DeviceID)
                && (e.Data.DestinationAddress != 0x1F))
            {
                return;
            }

            switch (e.Data.Command)
            {
                case 0x03:
                    {
                        // A set-variable reply that announces a completion raises the wait flag at
                        // once, so a completion arriving before the handshake's own wait starts is
                        // still queued and signalled.
                        if ((e.Data.DataSize > 0) && (e.Data.DataBytes[0] > 0))
                        {
                            if ((e.Data.Command == 0x03)
                             && (e.Data.DataID != (byte)ModuleCommand.NOTIFICATION))
                            {
                                this.m_handshakeUtility.SetWaitComplete(e.Data.SourceAddress, true);
                            }
                        }

                        // The frame is queued before the event is set, so a woken handshake always
                        // finds it in the queue.
                        this.m_handshakeUtility.ResponseQueue(e.Data.SourceAddress).Enqueue(e.Data);
                        this.m_handshakeUtility.SetVarAutoResetEvent(e.Data.SourceAddress).Set();

                        // Slow down firmware access on chassis condition notification
                        // for graph terminal to settle
                        if ((e.Data.DataID == (byte)ModuleCommand.NOTIFICATION)
                            && (e.Data.DestinationAddress == 0x0))
                        {
                            Thread.Sleep(500);
                        }
                    }

                    break;

                // Get-variable replies go to the same per-device response queue but wake the get
                // event.
                case 0x02:
                    this.m_handshakeUtility.ResponseQueue(e.Data.SourceAddress).Enqueue(e.Data);
                    this.m_handshakeUtility.GetVarAutoResetEvent(e.Data.SourceAddress).Set();

                    break;

                // Debug frames from any owned device share one queue and one event.
                case 0x07:
                    this.m_handshakeUtility.DebugQueue.Enqueue(e.Data);
                    this.m_handshakeUtility.DebugAutoResetEvent.Set();
                    break;

                // Unsolicited frames, told apart by DataID: error codes, system conditions,
                // completions, information and progress.
                case 0x01:
                    {
                        // Set only error
                        if ((e.Data.DataID == (byte)ModuleCommand.ERROR_CODES)
                          && (this.m_handshakeUtility.GetIsHandshaking(e.Data.SourceAddress) == false)
                          && (this.m_handshakeUtility.GetWaitComplete(e.Data.SourceAddress) == false))
                        {
                            // An error from an idle device, one neither handshaking nor waiting
                            // for completion, goes to the event path, which drops it if it matches
                            // the frame already stored.
                            this.OnExceptionRaised(e.Data, true);
                        }
                        else if (e.Data.DataID == (byte)ModuleCommand.ERROR_CODES)
                        {
                            // The error is stored for the handshake to find (an idle one is stored
                            // by OnExceptionRaised and cleared once handed on). A running
                            // completion wait is woken so the error is reported at once.
                            this.m_handshakeUtility.SetSystemError(e.Data.SourceAddress, e.Data);

                            if (this.m_handshakeUtility.GetWaitComplete(e.Data.SourceAddress) == true)
                            {
                                this.m_handshakeUtility.WaitCompleteAutoResetEvent(e.Data.SourceAddress).Set();
                            }
                        }

                        // Set only system condition
                        else if ((e.Data.DataID == (byte)ModuleCommand.SYSTEM_CONDITION)) // Warning
                        {
                            // The warning is queued per device and flagged globally, so the next
                            // handshake for any device checks IsSystemWarning but dequeues from
                            // its own device's queue.
                            this.m_handshakeUtility.NotificationQueue(e.Data.SourceAddress).Enqueue(e.Data);
                            this.IsSystemWarning = true;
                            OnNotificationReceived(e.Data);
                        }

                        // Set Task CompletionNotification only
                        else if (e.Data.DataID == (byte)ModuleCommand.COMPLETION) // 0x01
                        {
                            // Only proceed if WaitComplete is true
                            if (m_handshakeUtility.GetWaitComplete(e.Data.SourceAddress) == true)
                            {
                                this.m_handshakeUtility.NotificationQueue(e.Data.SourceAddress).Enqueue(e.Data);
                                this.m_handshakeUtility.WaitCompleteAutoResetEvent(e.Data.SourceAddress).Set();
                            }
                            else
                            {
                                // A completion that arrives when no wait is running is not queued;
                                // it is only logged here and still passed to notification
                                // listeners.
                                this.ShowDebugMessage(
                                    string.Format("{0} Abnormal complete notification by firmware {1} while not waiting.",
                                        SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                                        e.Data.SourceAddress.ToString(@"X2")));
                            }

                            OnNotificationReceived(e.Data);
                        }

                        else if (e.Data.DataID == (byte)ModuleCommand.INFORMATION)
                        {
                            this.ShowDebugMessage(
                                string.Format(@">>{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, InfoByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                                    SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                                    e.Data.SourceAddress.ToString(@"X2"),
                                    e.Data.DestinationAddress.ToString(@"X2"),
                                    e.Data.Priority.ToString(@"X2"),
                                    e.Data.DataID.ToString(@"X2"),
                                    e.Data.Command.ToString(@"X2"),
                                    e.Data.DataSize.ToString(@"X2"),
                                    BitConverter.ToString(e.Data.DataBytes, 0, e.Data.DataSize),
                                    this.m_isCAN2,
                                    ModuleName.ModuleDictionary[e.Data.SourceAddress]));
                            OnNotificationReceived(e.Data);
                        }

                        else if (e.Data.DataID == (byte)ModuleCommand.PROGRESS_NOTIFCATION)
                        {
                            OnProgressNotification(e.Data);
                        }
                    }

                    break;

                // Queued and logged, but no event is set, so a handshake only picks it up if it is
                // already in the queue when a Dequeue runs.
                case 0x04:
                    this.m_handshakeUtility.ResponseQueue(e.Data.SourceAddress).Enqueue(e.Data);
                    this.ShowDebugMessage(string.Format(@"<<{0}, SetVByte:{1}|{2}, Is CAN 2.0:{3}, {4}",
                                SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                                e.Data.DataSize.ToString(@"X2"),
                                BitConverter.ToString(e.Data.DataBytes),
                                this.m_isCAN2,
                                base.Name));

                    break;
            }
        }

        /// <summary>
        /// Byte 0 of the raw frame holds its total length and the data starts at offset 7. A raw
        /// length of 10 returns bytes 7 to 9 reversed; a length of 7 or less returns an empty
        /// array.
        /// </summary>
        protected byte[] GetResponseData(byte[] rawResponse)
        {
            if (rawResponse == null)
            {
                return null;
            }

            List<byte> rawResponseList = new List<byte>(rawResponse);

            int dataCount = rawResponse[0] - 7;
            if (dataCount > 0)
            {
                var returnArray = rawResponseList.GetRange(7, dataCount).ToArray();
                Array.Reverse(returnArray);
                return returnArray;
            }

            return new byte[0];
        }

        /// <summary>
        /// Needs the array to be strictly longer than arrayLength, otherwise an empty array is
        /// returned. When reverseBytes is true, the caller's array has its first arrayLength bytes
        /// reversed in place, so the caller sees the change. For example, with reverseBytes false,
        /// [01 00 00 0B B8 ..] at payloadIndex 1 and length 4 gives 00 00 0B B8.
        /// </summary>
        protected byte[] GetByteArrayFromCanData(byte[] dataBytes, int payloadIndex, int arrayLength, bool reverseBytes)
        {
            if (dataBytes != null && dataBytes.Length > arrayLength)
            {
                if (reverseBytes)
                {
                    Array.Reverse(dataBytes, 0, arrayLength);
                }

                byte[] indexes = new byte[arrayLength];
                Array.Copy(dataBytes, payloadIndex, indexes, 0, arrayLength);

                if (reverseBytes)
                {
                    Array.Reverse(indexes);
                }

                return indexes;
            }

            return new byte[0];
        }

        /// <summary>
        /// The four bytes after the first byte, the same position CommandHandshakeRetryable reads
        /// its completion wait time from.
        /// </summary>
        protected byte[] GetOperationTimeout(byte[] dataBytes, bool reverseBytes)
        {
            return this.GetByteArrayFromCanData(dataBytes, 1, 4, reverseBytes);
        }

        /// <summary>
        /// Stamps the time and description on the caller's object and then logs a clone, so later
        /// edits to that object do not change what was logged.
        /// </summary>
        protected void ShowLogData(LogData log, string description)
        {
            if (Logger.Instance.LogData != null && log != null)
            {
                log.TimeStamp = Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now;
                log.Description = description;
                Logger.Instance.LogData(log.Clone());
            }
        }

        /// <summary>
        /// Goes through the full handshake, including retries and the completion wait, so it blocks
        /// until the device has finished the reset.
        /// </summary>
        protected void StepperMotorResetICCommand(byte deviceID)
        {
            this.CommandHandshake(deviceID, null, (byte)ModuleCommand.MOTOR_STEPPER_IC_RESET, Command.SETVAR);
        }

        protected void BLDCMotorResetICCommand(byte deviceID)
        {
            this.CommandHandshake(deviceID, null, (byte)ModuleCommand.MOTOR_BLDC_IC_RESET, Command.SETVAR);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Records the frame as a device failure, then either queues it for the ExceptionRaised
        /// event when raiseByEvent is true, or throws a typed exception inside the caller's
        /// handshake. On the event path a frame identical to the stored one is dropped.
        /// </summary>
        void OnExceptionRaised(CANData data, bool raiseByEvent)
        {
            CANData lastData = this.m_handshakeUtility.GetSystemError(data.SourceAddress);
            if (lastData != null && data != null)
            {
                // Only the event path drops duplicates; the handshake path is given the stored
                // frame itself and would always match, so it skips this check.
                if (raiseByEvent && data.RawData.SequenceEqual(lastData.RawData))
                {
                    //compare the same data set then don't raise.
                    return;
                }
            }

            if (data != null)
            {
                if (data.DataID == (byte)ModuleCommand.ERROR_CODES) // = 3
                {
                    this.m_handshakeUtility.SetSystemError(data.SourceAddress, data);
                    this.ShowDebugMessage(
                        string.Format(@"<<{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, ExceptionByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                            SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                            data.SourceAddress.ToString(@"X2"),
                            data.DestinationAddress.ToString(@"X2"),
                            data.Priority.ToString(@"X2"),
                            data.DataID.ToString(@"X2"),
                            data.Command.ToString(@"X2"),
                            data.DataSize.ToString(@"X2"),
                            BitConverter.ToString(data.DataBytes),
                            this.m_isCAN2,
                            ModuleName.ModuleDictionary[data.SourceAddress]));
                }
                else if (data.DataID == (byte)ModuleCommand.SYSTEM_CONDITION) // =2
                {
                    this.ShowDebugMessage(
                        string.Format(@"<<{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, WarningByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                            SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                            data.SourceAddress.ToString(@"X2"),
                            data.DestinationAddress.ToString(@"X2"),
                            data.Priority.ToString(@"X2"),
                            data.DataID.ToString(@"X2"),
                            data.Command.ToString(@"X2"),
                            data.DataSize.ToString(@"X2"),
                            BitConverter.ToString(data.DataBytes),
                            this.m_isCAN2,
                            ModuleName.ModuleDictionary[data.SourceAddress]));
                }
            }

            // The device is added on both paths, so FirmwareErrorHandler also handles devices
            // whose error arrived while idle.
            if (this.m_errorModules.Contains(data.SourceAddress) == false)
            {
                this.m_errorModules.Add(data.SourceAddress);
            }

            if (raiseByEvent == true)
            {
                if (this.ExceptionRaised != null)
                {
                    // With no subscribers nothing is queued and the stored error is never cleared
                    // on this path, so the next handshake for the device finds it and throws
                    // FirmwareErrorException.
                    ThreadPool.QueueUserWorkItem(this.ExceptionRaisedThread, data);
                }
            }
            else
            {
                // The error-handled event is signalled before throwing, so threads waiting on it
                // wake even though this call ends in an exception.
                if (data.DataID == (byte)ModuleCommand.ERROR_CODES)
                {
                    this.m_handshakeUtility.WaitErrorHandledAutoResetEvent(data.SourceAddress).Set();

                    BitArray dataMask = CANUtility.ConvertToBitArray(data.DataBytes);
                    var message = string.Format(@"Received error from {0} :{1}",
                        ModuleName.ModuleDictionary[data.SourceAddress], BitConverter.ToString(data.DataBytes));

                    Logger.Instance.LogData(new LogData()
                    {
                        Area = LogArea.System,
                        Class = LogDataType.Information,
                        Description = string.Format("{0} Exception raised by module {1}:[{2}]",
                            Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                            ModuleName.ModuleDictionary[data.SourceAddress],
                            BitConverter.ToString(data.DataBytes))
                    });

                    // The stored error is cleared before throwing, so a retry of the same command
                    // does not trip over the error that was just reported.
                    this.m_handshakeUtility.ClearSystemError(data.SourceAddress);

                    throw new FirmwareErrorException(ModuleName.ModuleDictionary[data.SourceAddress], message, dataMask, data.DataBytes);
                }
                else if (data.DataID == (byte)ModuleCommand.SYSTEM_CONDITION)
                {
                    BitArray dataMask = CANUtility.ConvertToBitArray(data.DataBytes.Take(data.DataSize).ToArray());
                    var message = string.Format(@"Received warning from {0} :{1}",
                            ModuleName.ModuleDictionary[data.SourceAddress], BitConverter.ToString(data.DataBytes));

                    Logger.Instance.LogData(new LogData()
                    {
                        Area = LogArea.System,
                        Class = LogDataType.Information,
                        Description = string.Format("{0} Warning raised by module {1}:[{2}]",
                            Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                            ModuleName.ModuleDictionary[data.SourceAddress],
                            BitConverter.ToString(data.DataBytes))
                    });

                    this.m_handshakeUtility.ClearSystemError(data.SourceAddress);
                    throw new FirmwareWarningException(ModuleName.ModuleDictionary[data.SourceAddress], message, dataMask, data.DataBytes);
                }
                else
                {
                    throw ErrorResources.GetSystemException(@"Received undefined message from firmware :{0}",
                        BitConverter.ToString(data.DataBytes));
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The stored error is cleared before listeners run, so a
        /// repeat of the same frame after this point is raised again. Exceptions from logging or
        /// listeners are caught and written only to the debug output.
        /// </summary>
        private void ExceptionRaisedThread(object data)
        {
            try
            {
                CANData response = (CANData)data;

                Logger.Instance.LogData(new LogData()
                {
                    Area = LogArea.System,
                    Class = LogDataType.Information,
                    Description = string.Format("{0} Exception raised by idle module {1}:[{2}]",
                        Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"),
                        ModuleName.ModuleDictionary[response.SourceAddress],
                        BitConverter.ToString(response.DataBytes))
                });

                this.m_handshakeUtility.ClearSystemError(response.SourceAddress);

                if (this.ExceptionRaised != null)
                {
                    this.ExceptionRaised(this, new CANDataReceivedEventArgs(response));
                }
            }
            catch (Exception ex)
            {
                this.ShowDebugMessage(string.Format(@"{0}, {1}", SystemDateTime.Now.ToString(@"hh:mm:ss.ffff tt"), ex.ToString()));
            }
        }

        #endregion Private Methods

        #region Public methods

        /// <summary>
        /// Wakes and stops every pending wait, clears the stop flag and the completion-wait flag
        /// for each failed device, and resets communication once more. The result is false only
        /// when one of those per-device steps threw.
        /// </summary>
        public override bool Abort()
        {
            bool result = true;
            UserStopDiagnosticOperation();
            foreach (byte device in m_errorModules)
            {
                try
                {
                    // The stop flag set by UserStopDiagnosticOperation is cleared here so the next
                    // command after the abort is not rejected.
                    this.IsUserStopDiagnosticOperation = false;
                    this.m_handshakeUtility.SetWaitComplete(device, false);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogData(new LogData()
                    {
                        Class = LogDataType.Problem,
                        Description = string.Format("Failed to Abort : {0} - {1}", ModuleName.ModuleDictionary[device], ex.Message),
                        Operation = this.CurrentOperationID,
                        Process = this.CurrentProcessName
                    });

                    result = false;

                    base.ShowDebugMessage2(string.Format("Failed to Abort : {0} - {1}", ModuleName.ModuleDictionary[device], ex.ToString()));
                }
            }
            // Runs even when a per-device step failed, so queues and events start empty for the
            // next command.
            ResetCommunication();
            return result;
        }

        /// <summary>
        /// Only a subclass override can run an operation; the base class rejects every call.
        /// </summary>
        protected override void Execute(Operation operation)
        {
            throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
        }

        #endregion Public methods
    }
}
