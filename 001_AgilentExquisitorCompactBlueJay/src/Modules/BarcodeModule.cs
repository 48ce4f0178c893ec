/*
 * Drives the deck camera over the CAN bus. It reads barcodes, runs camera jobs, reads a
 * temperature and humidity sensor, and performs the vision-based auto-teach and calibration
 * routines that locate deck stations for the gantry. Barcode and camera methods send one command
 * per call through CommandHandshake, and long replies are read in eight-byte chunks that are
 * joined and trimmed to a reported length. The auto-teach routines are state machines: they move
 * the gantry, run a camera job, turn pixel offsets into motor steps through a fitted formula kept
 * in gantry EEPROM, and report progress through three Action callbacks. Z heights come from
 * hard-stop probing under motor current limits. Shared fields carry results from one routine to
 * the next, such as the tip-box areas taught without tips and the shift flag that verification
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using Agilent.Common.Compact;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;


namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// Camera module bound to the barcode CAN address. It keeps the gantry and pipette modules it
    /// is given and uses them for every move, tuning write, EEPROM access and tip pick-up. Nearly
    /// every auto-teach method therefore depends on a non-null gantry with a loaded calibration.
    /// </summary>
    public class BarcodeModule : BlueJayModuleBase
    {
        /// <summary>
        /// Length of the per-sample arrays in AutoTeachDeckState. RunTeachMarkJob uses one less
        /// than this, four, as the number of corner values it parses from a camera reply.
        /// </summary>
        private const int DATA_XY_ARRAY_SIZE = 5;
        /// <summary>
        /// Number of passing camera runs AutoTeachDeckState needs before it stores a teach point.
        /// When this count is reached, the last correction is dropped.
        /// </summary>
        private const int TEACH_SUCCESS_COUNT = 2;
        /// <summary>
        /// Number of failed camera runs after which AutoTeachDeckState ends without storing
        /// anything.
        /// </summary>
        private const int TEACH_FAIL_COUNT = 5;
        /// <summary>
        /// Cap on successful camera runs in AutoTeachDeckState, counting both passing and failing
        /// comparisons. Reaching it stores the point even when fewer than two runs passed, and the
        /// last half-step correction is kept.
        /// </summary>
        private const int SUCCESS_COUNT = 5;
        /// <summary>
        /// Lowest best tip-mid score that TipEndPixelDetectionState accepts after its first five
        /// runs for a tip. A lower best score leads to more runs.
        /// </summary>
        private const int TIP_SCORE_THRESHOLD = 70;
        /// <summary>
        /// Upper bound on camera runs per tip in TipEndPixelDetectionState.
        /// ProcessTipPatternMatchJob also uses it as the minimum field count of a tip reply, which
        /// needs fields 0 to 9.
        /// </summary>
        private const int TIP_TRIAL_MAX_COUNTS = 10;
        /// <summary>
        /// Number of counted failures in BuildFormulaUsingCalibrationPlateState before it decides
        /// whether to store or fail. The failure of the very first run is not counted.
        /// </summary>
        private const int BUILD_FORMULA_MAX_COUNTS = 20;
        /// <summary>
        /// CheckIfCalibrated compares each stored teach-point X against this value. A single match
        /// makes the deck count as uncalibrated.
        /// </summary>
        private const UInt32 AUTOTEACH_EEPROM_DEFAULT_VALUE = 2779096485;

        /// <summary>
        /// Number of tips averaged in manual mode. There is no pick-up step, so one tip is imaged.
        /// </summary>
        private const int MANUAL_TIP_MAX_NUMBER = 1;
        /// <summary>
        /// Number of tips picked up, imaged and averaged in automatic mode, taken in turn from
        /// TipBox3.
        /// </summary>
        private const int AUTOMATIC_TIP_MAX_NUMBER = 3;

        /// <summary>
        /// Number of passes in RetrieveBarcodeExWithGantryMotion. The second pass sweeps the same
        /// span in the reverse direction.
        /// </summary>
        private const UInt32 BARCODE_RETRY_SCAN_COUNTS = 2;

        /// <summary>
        /// Byte offset of the humidity float in a sensor reply. The temperature float starts at
        /// offset 0, so a reply needs at least eight bytes.
        /// </summary>
        private const byte THS_HUMIDITY_VALUE_START_INDEX = 4;
        private const byte THS_TEMPERATURE_VALUE_START_INDEX = 0;
        /// <summary>
        /// Second argument byte sent with the sensor reset and stop commands. It fills the slot
        /// where StartTHSBroadcast sends its period in seconds.
        /// </summary>
        private const byte THS_NO_BROADCAST = 0;

        /// <summary>
        /// Gantry used for all motion, motor tuning and EEPROM reads and writes. The public
        /// auto-teach entry points throw if it is null.
        /// </summary>
        private GantryXYZModule m_gantry;
        /// <summary>
        /// Pipette used only by tip detection, to pick up tips from TipBox3 and drop them at the
        /// tips waste.
        /// </summary>
        private PipetteModule m_pipette;
        /// <summary>
        /// Result of the last VerifyTeachPoints call. AutoTeachDeckXYZ clears it at the start and
        /// skips the remaining tip boxes once a verify finds a box out of tolerance. Teach mode
        /// never sets it, so in teach mode all tip boxes run.
        /// </summary>
        private bool m_isShifted = false;
        /// <summary>
        /// Threads of one motion-scan pass, created anew for each pass. The scan thread starts the
        /// gantry thread itself, so the sweep begins just before the scan command is sent.
        /// </summary>
        private Thread m_scanThread;
        private Thread m_moveGantryThread;
        /// <summary>
        /// Fast-period tuning of the sweep axis, read before a motion scan so every exit path can
        /// write it back.
        /// </summary>
        private UInt32 m_defaultMotorSpeed;
        /// <summary>
        /// Fast-period tuning used during a sweep. RetrieveBarcodeAt copies it from the matched
        /// retry station entry before the threads start.
        /// </summary>
        private UInt32 m_customMotorSpeed;
        /// <summary>
        /// Barcode length, written on the scan thread and read only after both threads are joined.
        /// Zero means no barcode was read on that pass.
        /// </summary>
        private int m_barcodelength;
        /// <summary>
        /// Axis of the retry sweep: true for Y, false for Z. It comes from the retry station entry
        /// and is read by the speed helpers and by MoveGantryAction on the gantry thread.
        /// </summary>
        private bool m_isAlongYAxis = false;
        /// <summary>
        /// Tip-box areas filled by AutoTeachTipBoxXYZWithoutTips and read by
        /// AutoTeachTipBoxXYZWithTips, so the without-tips call must run first on this instance. An
        /// area whose X and Y are both zero marks a teach that never stored a point.
        /// </summary>
        private TeachArea m_TempTeachAreaTB3WithoutTips = new TeachArea();
        private TeachArea m_TempTeachAreaTB2WithoutTips = new TeachArea();
        private TeachArea m_TempTeachAreaTB2WithTips = new TeachArea();

        #region [properties]
        /// <summary>
        /// Host callbacks. Each On... method below invokes its callback only when one is set, so
        /// with no handler the message is dropped.
        /// </summary>
        public Action<string> SaveCalibration { get; set; }
        public Action<AutoTeachUpdateData> UpdateAutoTeachData { get; set; }
        public Action<CalibrationUpdateData> UpdateCalibrationData { get; set; }
        #endregion

        #region constructor

        /// <summary>
        /// Registers the module at the barcode CAN address and keeps the gantry and pipette
        /// references. Retry starts at 0.
        /// </summary>
        public BarcodeModule(ICANCommunication communication, GantryXYZModule gantry, PipetteModule pipette)
            : base(communication, new byte[] { (byte)CanBusAddress.Barcode })
		{
            m_name = "BARCODE";
            m_imagePath = "Images.BulkReservoirModule_20x20.png";
            m_gantry = gantry;
            m_pipette = pipette;
            Retry = 0;
		}
        #endregion

        #region Properties

        public Configuration Configuration { get; set; }

        /// <summary>
        /// Returns the gantry's auto-teach data after checks in a fixed order: the gantry exists, a
        /// calibration is loaded, the layout version is not the 9999999 value, the layout version
        /// is not negative, and the info is not null. The first failed check throws. Every use of
        /// this property in the class runs the checks again, so any auto-teach step can throw here.
        /// The setter writes straight to the gantry without checks.
        /// </summary>
        public AutoTeachingInfo AutoTeachingInfo
        {
            get
            {
                if (m_gantry == null)
                {
                    throw ErrorResources.GetSystemException("No Gantry module found in barcode module.");
                }
                else if (m_gantry.Calibration == null)
                {
                    throw ErrorResources.GetSystemException("No calibration file is loaded.");
                }
                else if (m_gantry.Calibration.LayoutVersion == 9999999)
                {
                    throw ErrorResources.GetSystemException("Fail to get layout version from instrument");
                }
                else if (m_gantry.Calibration.LayoutVersion < 0)
                {
                    throw ErrorResources.GetSystemException("Fail to get teaching info for this layout.");
                }
                else if (m_gantry.AutoTeachingInfo == null)
                {
                    throw ErrorResources.GetSystemException("Fail to get teaching info for this layout.");
                }
                else
                {
                    return m_gantry.AutoTeachingInfo;
                }
            }
            set { m_gantry.AutoTeachingInfo = value; }
        }

        public UInt32 Retry { get; set; }

        #endregion

        #region [public methods]
        /// <summary>
        /// This module has no motion dimensions, so any request for a resolution throws.
        /// </summary>
        public override double GetDimensionResolution(ModuleDimension dimension)
        {
            throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
        }

        /// <summary>
        /// Abort flag polled by every auto-teach loop and between the steps of the teach routines.
        /// ResetCommunication sets it back to false, and CameraErrorHandler calls
        /// ResetCommunication, so camera error recovery clears it too.
        /// </summary>
        public bool IsUserAbortAutoTeach
        {
            get;
            set;
        }

        /// <summary>
        /// The empty override replaces the base Initialize, so no base start-up sequence runs for
        /// this module.
        /// </summary>
        public override void Initialize()
        {
            //Empty Function - Hiding the base class initialize
        }

        /// <summary>
        /// Stops the running diagnostic operation through the base class and always reports
        /// success.
        /// </summary>
        public override bool Abort()
        {
            this.UserStopDiagnosticOperation();
            return true;
        }

        /// <summary>
        /// Every firmware error reported for this module, whatever the device ID, goes through the
        /// camera recovery sequence.
        /// </summary>
        public override void FirmwareErrorHandler(byte deviceID)
        {
            this.CameraErrorHandler();
        }

        /// <summary>
        /// Recovery runs in a fixed order. The communication reset comes first so the later
        /// debug-page reads and the re-init command can get through. The debug dump records the
        /// camera's state before CAM_NEW_INIT starts it again.
        /// </summary>
        public void CameraErrorHandler()
        {
            this.ResetCommunication();
            this.RetrieveCameraDebugData();
            this.BarcodeNewInit();
        }

        #endregion

        #region [protect methods]

        /// <summary>
        /// Operations run through the named methods, not through Execute, which always throws.
        /// </summary>
        protected override void Execute()
        {
            throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
        }

        /// <summary>
        /// Calibration for this module is not kept in EEPROM. Both overrides only set their success
        /// flags and return true.
        /// </summary>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate) { this.m_isUpdateCalibrationFromEepromSuccess = true; return m_isUpdateCalibrationFromEepromSuccess; }
        public override bool WriteCalibrationToEeprom() { this.m_isWriteCalibrationToEepromSuccess = true; return m_isWriteCalibrationToEepromSuccess; }

        /// <summary>
        /// Clears the user abort flag before the base reset, so auto-teach routines started after a
        /// reset do not stop at their first abort check.
        /// </summary>
        public override void ResetCommunication()
        {
            this.IsUserAbortAutoTeach = false;
            base.ResetCommunication();
        }
        #endregion


        #region [Barcode Reader]

        /// <summary>
        /// Sends CAM_NEW_INIT with no arguments to restart the camera. CameraErrorHandler and
        /// ProcessException call it after errors.
        /// </summary>
        public void BarcodeNewInit()
        {
            this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_NEW_INIT, WaveDevice.Command.SETVAR);
        }


        /// <summary>
        /// The offset is sent as one byte, so only offsets 0 to 255 can be addressed. The reply
        /// bytes are returned exactly as received.
        /// </summary>
        public byte[] BarcodeGetResponse(int offset)
        {
            byte[] args = new byte[1] { (byte)offset };
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, args, (byte)CameraCommand.CAM_GET_RESPONSE, WaveDevice.Command.GETVAR);
            return barcodeData.DataBytes;
        }

        /// <summary>
        /// Sends CAM_GET_RESPONSE with no offset and treats the first reply byte as the length of
        /// the version string. It then pulls eight-byte chunks with BarcodeGetEx and trims the text
        /// to that length. Example: a length of 13 reads offsets 0 and 8, gives 16 characters, and
        /// returns the first 13. A length of 0 skips the loop and returns an empty string.
        /// </summary>
        public string BarcodeGetDecoderVersion()
        {
            int index = 0;
            int dataLength = 0;
            StringBuilder builder = new StringBuilder();

            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_GET_RESPONSE, WaveDevice.Command.GETVAR);
            byte[] length = barcodeData.DataBytes;
            dataLength = length[0];

            for (index = 0; index < dataLength; index += 8)
            {
                builder.Append(this.ConvertBytesToString(this.BarcodeGetEx(index)));
            }

            return builder.ToString().Substring(0, dataLength);
        }
        /// <summary>
        /// Body of the scan thread. It starts the gantry thread first so the motion overlaps the
        /// scan, then blocks in BarcodeScanEx. Any exception is logged and handed back through the
        /// out parameter, which writes the caller's captured local, so nothing escapes the thread.
        /// </summary>
        private void ScanAction(BarcodeStationEnum station, out Exception exScanAction)
        {
            try
            {
                exScanAction = null;
                m_moveGantryThread.Start();
                m_barcodelength = BarcodeScanEx(station);
            }
            catch(Exception ex)
            {
                Logger.Instance.Log(new LogData { Description = String.Format("Receive exception during barcode scan {0}", ex), Class = LogDataType.Debug });
                exScanAction = ex;
            }
        }

        /// <summary>
        /// Body of the gantry thread: one move to the end point on the sweep axis only. The finally
        /// block restores the default fast period as soon as the sweep ends, so the custom speed
        /// does not outlast the move even when the move throws.
        /// </summary>
        private void MoveGantryAction(int finalZEndLocation, int finalYEndLocation, out Exception exGantryAction)
        {
            try
            {
                exGantryAction = null;
                if(m_isAlongYAxis)
                {
                    m_gantry.Goto(Dimension.Y, finalYEndLocation);
                }
                else
                {
                    m_gantry.Goto(Dimension.Z, finalZEndLocation);
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Log(new LogData { Description = String.Format("Receive exception during moving gantry motor {0}", ex), Class = LogDataType.Debug });
                exGantryAction = ex;
            }
            finally
            {
                RestoreDefaultMotorMaxSpeed();
            }
        }

        /// <summary>
        /// Saves the sweep axis's current fast-period tuning, read as a 32-bit value from the first
        /// four reply bytes, so RestoreDefaultMotorMaxSpeed can put it back. It must run after
        /// m_isAlongYAxis is set and before SetCustomMotorMaxSpeed; otherwise the wrong axis or the
        /// custom value would be saved.
        /// </summary>
        private void ReadDefaultMotorMaxSpeed()
        {
            if (m_isAlongYAxis)
            {
                m_defaultMotorSpeed = BitConverter.ToUInt32(m_gantry.ReadTuning((byte)CanBusAddress.YAxis, (byte)GeniusWaveTuning.WAVE_YMotorFastPeriod), 0);
            }
            else
            {
                m_defaultMotorSpeed = BitConverter.ToUInt32(m_gantry.ReadTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_ZMotorFastPeriod), 0);
            }
            Logger.Instance.LogData(new LogData { Description = string.Format("Read default motor speed =  {0}", m_defaultMotorSpeed), Class = LogDataType.Debug });
        }

        /// <summary>
        /// Writes m_customMotorSpeed as the fast period of the sweep axis. The next Goto on that
        /// axis runs with it.
        /// </summary>
        private void SetCustomMotorMaxSpeed()
        {
            if (m_isAlongYAxis)
            {
                m_gantry.SetTuning((byte)CanBusAddress.YAxis, (byte)GeniusWaveTuning.WAVE_YMotorFastPeriod, m_customMotorSpeed);
            }
            else
            {
                m_gantry.SetTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_ZMotorFastPeriod, m_customMotorSpeed);
            }
            Logger.Instance.LogData(new LogData { Description = string.Format("Set Custom Motor Speed =  {0}", m_customMotorSpeed), Class = LogDataType.Debug });
        }

        /// <summary>
        /// Writes back the value saved by ReadDefaultMotorMaxSpeed. Several exit paths call it, and
        /// each repeated call writes the same value again.
        /// </summary>
        private void RestoreDefaultMotorMaxSpeed()
        {
            if (m_isAlongYAxis)
            {
                m_gantry.SetTuning((byte)CanBusAddress.YAxis, (byte)GeniusWaveTuning.WAVE_YMotorFastPeriod, m_defaultMotorSpeed);
            }
            else
            {
                m_gantry.SetTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_ZMotorFastPeriod, m_defaultMotorSpeed);
            }
        }
        /// <summary>
        /// Scans while the gantry sweeps one axis, for up to two passes. Each pass moves Y and then
        /// Z to the start point, applies the custom speed, and runs the scan and gantry threads
        /// together. A gantry error always throws. A scan error throws only on the second pass, so
        /// the first pass may fail without an exception and be retried. A non-zero length ends the
        /// loop; otherwise the start and end of the sweep axis are swapped, so the second pass runs
        /// back the other way. If both passes read nothing, the result is an empty string.
        /// </summary>
        public string RetrieveBarcodeExWithGantryMotion(BarcodeStationEnum station, int finalZLocation, int finalZEndLocation, int finalYLocation, int finalYEndLocation)
        {
            StringBuilder builder = new StringBuilder();
            
            try
            {
                int index = 0;
                m_barcodelength = 0;
                UInt32 retryCount = 0;
                int tempLocation = 0;
                Exception exScanAction = null;
                Exception exGantryAction = null;
                
                // Read once, before any pass, so every restore writes back the original speed and
                // not the custom one.
                ReadDefaultMotorMaxSpeed();    
        
                while(retryCount < BARCODE_RETRY_SCAN_COUNTS)
                {
                    // Y moves first through SafeGoto, then Z, so each pass begins at its start
                    // point regardless of where the previous sweep stopped.
                    m_gantry.SafeGoto(Dimension.Y, finalYLocation);
                    m_gantry.Goto(Dimension.Z, finalZLocation);    
                    SetCustomMotorMaxSpeed();
                
                    // The lambdas capture the two exception locals, and the out parameters write
                    // to them directly. Joining both threads below makes their values final before
                    // they are read.
                    m_scanThread = new Thread(() => ScanAction(station, out exScanAction));
                    m_moveGantryThread = new Thread(() => MoveGantryAction(finalZEndLocation, finalYEndLocation,out exGantryAction));
                    m_scanThread.Start();
                    // The scan thread starts the gantry thread, so both Joins are needed: the
                    // first waits for the scan reply and the second waits for the sweep to finish.
                    m_scanThread.Join();
                    m_moveGantryThread.Join();

                    Logger.Instance.LogData(new LogData { Description = string.Format("Scanning barcode at {0}", station), Class = LogDataType.Debug });
                    if(exGantryAction != null)
                    {                       
                        throw exGantryAction;
                    }
                    // retryCount is 0 on the first pass, so a first-pass scan error falls through
                    // to the length check and on to the reverse pass.
                    if(exScanAction != null && retryCount != 0)
                    {
                        throw exScanAction;
                    }
                    if( m_barcodelength > 0)
                    {
                        break;
                    }

                    // The default speed is restored before the swap, so the next pass's moves to
                    // its start point run at normal speed. SetCustomMotorMaxSpeed applies the
                    // custom speed again just before the next sweep.
                    RestoreDefaultMotorMaxSpeed();
                    // Swapping makes the next pass start where this one ended. Example: a Z sweep
                    // from 1000 to 1400 becomes 1400 to 1000. The fixed axis is not changed.
                    if(m_isAlongYAxis)
                    {
                        tempLocation = finalYLocation;
                        finalYLocation = finalYEndLocation;
                        finalYEndLocation = tempLocation;
                    }
                    else
                    {
                        tempLocation = finalZLocation;
                        finalZLocation = finalZEndLocation;
                        finalZEndLocation = tempLocation;
                    }
                    
                    retryCount ++;
                }

                Logger.Instance.LogData(new LogData { Description = string.Format("Length {0} detected", m_barcodelength), Class = LogDataType.Debug });
                // Reads the barcode in eight-byte chunks, as RetrieveBarcodeEx does. With a length
                // of 0 the loop is skipped.
                for (index = 0; index < m_barcodelength; index += 8)
                {
                    builder.Append(this.ConvertBytesToString(this.BarcodeGetEx(index)));
                }
            }
            finally
            {
                // Runs on both success and failure, so the axis never keeps the custom speed after
                // this method returns.
                RestoreDefaultMotorMaxSpeed();
            }

            // Substring removes the padding of the last eight-byte chunk. Example: a length of 10
            // reads two chunks, 16 characters, and keeps 10.
            return builder.ToString().Substring(0, m_barcodelength);
        }
        /// <summary>
        /// Static scan: the gantry must already be at the scan point. BarcodeScanEx returns the
        /// length, then eight-byte chunks from offsets 0, 8, 16 and so on are joined and trimmed to
        /// that length.
        /// </summary>
        public string RetrieveBarcodeEx(BarcodeStationEnum station)
        {         
            int index = 0;

            Logger.Instance.LogData(new LogData { Description = string.Format("Scanning barcode at {0}", station), Class = LogDataType.Debug });
            int length = this.BarcodeScanEx(station);
            Logger.Instance.LogData(new LogData { Description = string.Format("Length {0} detected", length), Class = LogDataType.Debug });
            StringBuilder builder = new StringBuilder();
            for (index = 0; index < length; index += 8)
            {
                builder.Append(this.ConvertBytesToString(this.BarcodeGetEx(index)));
            }

            return builder.ToString().Substring(0, length);
        }

        /// <summary>
        /// Convenience overloads. Z returns home by default, the column defaults to 0, and the row
        /// defaults to an empty string, which only matches configuration entries whose Row is also
        /// empty.
        /// </summary>
        public string RetrieveBarcodeAt(DeckStation location)
        {
            return this.RetrieveBarcodeAt(location, true);
        }

        public string RetrieveBarcodeAt(DeckStation location, bool returnZToHome)
        {
            return this.RetrieveBarcodeAt(location, returnZToHome, 0);
        }

        public string RetrieveBarcodeAt(DeckStation location, bool returnZToHome, Int32 column)
        {
            return this.RetrieveBarcodeAt(location, returnZToHome, column, string.Empty);
        }

        /// <summary>
        /// Maps a deck station, column and row to the first configured barcode station with the
        /// same labware ID, column and row. The row comparison is exact and case-sensitive. If
        /// nothing matches, the station stays Unknown and the next overload throws.
        /// </summary>
        public string RetrieveBarcodeAt(DeckStation location, bool returnZToHome, Int32 column, string row)
        {
            int labwareid_int = (int)location;
            BarcodeStationEnum station = BarcodeStationEnum.Unknown;
            foreach (BarcodeStation stationInfo in this.Configuration.BarcodeInfo)
            {
                if ((labwareid_int == stationInfo.LabwareID) && (column == stationInfo.Column) && (row == stationInfo.Row))
                {
                    station = stationInfo.Location;
                    break;
                }
            }

            return this.RetrieveBarcodeAt(station, returnZToHome);
        }

        /// <summary>
        /// Computes the scan point in motor steps from the configured barcode position and the
        /// station's teach area, moves there, and reads the barcode. Each axis value is the
        /// configured offset times that axis's resolution plus the teach-area home. Example:
        /// BarcodeX 12.5 with XResolution 80 and HomeX 20000 gives 21000. A retry location yields a
        /// sweep start and end on one axis instead of a single point.
        /// </summary>
        public string RetrieveBarcodeAt(BarcodeStationEnum location, bool returnZToHome)
        {
            if (location == BarcodeStationEnum.Unknown)
            {
                throw ErrorResources.GetSystemException("Unable to perform operation because invalid labware at station {0}", location);
            }
            
            string barcode = string.Empty;
            double xResolution = this.Calibration.GantryCalibration.XResolution;
            double yResolution = this.Calibration.GantryCalibration.YResolution;
            double zResolution = this.Calibration.GantryCalibration.ZResolution;
            int x_convert = 0;
            int y_convert = 0;
            int z_convert = 0;
            int y_final_yz_end_distance = 0;
            int z_final_yz_end_distance = 0;
            bool isRetryBarcode = false;
            // Read before any move, so the code below can decide whether Z must change before the
            // XY travel.
            int gantryZCurrentPosition = m_gantry.GetCurrentAxisLocation(Dimension.Z);
 
            // Configuration entries are checked in order. A match on Location gives a static scan
            // point, and a match on RetryLocation gives a sweep. For the thermal cycler lid, tip
            // touch and lid-retry cases, break leaves the station loop at once. In the other
            // cases, break only leaves the deck search, and later entries are still checked.
            foreach (BarcodeStation stationInfo in this.Configuration.BarcodeInfo)
            {
                TeachArea area = null;
                if (stationInfo.Location == location)
                {
                    // The lid is positioned from the thermal cycler's teach area, not from a deck
                    // entry with the station's labware ID.
                    if (stationInfo.Location == BarcodeStationEnum.ThermalCyclerLid)
                    {
                        area = PlateUtility.GetTeachArea(DeckStation.ThermalCycler, this.Calibration);
                        x_convert = Convert.ToInt32((stationInfo.BarcodeX * xResolution) + area.HomeX);
                        y_convert = Convert.ToInt32((stationInfo.BarcodeY * yResolution) + area.HomeY);
                        z_convert = Convert.ToInt32((stationInfo.BarcodeZ * zResolution) + area.DistanceFromHomeZ);
                        isRetryBarcode = false;
                        break;
                    }
                    else if (stationInfo.Location == BarcodeStationEnum.TipTouch)
                    {
                        area = PlateUtility.GetTeachArea(DeckStation.LiquidWaste, this.Calibration);
                        x_convert = Convert.ToInt32((stationInfo.BarcodeX * xResolution) + area.HomeX);
                        y_convert = Convert.ToInt32((stationInfo.BarcodeY * yResolution) + area.HomeY);
                        z_convert = Convert.ToInt32((stationInfo.BarcodeZ * zResolution) + area.DistanceFromHomeZ);
                        isRetryBarcode = false;
                        break;
                    }
                    else
                    {
                        // Finds the calibration teach area whose ID equals the station's labware
                        // ID. If none matches, the three targets stay 0.
                        foreach (Deck deckInfo in this.Calibration.TeachArea)
                        {
                            if (deckInfo.ID == stationInfo.LabwareID)
                            {
                                area = (TeachArea)deckInfo;
                                x_convert = Convert.ToInt32((stationInfo.BarcodeX * xResolution) + area.HomeX);
                                y_convert = Convert.ToInt32((stationInfo.BarcodeY * yResolution) + area.HomeY);
                                z_convert = Convert.ToInt32((stationInfo.BarcodeZ * zResolution) + area.DistanceFromHomeZ);
                                isRetryBarcode = false;
                                break;
                            }
                        }
                    }
                    // Skips the retry test for this entry, and the search goes on with the next
                    // entry.
                    continue;
                }
                else if (stationInfo.RetryLocation == location)
                {
                    // The sweep axis and speed come from the retry entry. They are stored in
                    // fields because the speed helpers and the gantry thread read them.
                    m_isAlongYAxis = stationInfo.IsRetryAtYAxis;
                    m_customMotorSpeed = stationInfo.RetryScanMotorSpeed;
                    if (stationInfo.RetryLocation == BarcodeStationEnum.ThermalCyclerLid_Retry)
                    {
                        area = PlateUtility.GetTeachArea(DeckStation.ThermalCycler, this.Calibration);
                        x_convert = Convert.ToInt32((stationInfo.RetryBarcodeX * xResolution) + area.HomeX);
                        // The sweep runs from RetryStartOffset before the configured Y to
                        // RetryEndOffset after it. Example: Y 50, start offset 2, end offset 3,
                        // YResolution 100 and HomeY 1000 give a start of 5800 and an end of 6300.
                        y_convert = Convert.ToInt32(((stationInfo.RetryBarcodeY - stationInfo.RetryStartOffset) * yResolution) + area.HomeY);
                        y_final_yz_end_distance = Convert.ToInt32(((stationInfo.RetryBarcodeY + stationInfo.RetryEndOffset) * yResolution) + area.HomeY);
                        z_convert = Convert.ToInt32((stationInfo.RetryBarcodeZ * zResolution) + area.DistanceFromHomeZ);
                        isRetryBarcode = true;
                        break;
                    }
                    else
                    {
                        foreach (Deck deckInfo in this.Calibration.TeachArea)
                        {
                            if (deckInfo.ID == stationInfo.LabwareID)
                            {
                                area = (TeachArea)deckInfo;
                                x_convert = Convert.ToInt32((stationInfo.RetryBarcodeX * xResolution) + area.HomeX);
                                // Only the sweep axis gets different start and end values. The
                                // fixed axis gets the same value for both.
                                if (m_isAlongYAxis)
                                {
                                    y_convert = Convert.ToInt32(((stationInfo.RetryBarcodeY - stationInfo.RetryStartOffset) * yResolution) + area.HomeY);
                                    y_final_yz_end_distance = Convert.ToInt32(((stationInfo.RetryBarcodeY + stationInfo.RetryEndOffset) * yResolution) + area.HomeY);
                                    z_convert = Convert.ToInt32((stationInfo.RetryBarcodeZ * zResolution) + area.DistanceFromHomeZ);
                                    z_final_yz_end_distance = Convert.ToInt32((stationInfo.RetryBarcodeZ * zResolution) + area.DistanceFromHomeZ);
                                }
                                else
                                {
                                    y_convert = Convert.ToInt32((stationInfo.RetryBarcodeY * yResolution) + area.HomeY);
                                    y_final_yz_end_distance = Convert.ToInt32((stationInfo.RetryBarcodeY * yResolution) + area.HomeY);
                                    z_convert = Convert.ToInt32(((stationInfo.RetryBarcodeZ - stationInfo.RetryStartOffset) * zResolution) + area.DistanceFromHomeZ);
                                    z_final_yz_end_distance = Convert.ToInt32(((stationInfo.RetryBarcodeZ + stationInfo.RetryEndOffset) * zResolution) + area.DistanceFromHomeZ);
                                }
                                isRetryBarcode = true;
                                break;
                            }
                        }
                    }
                    Logger.Instance.LogData(new LogData { Description = string.Format("Deck = {0} , IsRetryAtYAxis = {1} , m_customMotorSpeed =  {2}, Y start = {3}, Y end = {4}, Z start = {5}, Z end = {6}", stationInfo.RetryLocation, stationInfo.IsRetryAtYAxis, m_customMotorSpeed, y_convert, y_final_yz_end_distance, z_convert, z_final_yz_end_distance), Class = LogDataType.Debug });
                }
            }

            // Z moves first, before any XY travel, only when the current Z reading is greater than
            // the scan Z. Otherwise Z is set after the XY move.
            if(gantryZCurrentPosition > z_convert)
            {
                m_gantry.Goto(Dimension.Z, z_convert);
            }

            try
            {
                // The sweep is used only for retry stations on layout version 16 or later. A retry
                // station on an older layout falls through to a static scan at the sweep's start
                // point.
                if (isRetryBarcode && Calibration.LayoutVersion >= 16)
                {
                    // Only X is set here. RetrieveBarcodeExWithGantryMotion moves Y and Z to the
                    // start of each pass itself.
                    m_gantry.SafeGoto(Dimension.X, x_convert);
                    barcode = this.RetrieveBarcodeExWithGantryMotion(location, z_convert, z_final_yz_end_distance, y_convert, y_final_yz_end_distance);
                }
                else
                {
                    m_gantry.SafeGoto(x_convert, y_convert);
                    m_gantry.Goto(Dimension.Z, z_convert);
                    barcode = this.RetrieveBarcodeEx(location);
                }
            }
            catch (Exception ex)
            {
                // Recovery before the rethrow: reset the link, dump the camera debug pages, then
                // re-init the camera unless the only problem is the single no-data warning. The
                // finally block still sends Z home afterwards when that was requested.
                this.ResetCommunication();
                this.RetrieveCameraDebugData();
                this.ProcessException(ex);
                throw ex;
            }
            finally
            {
                // Runs even when the scan failed, so a caller that asked for Z home gets it unless
                // the Z move itself throws.
                if (returnZToHome)
                {
                    m_gantry.Goto(Dimension.Z, 0);
                }
            }

            return barcode;
        }

        /// <summary>
        /// Unwraps an AbortOperationException to its inner exception, then re-inits the camera in
        /// every case except one: a firmware warning whose handling list has exactly one entry,
        /// named STAT_NO_DATA. That warning alone leaves the camera as it is. A list that holds it
        /// together with other entries still causes a re-init.
        /// </summary>
        private void ProcessException(Exception ex)
        {
            Exception exception;
            if (ex is Infrastructure.RetryManager.AbortOperationException)
            {
                exception = ex.InnerException;
            }
            else
            {
                exception = ex;
            }

            if (exception is FirmwareWarningException)
            {
                FirmwareWarningException warningException = (FirmwareWarningException)exception;
                List<ErrorHandlingData> errorHandlingList = ErrorLibrary.Instance.GetWarningHandling(warningException.ModuleName, warningException.ErrorBits);
                if ((errorHandlingList != null) && (errorHandlingList.Count > 0))
                {
                    bool isRfidMissing = (errorHandlingList.Count == 1) && errorHandlingList.Any(delegate(ErrorHandlingData d) { return d.Name == "STAT_NO_DATA"; });
                    // Do not reset when it is only RFID missing
                    if (isRfidMissing)
                    {
                        return;
                    }
                }
            }
            this.BarcodeNewInit();
        }


        /// <summary>
        /// Decodes every byte as ASCII into a string of the same length, with bytes above 127
        /// becoming '?'. Trailing zero bytes are kept, which is why callers trim the joined text to
        /// a known length.
        /// </summary>
        public string ConvertBytesToString(byte[] dataBytes)
        {
            Encoding asciiEncoding = Encoding.ASCII;
            char[] chars = new char[asciiEncoding.GetCharCount(dataBytes, 0, dataBytes.Length)];
            asciiEncoding.GetChars(dataBytes, 0, dataBytes.Length, chars, 0);

            string text = new string(chars);
            return text;
        }

        /// <summary>
        /// Sends the option as a single argument byte and returns the first reply byte, which
        /// callers treat as the barcode length, so lengths range from 0 to 255.
        /// </summary>
        public int BarcodeScanEx(ScanExEnum option)
        {
            byte[] args = new byte[1] { (byte)option };
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, args, (byte)CameraCommand.CAM_SCAN_EX, WaveDevice.Command.SETVAR);
            return barcodeData.DataBytes[0];
        }

        /// <summary>
        /// Sends a four-byte argument whose first byte is the station code and whose other bytes
        /// are zero, addressed to the device ID held in stationId. The first reply byte is the
        /// barcode length.
        /// </summary>
        public int BarcodeScanEx(BarcodeStationEnum station)
        {
            byte stationId = 0x03;
            byte[] args = new byte[4];
            args[0] = (byte)station;
            CANData barcodeData = this.CommandHandshake(stationId, args, (byte)CameraCommand.CAM_SCAN_EX, WaveDevice.Command.SETVAR);
            return barcodeData.DataBytes[0];
        }

        //CAM_GET_EX - Transfer dynamic length/size of barcode
        public byte[] BarcodeGetEx(int offset)
        {
            // The offset is sent as one byte, so offsets past 255 wrap; for example, 256 is sent
            // as 0. Callers step the offset by 8 and get one chunk per reply.
            byte[] args = new byte[1] { (byte)offset };
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, args, (byte)CameraCommand.CAM_GET_EX, WaveDevice.Command.GETVAR);
            return barcodeData.DataBytes;
        }

        /// <summary>
        /// Opens an extended command. The four length bytes come first, most significant first on a
        /// little-endian host, followed by the data bytes unchanged. Example: a totalLength of 300
        /// gives 00 00 01 2C before the data. The reply is not used.
        /// </summary>
        public void BarcodeCmdExFirst(int totalLength, byte[] dataByte)
        {
            List<byte> lengthListByte = new List<byte>();

            lengthListByte.AddRange(BitConverter.GetBytes(totalLength).Reverse());
            lengthListByte.AddRange(dataByte);

            byte[] args = lengthListByte.ToArray();
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, args, (byte)CameraCommand.CAM_CMD_EX_FIRST, WaveDevice.Command.GETVAR);
        }

        /// <summary>
        /// Reverses the caller's array in place before sending, so the caller's buffer stays
        /// reversed after the call; pass a copy if the original order is needed later. The reply is
        /// not used.
        /// </summary>
        public void BarcodeCmdEx(byte[] dataByte)
        {
            Array.Reverse(dataByte);
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, dataByte, (byte)CameraCommand.CAM_CMD_EX, WaveDevice.Command.GETVAR);
        }

        /// <summary>
        /// Last part of an extended command. Like BarcodeCmdEx, it reverses the caller's array in
        /// place.
        /// </summary>
        public void BarcodeCmdExLast(byte[] dataByte)
        {
            Array.Reverse(dataByte);
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, dataByte, (byte)CameraCommand.CAM_CMD_EX_LAST, WaveDevice.Command.GETVAR);
        }

        /// <summary>
        /// Sends the 16-bit offset most significant byte first on a little-endian host; for
        /// example, 8 becomes 00 08. Returns the reply chunk. RunCameraJobReturnString steps this
        /// offset by 8.
        /// </summary>
        public byte[] BarcodeGetResponseEx(short offset)
        {
            byte[] offsetByte = BitConverter.GetBytes(offset);
            Array.Reverse(offsetByte);
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, offsetByte, (byte)CameraCommand.CAM_RESPONSE_EX, WaveDevice.Command.GETVAR);
            return barcodeData.DataBytes;
        }
        #endregion


        #region [Camera System]

        /// <summary>
        /// Loads a camera job. On failure it runs the full recovery (reset, debug dump, re-init)
        /// and then rethrows, so a caller that catches the error must load the job again.
        /// </summary>
        public void CameraJobSetup(CameraJob job)
        {
            try
            {
                byte[] args = new byte[1] { (byte)job };
                this.CommandHandshake((byte)CanBusAddress.Barcode, args, (byte)CameraCommand.CAM_SETUP, WaveDevice.Command.SETVAR);
            }
            catch (Exception ex)
            {
                this.CameraErrorHandler();
                throw ex;
            }
        }

        /// <summary>
        /// Starts the loaded job. Failures recover the camera and rethrow, as in CameraJobSetup.
        /// </summary>
        public void CameraJobExecute()
        {
            try
            {
                this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_EXECUTE, WaveDevice.Command.SETVAR);
            }
            catch (Exception ex)
            {
                this.CameraErrorHandler();
                throw ex;
            }
        }

        /// <summary>
        /// Aborts the running job, with the same recover-and-rethrow handling.
        /// </summary>
        public void CameraJobAbort()
        {
            try
            {
                this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_ABORT, WaveDevice.Command.SETVAR);
            }
            catch (Exception ex)
            {
                this.CameraErrorHandler();
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first reply byte cast to CameraStatus. Values outside the enum are passed
        /// through without a check.
        /// </summary>
        public CameraStatus CameraGetStatus()
        {
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_GET_STATUS, WaveDevice.Command.GETVAR);
            return (CameraStatus)barcodeData.DataBytes[0];
        }

        /// <summary>
        /// Combines the first two reply bytes with CANUtility.MakeDword. RunCameraJobReturnString
        /// reorders the result before using it as a length.
        /// </summary>
        public int CameraGetResponseLength()
        {

            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_GET_RESPONSE_LENGTH, WaveDevice.Command.GETVAR);
            int length = CANUtility.MakeDword(barcodeData.DataBytes[0], barcodeData.DataBytes[1]);
            return length;
        }

        /// <summary>
        /// Firmware download.
        /// </summary>
        public void CameraFirmwareDownload()
        {
            try
            {
                // Same recover-and-rethrow handling as the other job commands.
                this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_FIRMWARE_DOWNLOAD, WaveDevice.Command.SETVAR);
            }
            catch (Exception ex)
            {
                this.CameraErrorHandler();
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the job commands, the image commands and the SDRAM test pass errors straight to
        /// the caller without camera recovery.
        /// </summary>
        public void CameraImageRetrieve()
        {
            this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_RETRIEVE_IMAGE, WaveDevice.Command.SETVAR);
        }

        /// <summary>
        /// The 32-bit offset is sent most significant byte first on a little-endian host; for
        /// example, 16 is sent as 00 00 00 10.
        /// </summary>
        public byte[] CameraReadImage(int offset)
        {
            byte[] offsetByte = BitConverter.GetBytes(offset);
            Array.Reverse(offsetByte);
            CANData barcodeData = this.CommandHandshake((byte)CanBusAddress.Barcode, offsetByte, (byte)CameraCommand.CAM_READ_IMAGE, WaveDevice.Command.GETVAR);
            return barcodeData.DataBytes;
        }

        /// <summary>
        /// Reads debug pages 0 to 31 and reverses the bytes of each page before ASCII decoding. The
        /// joined text is shown between blank lines through the base debug output. Every camera
        /// recovery runs this, so a recovery sends 32 page requests before its re-init.
        /// </summary>
        public void RetrieveCameraDebugData()
        {
            StringBuilder builder = new StringBuilder();
            byte[] data = new byte[8];
            builder.AppendLine();
            for (byte page = 0; page <= 31; page++)
            {
                data = CameraGetDebugPage(page);
                Array.Reverse(data);
                builder.Append(ConvertBytesToString(data));
            }
            builder.AppendLine();
            base.ShowDebugMessage2(builder.ToString());
        }

        /// <summary>
        /// One CAM_DEBUG_DATA request for a single page number. The reply bytes are returned in
        /// wire order; the caller reverses them.
        /// </summary>
        public byte[] CameraGetDebugPage(byte page)
        {
            byte[] args = new byte[1] { page };
            CANData cd = this.CommandHandshake((byte)CanBusAddress.Barcode, args, (byte)CameraCommand.CAM_DEBUG_DATA, WaveDevice.Command.GETVAR);
            return cd.DataBytes;
        }

        public void BarcodeSdramTest()
        {
            this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_SDRAM_TEST, WaveDevice.Command.SETVAR);
        }

        #endregion

        #region AUTO-TEACH/AUTO-VERIFY
        /// <summary>
        /// Raises SaveCalibration with a fixed message when a handler is set.
        /// </summary>
        public void OnSaveCalibration()
        {
            if (this.SaveCalibration != null)
            {
                this.SaveCalibration("Save Calibration.");
            }
        }

        /// <summary>
        /// Forwards auto-teach progress to the host. All the teach state machines report through
        /// this method.
        /// </summary>
        public void OnUpdateAutoTeachData(AutoTeachUpdateData autoTeachData)
        {
            if (this.UpdateAutoTeachData != null)
            {
                this.UpdateAutoTeachData(autoTeachData);
            }
        }

        public void OnUpdateCalibrationData(CalibrationUpdateData calibrationData)
        {
            if (this.UpdateCalibrationData != null)
            {
                this.UpdateCalibrationData(calibrationData);
            }
        }
        #endregion
        /// <summary>
        /// Pushes the Z motor tuning used for auto-teach: the max position from MotorZRange, the
        /// second current limit from the EEPROM threshold that FindZOffsetValueState writes for
        /// TipBox3, then the home offset and the two feed-forward gains. Each read of
        /// AutoTeachingInfo runs its checks again and can throw before all values are written.
        /// </summary>
        public void SetGantryZTuningVar()
        {
            Logger.Instance.LogData(new LogData() { Description = "***** Set motor Z variable *****", Class = LogDataType.Debug });
            m_gantry.SetTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_MotorMaxPosition, this.AutoTeachingInfo.FormulaVariable.MotorZRange);
            int z_CurrentLimit = m_gantry.ReadEepromInteger(Eeprom.Z_CURRENT_LIMIT_THRESHOLD, false);
            m_gantry.SetTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_ZMotorCurLimit2, z_CurrentLimit);
            m_gantry.SetTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_ZMotorHomePositionOffset2, this.AutoTeachingInfo.FormulaVariable.MotorZHome2);
            m_gantry.SetTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_ZMotorSpeedFeedForwardGain, this.AutoTeachingInfo.FormulaVariable.MotorZSpeedFeedForwardGain);
            m_gantry.SetTuning((byte)CanBusAddress.ZAxis, (byte)GeniusWaveTuning.WAVE_ZMotorAccelerationFeedForwardGain, this.AutoTeachingInfo.FormulaVariable.MotorZAccelerationFeedForwardGain);
        }

        /// <summary>
        /// Reads the stored X of eight teach points. The deck counts as calibrated only if none of
        /// them still holds AUTOTEACH_EEPROM_DEFAULT_VALUE. The Y and Z entries are not read.
        /// </summary>
        public bool CheckIfCalibrated()
        {
             bool calibrated = false;

            UInt32 BufferCP_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_BufferPlate_CP_X_EepromSavePostition, false);
            UInt32 ReagentCP_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_ReagentPlate_CP_X_EepromSavePostition, false);
            UInt32 TB3_CP_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_TipBox3_CP_X_EepromSavePostition, false);
            UInt32 TB2_CP_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_TipBox2_CP_X_EepromSavePostition, false);
            UInt32 TB1_CP_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_TipBox1_CP_X_EepromSavePostition, false);
            UInt32 Thermal_CP_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_ThermalCycler_CP_X_EepromSavePostition, false);
            UInt32 BeadBuffer_CP_midd_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_BeadsAndBufferPlate_CP_X_EepromSavePostition_middle, false);
            UInt32 BeadBuffer_CP_side_backup = (UInt32)m_gantry.ReadEepromInteger((int)prm.Manual_BeadsAndBufferPlate_CP_X_EepromSavePostition_side, false);

            if ((BufferCP_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE) ||
                (ReagentCP_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE) ||
                (TB3_CP_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE) ||
                (TB2_CP_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE) ||
                (TB1_CP_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE) ||
                (Thermal_CP_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE) ||
                (BeadBuffer_CP_midd_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE) ||
                (BeadBuffer_CP_side_backup == AUTOTEACH_EEPROM_DEFAULT_VALUE))
            {
                calibrated = false;
            }
            else
            {
                calibrated = true;
            }

            return calibrated;
        }

        /// <summary>
        /// Overloads that turn off both the Z-offset search and the integrated plate job.
        /// </summary>
        public void AutoTeachDeckXYZ(DeckStation location, TeachAction act, int maxXAllow, int maxYAllow, int maxZAllow)
        {
            AutoTeachDeckXYZ(location, act, maxXAllow, maxYAllow, maxZAllow, false, false);
        }

        public void AutoTeachDeckXYZ(DeckStation location, TeachAction act, int maxXAllow, int maxYAllow, int maxZAllow, bool findZOffsetFlag)
        {
            AutoTeachDeckXYZ(location, act, maxXAllow, maxYAllow, maxZAllow, findZOffsetFlag, false);
        }
        
        /// <summary>
        /// Teaches or verifies one deck station. With findZOffsetFlag set, FindZOffsetValueState
        /// first learns the station's Z offset; a false result, which happens only on user abort,
        /// skips the station. The teach Z comes from hard-stop probing, then AutoTeachDeckState
        /// finds X and Y with the camera. TipBox3 is followed by TipBox1, TipBox2 and TipBox4,
        /// whose Z is derived from TipBox3's Z instead of being probed. StripTube and unlisted
        /// stations do nothing.
        /// </summary>
        public void AutoTeachDeckXYZ(DeckStation location, TeachAction act, int maxXAllow, int maxYAllow, int maxZAllow, bool findZOffsetFlag, bool integratedCalPlate)
        {
            if (m_gantry == null)
            {
                throw ErrorResources.GetSystemException("No Gantry module found in barcode module.");
            }
            else if (this.Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }
            else if (this.Configuration == null)
            {
                throw ErrorResources.GetSystemException("Invalid configuration. Unable to find barcode calibration");
            }
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                // Cleared on every call, so a shift found by an earlier call cannot stop this
                // call's tip boxes.
                m_isShifted = false;
                switch (location)
                {
                    case DeckStation.ThermalCycler:
                    case DeckStation.BufferPlate:
                        TeachArea teachAreaWithoutTips = new TeachArea();
                        if (!findZOffsetFlag || FindZOffsetValueState(location, true, false))
                        {
                            teachAreaWithoutTips.DistanceFromHomeZ = FindTeachPointZ(location);
                            AutoTeachDeckState(location, teachAreaWithoutTips, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);
                        }
                        break;
                    case DeckStation.BeadsAndBufferPlate:
                        TeachArea teachAreaWithoutTips_BB = new TeachArea();
                        if (!findZOffsetFlag || FindZOffsetValueState(location, true, false))
                        {
                            teachAreaWithoutTips_BB.DistanceFromHomeZ = FindTeachPointZ(location);
                            AutoTeachDeckState(location, teachAreaWithoutTips_BB, act, stopWatch, maxXAllow, maxYAllow, maxZAllow, integratedCalPlate, false);
                        }
                        break;
                    case DeckStation.TipBox3:
                        TeachArea teachAreaWithoutTips_TB3 = new TeachArea();
                        // For TipBox3, the Z-offset search also writes the Z current-limit
                        // threshold that SetGantryZTuningVar loads later.
                        if (!findZOffsetFlag || FindZOffsetValueState(DeckStation.TipBox3, true, false))
                        {
                            teachAreaWithoutTips_TB3.DistanceFromHomeZ = FindTeachPointZ(DeckStation.TipBox3);
                            AutoTeachDeckState(DeckStation.TipBox3, teachAreaWithoutTips_TB3, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);
                            // In verify mode, a shift found at TipBox3 stops the remaining boxes,
                            // and each later shift stops the boxes after it. In teach mode the
                            // flag stays false and all four boxes are taught.
                            if (!m_isShifted)
                            {
                                // Restarting the stopwatch makes each box's reported elapsed time
                                // cover only that box.
                                stopWatch.Reset();
                                stopWatch.Start();
                                TeachArea teachAreaWithoutTips_TB1 = new TeachArea();
                                // HeightOffset is truncated to an int before it is scaled.
                                // Example: TipBox3 Z 10000, HeightOffset 2.7 and ZResolution 400
                                // give 10000 + 2 × 400 = 10800, not 11080.
                                int tb1HeightOffset = (int)GetStationProperties(DeckStation.TipBox1).HeightOffset;
                                teachAreaWithoutTips_TB1.DistanceFromHomeZ = teachAreaWithoutTips_TB3.DistanceFromHomeZ + (int)(tb1HeightOffset * Calibration.GantryCalibration.ZResolution);
                                AutoTeachDeckState(DeckStation.TipBox1, teachAreaWithoutTips_TB1, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);
                            }

                            if (!m_isShifted)
                            {
                                stopWatch.Reset();
                                stopWatch.Start();
                                TeachArea teachAreaWithoutTips_TB2 = new TeachArea();
                                int tb2HeightOffset = (int)GetStationProperties(DeckStation.TipBox2).HeightOffset;
                                teachAreaWithoutTips_TB2.DistanceFromHomeZ = teachAreaWithoutTips_TB3.DistanceFromHomeZ + (int)(tb2HeightOffset * Calibration.GantryCalibration.ZResolution);
                                AutoTeachDeckState(DeckStation.TipBox2, teachAreaWithoutTips_TB2, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);
                            }

                            if (!m_isShifted)
                            {
                                stopWatch.Reset();
                                stopWatch.Start();
                                TeachArea teachAreaWithoutTips_TB4 = new TeachArea();
                                int tb4HeightOffset = (int)GetStationProperties(DeckStation.TipBox4).HeightOffset;
                                teachAreaWithoutTips_TB4.DistanceFromHomeZ = teachAreaWithoutTips_TB3.DistanceFromHomeZ + (int)(tb4HeightOffset * Calibration.GantryCalibration.ZResolution);
                                AutoTeachDeckState(DeckStation.TipBox4, teachAreaWithoutTips_TB4, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);
                            }
                        }
                        break;
                    case DeckStation.ReagentPlate:
                        TeachArea teachAreaWithoutTips_Reagent = new TeachArea();
                        if (!findZOffsetFlag || FindZOffsetValueState(location, true, false))
                        {
                            teachAreaWithoutTips_Reagent.DistanceFromHomeZ = FindTeachPointZ(location);
                            AutoTeachDeckState(location, teachAreaWithoutTips_Reagent, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);
                        }
                        break;
                    case DeckStation.TubeHolder:
                        TeachArea teachAreaWithoutTips_Tube = new TeachArea();
                        if (!findZOffsetFlag || FindZOffsetValueState(location, true, false))
                        {
                            teachAreaWithoutTips_Tube.DistanceFromHomeZ = FindTeachPointZ(location);
                            AutoTeachDeckState(location, teachAreaWithoutTips_Tube, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);
                        }
                        break;
                    case DeckStation.StripTube:
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                // Stops timing on every exit, including exceptions thrown by motion or camera
                // calls.
                if (stopWatch != null)
                {
                    stopWatch.Stop();
                    stopWatch = null;
                }
            }
        }

        /// <summary>
        /// First half of tip-box teaching. It aligns to the camera image center instead of the
        /// tip-end pixel and teaches TipBox3 and then TipBox2 into the shared fields, with
        /// TipBox2's Z derived from TipBox3's. A result whose X and Y are both 0 counts as a
        /// failure. That is what a teach ending without storing leaves behind, because the fields
        /// are zeroed first. The abort flag is checked between steps, and an abort returns false.
        /// </summary>
        public bool AutoTeachTipBoxXYZWithoutTips(TeachAction act, int maxXAllow, int maxYAllow, int maxZAllow, bool findZOffsetFlag, bool integratedCalPlate)
        {
            bool calibrationResult = true;
            if (m_gantry == null)
            {
                throw ErrorResources.GetSystemException("No Gantry module found in barcode module.");
            }
            else if (this.Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }
            else if (this.Configuration == null)
            {
                throw ErrorResources.GetSystemException("Invalid configuration. Unable to find barcode calibration");
            }

            if (this.IsUserAbortAutoTeach)
            {
                base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                return false;
            }

            Stopwatch stopWatch = new Stopwatch();
            try
            {

                stopWatch.Start();
                if (!findZOffsetFlag || FindZOffsetValueState(DeckStation.TipBox3, true, false))
                {
                    // Zeroing first lets the X-and-Y-both-zero test below detect a teach that
                    // ended without storing, either after five failed runs or after an abort.
                    m_TempTeachAreaTB3WithoutTips.HomeX = 0;
                    m_TempTeachAreaTB3WithoutTips.HomeY = 0;
                    m_TempTeachAreaTB3WithoutTips.DistanceFromHomeZ = 0;

                    m_TempTeachAreaTB2WithoutTips.HomeX = 0;
                    m_TempTeachAreaTB2WithoutTips.HomeY = 0;
                    m_TempTeachAreaTB2WithoutTips.DistanceFromHomeZ = 0;

                    m_TempTeachAreaTB3WithoutTips.DistanceFromHomeZ = FindTeachPointZ(DeckStation.TipBox3);
                    if (this.IsUserAbortAutoTeach)
                    {
                        base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                        return false;
                    }
                    AutoTeachDeckStateToCenter(DeckStation.TipBox3, m_TempTeachAreaTB3WithoutTips, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);

                    Logger.Instance.LogData(new LogData { Description = string.Format("TB3 location Without Tips, X = {0}, Y = {1}, Z = {2}",
                        m_TempTeachAreaTB3WithoutTips.HomeX, m_TempTeachAreaTB3WithoutTips.HomeY, m_TempTeachAreaTB3WithoutTips.DistanceFromHomeZ), Class = LogDataType.Debug });
                    this.OnUpdateCalibrationData(new CalibrationUpdateData { Description = string.Format("TB3 location Without Tips, X = {0}, Y = {1}, Z = {2}",
                        m_TempTeachAreaTB3WithoutTips.HomeX, m_TempTeachAreaTB3WithoutTips.HomeY, m_TempTeachAreaTB3WithoutTips.DistanceFromHomeZ) });

                    // A TipBox3 failure returns before TipBox2 is taught, so the TipBox2 field
                    // keeps the zeros set above.
                    if ((m_TempTeachAreaTB3WithoutTips.HomeX == 0) && (m_TempTeachAreaTB3WithoutTips.HomeY == 0))
                    {
                        base.ShowDebugMessage(string.Format("TB3 location Without Tips Teaching Failed!"));
                        calibrationResult = false;
                        return calibrationResult;
                    }

                    if (this.IsUserAbortAutoTeach)
                    {
                        base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                        return false;
                    }
                    stopWatch.Reset();
                    stopWatch.Start();
                    int tb2HeightOffset = (int)GetStationProperties(DeckStation.TipBox2).HeightOffset;
                    m_TempTeachAreaTB2WithoutTips.DistanceFromHomeZ = m_TempTeachAreaTB3WithoutTips.DistanceFromHomeZ + (int)(tb2HeightOffset * Calibration.GantryCalibration.ZResolution);
                    AutoTeachDeckStateToCenter(DeckStation.TipBox2, m_TempTeachAreaTB2WithoutTips, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);

                    Logger.Instance.LogData(new LogData { Description = string.Format("TB2 location Without Tips, X = {0}, Y = {1}, Z = {2}",
                        m_TempTeachAreaTB2WithoutTips.HomeX, m_TempTeachAreaTB2WithoutTips.HomeY, m_TempTeachAreaTB2WithoutTips.DistanceFromHomeZ), Class = LogDataType.Debug });
                    this.OnUpdateCalibrationData(new CalibrationUpdateData { Description = string.Format("TB2 location Without Tips, X = {0}, Y = {1}, Z = {2}",
                        m_TempTeachAreaTB2WithoutTips.HomeX, m_TempTeachAreaTB2WithoutTips.HomeY, m_TempTeachAreaTB2WithoutTips.DistanceFromHomeZ) });

                    // A TipBox2 failure still lets the method finish and return false. The TipBox3
                    // result stays in its field.
                    if ((m_TempTeachAreaTB2WithoutTips.HomeX == 0) && (m_TempTeachAreaTB2WithoutTips.HomeY == 0))
                    {
                        base.ShowDebugMessage(string.Format("TB2 location Without Tips Teaching Failed!"));
                        calibrationResult = false;
                    }
                }
            }
            finally
            {
                if (stopWatch != null)
                {
                    stopWatch.Stop();
                    stopWatch = null;
                }
            }

            return calibrationResult;
        }

        /// <summary>
        /// Second half of tip-box teaching. It needs AutoTeachTipBoxXYZWithoutTips to have filled
        /// the TipBox3 and TipBox2 without-tips fields. TipBox2 is taught again against the tip-end
        /// pixel stored in EEPROM, and the shift between TipBox2 with and without tips is applied
        /// to TipBox3. Example: TipBox3 without tips at X 20000, TipBox2 without at 30000 and
        /// TipBox2 with at 30150 give TipBox3 with tips at X 20150. The derived area is logged and
        /// reported through OnUpdateCalibrationData.
        /// </summary>
        public bool AutoTeachTipBoxXYZWithTips(TeachAction act, int maxXAllow, int maxYAllow, int maxZAllow, bool findZOffsetFlag, bool integratedCalPlate)
        {
            bool calibrationResult = true;
            if (m_gantry == null)
            {
                throw ErrorResources.GetSystemException("No Gantry module found in barcode module.");
            }
            else if (this.Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }
            else if (this.Configuration == null)
            {
                throw ErrorResources.GetSystemException("Invalid configuration. Unable to find barcode calibration");
            }

            if (this.IsUserAbortAutoTeach)
            {
                base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                return false;
            }

            Stopwatch stopWatch = new Stopwatch();
            try
            {

                stopWatch.Start();
                m_TempTeachAreaTB2WithTips.HomeX = 0;
                m_TempTeachAreaTB2WithTips.HomeY = 0;
                m_TempTeachAreaTB2WithTips.DistanceFromHomeZ = 0;

                int tb2HeightOffset = (int)GetStationProperties(DeckStation.TipBox2).HeightOffset;
                
                // TipBox2's Z starts from the TipBox3 Z found without tips, so that call must
                // already have run on this instance.
                m_TempTeachAreaTB2WithTips.DistanceFromHomeZ = m_TempTeachAreaTB3WithoutTips.DistanceFromHomeZ + (int)(tb2HeightOffset * Calibration.GantryCalibration.ZResolution);
                AutoTeachDeckState(DeckStation.TipBox2, m_TempTeachAreaTB2WithTips, act, stopWatch, maxXAllow, maxYAllow, maxZAllow);

                Logger.Instance.LogData(new LogData { 
                    Description = string.Format("TB2 location With Tips, X = {0}, Y = {1}, Z = {2}", m_TempTeachAreaTB2WithTips.HomeX,
                    m_TempTeachAreaTB2WithTips.HomeY, m_TempTeachAreaTB2WithTips.DistanceFromHomeZ), Class = LogDataType.Debug });
                this.OnUpdateCalibrationData(new CalibrationUpdateData { 
                    Description = string.Format("TB2 location With Tips, X = {0}, Y = {1}, Z = {2}", m_TempTeachAreaTB2WithTips.HomeX,
                    m_TempTeachAreaTB2WithTips.HomeY, m_TempTeachAreaTB2WithTips.DistanceFromHomeZ)});

                if((m_TempTeachAreaTB2WithTips.HomeX == 0) && (m_TempTeachAreaTB2WithTips.HomeY == 0))
                {
                    base.ShowDebugMessage(string.Format("TB2 location With Tips Teaching Failed!"));
                    calibrationResult = false;
                    return calibrationResult;
                }

                // HomeX, HomeY and Z each become TipBox3's without-tips value plus TipBox2's
                // with-minus-without difference on the same axis.
                TeachArea teachAreaWithTips = PlateUtility.GetTeachArea(DeckStation.TipBox3, this.Calibration);
                teachAreaWithTips.HomeX = m_TempTeachAreaTB3WithoutTips.HomeX + (m_TempTeachAreaTB2WithTips.HomeX - m_TempTeachAreaTB2WithoutTips.HomeX);
                teachAreaWithTips.HomeY = m_TempTeachAreaTB3WithoutTips.HomeY + (m_TempTeachAreaTB2WithTips.HomeY - m_TempTeachAreaTB2WithoutTips.HomeY);
                teachAreaWithTips.DistanceFromHomeZ = m_TempTeachAreaTB3WithoutTips.DistanceFromHomeZ + (m_TempTeachAreaTB2WithTips.DistanceFromHomeZ - m_TempTeachAreaTB2WithoutTips.DistanceFromHomeZ);
                Logger.Instance.LogData(new LogData {
                    Description = string.Format("TB3 location With Tips, X = {0}, Y = {1}, Z = {2}", teachAreaWithTips.HomeX,
                    teachAreaWithTips.HomeY, teachAreaWithTips.DistanceFromHomeZ), Class = LogDataType.Debug
                });
                this.OnUpdateCalibrationData(new CalibrationUpdateData { Description = string.Format("TB3 location With Tips, X = {0}, Y = {1}, Z = {2}",
                    teachAreaWithTips.HomeX, teachAreaWithTips.HomeY, teachAreaWithTips.DistanceFromHomeZ)});
            }
            finally
            {
                if (stopWatch != null)
                {
                    stopWatch.Stop();
                    stopWatch = null;
                }
            }
            return calibrationResult;
        }

        /// <summary>
        /// Same as AutoTeachDeckState, but offsets are measured from the image center point instead
        /// of the EEPROM tip-end pixel.
        /// </summary>
        public void AutoTeachDeckStateToCenter(DeckStation location, TeachArea teachArea, TeachAction act, Stopwatch stopWatch, int maxXAllow, int maxYAllow, int maxZAllow)
        {
            AutoTeachDeckState(location, teachArea, act, stopWatch, maxXAllow, maxYAllow, maxZAllow, false, true);
        }

        public void AutoTeachDeckState(DeckStation location, TeachArea teachArea, TeachAction act, Stopwatch stopWatch, int maxXAllow, int maxYAllow, int maxZAllow)
        {
            AutoTeachDeckState(location, teachArea, act, stopWatch, maxXAllow, maxYAllow, maxZAllow, false, false);
        }

        /// <summary>
        /// Camera teach loop for one station. It moves to the station's vision default XY at the
        /// given Z plus the auto-teach offset and loads the station's camera job. It then repeats:
        /// run the job, convert the offset from the reference pixel to the mark into a physical
        /// distance with the EEPROM formula, and move the gantry by that distance. Two passing
        /// runs, or five successful runs in all, lead to storing the gantry position as the teach
        /// point. Five failed runs end without storing. Teach mode reports the point for saving;
        /// verify mode compares it with EEPROM.
        /// </summary>
        public void AutoTeachDeckState(DeckStation location, TeachArea teachArea, TeachAction act, Stopwatch stopWatch, int maxXAllow, int maxYAllow, int maxZAllow, bool integratedCalPlate, bool alignToCameraCenter)
        {
            // Sample buffers filled on each successful run. visionCount indexes them and is never
            // above 1 when it is used as an index, because reaching 2 moves the state on, so five
            // slots are enough.
            double[] locationXAll = new double[DATA_XY_ARRAY_SIZE];
            double[] locationYAll = new double[DATA_XY_ARRAY_SIZE];
            double[] locationTrawX = new double[DATA_XY_ARRAY_SIZE];
            double[] locationTrawY = new double[DATA_XY_ARRAY_SIZE];
            TeachingState teachingstate;
            byte attemptCount, maxAttempt;
            // Counts successful job runs over the whole loop, passing or not. Reaching
            // SUCCESS_COUNT forces a store.
            byte teachAttemptCount = 0;
            teachingstate = TeachingState.MOVE_DEFAULT_LOCATION;
            attemptCount = 0;
            maxAttempt = 0;

            TeachPointReturn tpr = new TeachPointReturn();
            tpr.Result = false;
            tpr.Xc = 0;
            tpr.Yc = 0;
            tpr.X1 = 0;
            tpr.X2 = 0;
            tpr.Y1 = 0;
            tpr.Y2 = 0;

            byte visionCount;
            visionCount = 0;

            bool IsWorking = true;   
            int finalZLocation = 0;
            int finalXLocation = 0;
            int finalYLocation = 0;
            int Z_correct_step = AutoTeachingInfo.FormulaVariable.Vision_Z_Offset_Short;
            double CenterXPoint = AutoTeachingInfo.CameraVariable.ImageCenterPoint_X;
            double CenterYPoint = AutoTeachingInfo.CameraVariable.ImageCenterPoint_Y;
            double X_finalDistFromCenter = 0, Y_finalDistFromCenter = 0, averX = 0, averY = 0;
            int diff_X = 0;
            int diff_Y = 0;
            float EEpromReferenceX = 0;
            float EEpromReferenceY = 0;
            // Reference pixel: the image center when aligning to the camera, otherwise the tip-end
            // pixel stored in EEPROM. Both the pass test and the correction distance are measured
            // from it.
            if (alignToCameraCenter)
            {
                EEpromReferenceX = (float)AutoTeachingInfo.CameraVariable.ImageCenterPoint_X;
                EEpromReferenceY = (float)AutoTeachingInfo.CameraVariable.ImageCenterPoint_Y;
            }
            else
            {
                EEpromReferenceX = m_gantry.ReadEepromFloat(Eeprom.TIP_END_PIXEL_X);
                EEpromReferenceY = m_gantry.ReadEepromFloat(Eeprom.TIP_END_PIXEL_Y);
            }
            Logger.Instance.LogData(new LogData { Description = string.Format("Read back Tip end pixel at X = {0}, Y = {1}", EEpromReferenceX, EEpromReferenceY), Class = LogDataType.Debug });
            // The loop also ends when the user aborts. In that case nothing is stored, no END
            // message is sent, and teachArea keeps the values it came in with.
            while (IsUserAbortAutoTeach == false && IsWorking == true)
            {
                switch (teachingstate)
                {
                    case TeachingState.MOVE_DEFAULT_LOCATION:
                        Logger.Instance.LogData(new LogData() { Description = "MOVE_DEFAULT_LOCATION", Class = LogDataType.Debug });
                        GotoVisionDefaultXYLocation(location);
                        // Z goes to the teach Z plus AutoTeach_Offset converted to steps.
                        // STORE_TEACHPOINT subtracts the same amount, so the stored Z equals the
                        // probed value when Z has not moved in between. Example: teach Z 10000,
                        // offset 1.5 and ZResolution 400 move Z to 10600, and 10000 is stored.
                        m_gantry.Goto(Dimension.Z, teachArea.DistanceFromHomeZ + (int)(AutoTeachingInfo.CameraVariable.AutoTeach_Offset * this.Calibration.GantryCalibration.ZResolution));
                        teachingstate = TeachingState.LOAD_TEACH_JOB;
                        break;
                    case TeachingState.LOAD_TEACH_JOB:
                        Logger.Instance.LogData(new LogData() { Description = "LOAD_TEACH_JOB", Class = LogDataType.Debug });
                        // The job depends on the station, and for the beads and buffer plate also
                        // on integratedCalPlate. The pass and fail counters reset after loading.
                        LoadTeachMarkJob(location, integratedCalPlate);
                        attemptCount = 0;
                        visionCount = 0;
                        if (act == TeachAction.TEACH)
                        {
                           Logger.Instance.LogData(new LogData() { Description = String.Format("Z final = {0}", teachArea.DistanceFromHomeZ), Class = LogDataType.Debug });
                        }
                        teachingstate = TeachingState.RUN_TEACH_JOB;
                        break;
                    case TeachingState.RUN_TEACH_JOB:
                        Logger.Instance.LogData(new LogData() { Description = String.Format("------RUN_TEACH_JOB------ attempt = {0}", maxAttempt), Class = LogDataType.Debug });
                        // Each run returns a result flag and two corner points from the camera
                        // reply. A run fails on a short reply, a result other than true, a zero
                        // coordinate, or corners that differ by more than XY_AllowPixel.
                        tpr = RunTeachMarkJob(location);
                        if (tpr.Result == false)
                        {
                            Logger.Instance.LogData(new LogData() { Description = "FAILURE HAPPENED", Class = LogDataType.Debug });
                            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - Failure Happened - Attempt:{1}", location, maxAttempt), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });

                            teachingstate = TeachingState.RUN_TEACH_JOB;
                            attemptCount++;
                            //After failure, gantry will go to default location again
                            GotoVisionDefaultXYLocation(location);

                            // After five failed runs the loop ends without reaching
                            // STORE_TEACHPOINT, so teachArea is not updated and keeps its incoming
                            // or zeroed values.
                            if (attemptCount >= TEACH_FAIL_COUNT)
                            {
                                if (act == TeachAction.TEACH)
                                {
                                    Logger.Instance.LogData(new LogData() { Description = "5 Failures HAPPENED, AutoTeaching stopped", Class = LogDataType.Debug });
                                }
                                else if (act == TeachAction.VERIFY)
                                {
                                    Logger.Instance.LogData(new LogData() { Description = "5 Failures HAPPENED, AutoVerify stopped", Class = LogDataType.Debug });
                                }
                                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - {1} failures happened. Auto Teach is ended.", location, attemptCount), AutoTeachState = AutoTeachState.Error_MaxRetriesExceeded });
                                teachingstate = TeachingState.END;
                            }
                        }
                        else
                        {
                            locationXAll[visionCount] = tpr.X1;
                            locationYAll[visionCount] = tpr.X2;
                            locationTrawX[visionCount] = tpr.Y1;
                            locationTrawY[visionCount] = tpr.Y2;

                            // The mark center is the mean of the two X corners and the mean of the
                            // two Y corners. Example: X1 300 and X2 340 give 320.
                            double averageX = (tpr.X1 + tpr.X2) / 2;
                            double averageY = (tpr.Y1 + tpr.Y2) / 2;
                            Logger.Instance.LogData(new LogData { Description = String.Format("X aver = {0}, Y aver = {1}", averageX, averageY), Class = LogDataType.Debug });
                            // The pass test compares the first X corner and the second Y corner
                            // with the reference pixel, not the averages, and both must be
                            // strictly within XY_AllowPoint. A failing run still corrects the
                            // position below.
                            if((Math.Abs(tpr.X1 - EEpromReferenceX) < AutoTeachingInfo.CameraVariable.XY_AllowPoint) &&
                                (Math.Abs(tpr.Y2 - EEpromReferenceY) < AutoTeachingInfo.CameraVariable.XY_AllowPoint))
                            {
                                visionCount += 1;
                                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0}, Attempt:{1}- teachAvrCount Pass, averX:{2} centerX{3} averY{4} centerY{5}",
                                    location, maxAttempt, averageX, CenterXPoint, averageY, CenterYPoint), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
                            }
                            else
                            {
                                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0}, Attempt:{1}- teachAvrCount Fail, averX:{2} centerX{3} averY{4} centerY{5}",
                                    location, maxAttempt, averageX, CenterXPoint, averageY, CenterYPoint), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
                            }

                            X_finalDistFromCenter = 0;
                            Y_finalDistFromCenter = 0;
                            // Physical distance from the reference pixel to the mark center,
                            // computed with the formula that
                            // BuildFormulaUsingCalibrationPlateState stored in EEPROM.
                            CalculatePhyDistanceFromImageLocationXcYctoXnYn(EEpromReferenceX, EEpromReferenceY, averageX, averageY, out X_finalDistFromCenter, out Y_finalDistFromCenter);

                            // The gantry moves by the distance after every successful run. diff_X
                            // and diff_Y come back as half the step move plus any position error,
                            // for use at store time.
                            MoveGantryXYfromCurrentPosition(X_finalDistFromCenter, Y_finalDistFromCenter, out diff_X, out diff_Y);

                            teachAttemptCount++;
                            // After two passes the last correction is discarded, so the stored
                            // point is where the gantry actually stands. After five successful
                            // runs without two passes, the last half-step correction is added at
                            // store time.
                            if (visionCount >= TEACH_SUCCESS_COUNT)
                            {
                                //Backlash Consideration for the gantry movement
                                diff_X = 0;
                                diff_Y = 0;
                                Logger.Instance.LogData(new LogData() { Description = String.Format("Success teach!"), Class = LogDataType.Debug });
                                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - teachAvrCount success {1} times, Xa aver = {2}, Ya aver = {3}, XaFromCenter = {4}, YaFromCenter = {5}",
                                    location, visionCount, averX, averY, X_finalDistFromCenter, Y_finalDistFromCenter), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
                                teachingstate = TeachingState.STORE_TEACHPOINT;
                                
                            }
                            else if (teachAttemptCount >= SUCCESS_COUNT)
                            {
                                Logger.Instance.LogData(new LogData() { Description = String.Format("Success 5 attempts by X_diff= {0} , Y_diff = {1}", diff_X, diff_Y), Class = LogDataType.Debug });
 
                                teachingstate = TeachingState.STORE_TEACHPOINT;
                            }
                        }
                        // maxAttempt counts every run, failed or not, and appears only in
                        // messages.
                        maxAttempt++;
                        break;
                    case TeachingState.STORE_TEACHPOINT:
                        Logger.Instance.LogData(new LogData() { Description = "------STORE TeachPoint------", Class = LogDataType.Debug });


                        // The stored X and Y are the present gantry position plus any kept
                        // correction. The stored Z is the present Z less the offset added in
                        // MOVE_DEFAULT_LOCATION.
                        Point gantryTeachLocation = m_gantry.GetAllAxesLocation();
                        Logger.Instance.LogData(new LogData() { Description = String.Format("X = {0} , Y = {1}, Z = {2}", gantryTeachLocation.X, gantryTeachLocation.Y, gantryTeachLocation.Z), Class = LogDataType.Debug });
                        this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - Current positionX: {1}, positionY: {2}.", location, gantryTeachLocation.X, gantryTeachLocation.Y), AutoTeachState = AutoTeachState.AutoTeachDeck_SaveTeachPoint });
                        finalXLocation = gantryTeachLocation.X + diff_X;
                        finalYLocation = gantryTeachLocation.Y + diff_Y;
                        finalZLocation = gantryTeachLocation.Z - (int)(AutoTeachingInfo.CameraVariable.AutoTeach_Offset * this.Calibration.GantryCalibration.ZResolution);
                        // Teaching the beads and buffer plate also sets where the reagent plate's
                        // Z is probed: this result plus the reagent plate's X and Y offsets.
                        // StationProperty must be a class, since properties are assigned on the
                        // returned value, so the change stays in AutoTeachingInfo for later
                        // reagent-plate calls.
                        if (location == DeckStation.BeadsAndBufferPlate)
                        {                            
                            GetStationProperties(DeckStation.ReagentPlate).X_FindZHeight = finalXLocation + (int)GetStationProperties(DeckStation.ReagentPlate).X_Offset;
                            GetStationProperties(DeckStation.ReagentPlate).Y_FindZHeight = finalYLocation + (int)GetStationProperties(DeckStation.ReagentPlate).Y_Offset;
                        }
                        teachArea.HomeX = finalXLocation;
                        teachArea.HomeY = finalYLocation;
                        teachArea.DistanceFromHomeZ = finalZLocation;
                        teachArea.Module = location.ToString();
                        // Stopped here, so the elapsed time in the reports below covers only the
                        // moves and camera runs.
                        stopWatch.Stop();
                        if (act == TeachAction.TEACH)
                        {
                            // For the reagent plate a strip-tube area is also derived: X less
                            // StripTube_X_Offset, the same Y, and Z plus StripTube_Z_Offset.
                            // Example: reagent X 15000, Y 8000, Z 9000 with offsets 900 and 50
                            // give 14100, 8000, 9050.
                            if(location == DeckStation.ReagentPlate)
                            {
                                TeachArea stripTubeTeachArea = new TeachArea();
                                stripTubeTeachArea.Module = DeckStation.StripTube.ToString();
                                stripTubeTeachArea.HomeX = teachArea.HomeX - GetStationProperties(DeckStation.StripTube).StripTube_X_Offset;
                                stripTubeTeachArea.HomeY = teachArea.HomeY;
                                stripTubeTeachArea.DistanceFromHomeZ = teachArea.DistanceFromHomeZ + GetStationProperties(DeckStation.StripTube).StripTube_Z_Offset;

                                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("X final = {0} , Y final = {1}, Z final = {2}, location = {3}, Elapsed time = {4}", 
                                    finalXLocation, finalYLocation, teachArea.DistanceFromHomeZ, location, stopWatch.Elapsed), AutoTeachState = AutoTeachState.SaveCalibration, SelectedDeckTeachArea = teachArea, StripTubeTeachArea = stripTubeTeachArea});
                            }
                            else if (location == DeckStation.TubeHolder)
                            {
                                // The tube holder result is copied unchanged to the liquid waste,
                                // tips waste and tip touch areas, and all four are sent in one
                                // SaveCalibration update.
                                TeachArea LiquidWasteTeachArea = new TeachArea();
                                TeachArea TipsWasteTeachArea = new TeachArea();
                                TeachArea TipTouchTeachArea = new TeachArea();

                                LiquidWasteTeachArea.Module = DeckStation.LiquidWaste.ToString();
                                LiquidWasteTeachArea.HomeX = teachArea.HomeX;
                                LiquidWasteTeachArea.HomeY = teachArea.HomeY;
                                LiquidWasteTeachArea.DistanceFromHomeZ = teachArea.DistanceFromHomeZ;

                                TipsWasteTeachArea.Module = DeckStation.TipsWaste.ToString();
                                TipsWasteTeachArea.HomeX = teachArea.HomeX;
                                TipsWasteTeachArea.HomeY = teachArea.HomeY;
                                TipsWasteTeachArea.DistanceFromHomeZ = teachArea.DistanceFromHomeZ;

                                TipTouchTeachArea.Module = DeckStation.TipTouch.ToString();
                                TipTouchTeachArea.HomeX = teachArea.HomeX;
                                TipTouchTeachArea.HomeY = teachArea.HomeY;
                                TipTouchTeachArea.DistanceFromHomeZ = teachArea.DistanceFromHomeZ;

                                this.OnUpdateAutoTeachData(new AutoTeachUpdateData()
                                {
                                    Description = String.Format("X final = {0} , Y final = {1}, Z final = {2}, location = {3}, Elapsed time = {4}", finalXLocation, finalYLocation, teachArea.DistanceFromHomeZ, location, stopWatch.Elapsed),
                                    AutoTeachState = AutoTeachState.SaveCalibration,
                                    SelectedDeckTeachArea = teachArea,
                                    LiquidWasteTeachArea = LiquidWasteTeachArea,
                                    TipsWasteWasteTeachArea = TipsWasteTeachArea,
                                    TipTouchTeachArea = TipTouchTeachArea
                                });
                            }
                            else
                            {
                                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("X final = {0} , Y final = {1}, Z final = {2}, location = {3}, Elapsed time = {4}", finalXLocation, finalYLocation, teachArea.DistanceFromHomeZ, location, stopWatch.Elapsed), AutoTeachState = AutoTeachState.SaveCalibration, SelectedDeckTeachArea = teachArea });
                            }
                            Logger.Instance.LogData(new LogData { Description = String.Format("X final = {0} , Y final = {1}, Z final = {2}, location = {3}, Elapsed time = {4}", finalXLocation, finalYLocation, teachArea.DistanceFromHomeZ, location, stopWatch.Elapsed), Class = LogDataType.Debug });
                        }
                        else if (act == TeachAction.VERIFY)
                        {
                            // Verify mode saves nothing. It reads the stored point from EEPROM and
                            // sets m_isShifted from the comparison.
                            TeachArea readbackTeachArea = this.ReadTeachAreaFromFirmware(location);
                            this.VerifyTeachPoints(location, teachArea, readbackTeachArea, maxXAllow, maxYAllow, maxZAllow, stopWatch);
                        }
                        teachingstate = TeachingState.END;
                        break;
                    case TeachingState.END:
                        this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - Auto Teach is ended", location), AutoTeachState = AutoTeachState.AutoTeachDeck_End });
                        IsWorking = false;
                        break;
                    default:
                        this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - Auto Teach is ended", location), AutoTeachState = AutoTeachState.AutoTeachDeck_End });
                        IsWorking = false;
                        break;
                }
            }   
        }

        public bool TipEndPixelDetectionState()
        {
            return TipEndPixelDetectionState(false);
        }

        /// <summary>
        /// Finds the pixel where the tip sits in the camera image and stores it in EEPROM. Manual
        /// mode images one tip with no pick-up step. Automatic mode picks up three tips in turn
        /// from TipBox3, images each one, and drops it. For each tip, the best tip-mid score over
        /// at least five runs is kept with its pixel, and the pixels are averaged over all tips.
        /// Returns true only when the average was written.
        /// </summary>
        public bool TipEndPixelDetectionState(bool autoTipsOn)
        {
            if (this.IsUserAbortAutoTeach)
            {
                base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                return false;
            }
            bool detectionResult = false;
            bool stopDetectionEnded = false;
            bool IsWorking = true;
            int attemptCount = 0;
            int tipHighestScore = 0;
            int tipHighestScoreXpix = 0;
            int tipHighestScoreYpix = 0;
            int currentTipNumber = 0;
            int tipMaxNumber = 0;
            int temp_x = AutoTeachingInfo.TipVariable.Default_Tip_Vision_X;
            int temp_y = AutoTeachingInfo.TipVariable.Default_Tip_Vision_Y;
            int temp_z = AutoTeachingInfo.TipVariable.Default_Tip_Vision_Z;
            CalibrateTipReturn tpr = new CalibrateTipReturn();
            TipEndPixelDetect tipstate;
            // Automatic mode starts in the pick-up state and averages three tips. Manual mode goes
            // straight to the camera position and uses one tip.
            if (autoTipsOn)
            {
                tipstate = TipEndPixelDetect.TIP_AUTOMATIC_TIPS_ON_AT_TB3;
                tipMaxNumber = AUTOMATIC_TIP_MAX_NUMBER;
            }
            else
            {
                tipstate = TipEndPixelDetect.TIP_MOVE_DEFAULT_LOCATION;
                tipMaxNumber = MANUAL_TIP_MAX_NUMBER;
            }
            // One slot per tip. Scores start at 0, so any first reading with a score of 0 or more
            // replaces the slot.
            int[] currentTipScore = new int[tipMaxNumber];
            int[] currentTipXpix = new int[tipMaxNumber];
            int[] currentTipYpix = new int[tipMaxNumber];

            // Z is homed once before the first XY move of the loop.
            m_gantry.Homing(Dimension.Z);
            while (this.IsUserAbortAutoTeach == false && IsWorking == true)
            {
                switch (tipstate)
                {
                    case TipEndPixelDetect.TIP_AUTOMATIC_TIPS_ON_AT_TB3:
                        Logger.Instance.LogData(new LogData() { Description = String.Format("AUTOMATIC_TIPS_ON_AT_TB3, Tip Number = {0}", currentTipNumber), Class = LogDataType.Debug });
                        this.OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), Description = String.Format("Tip Number = {0}", currentTipNumber) });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString() });
                        // Picks up one tip from TipBox3, passing 1 + currentTipNumber as the
                        // number argument, so the three tips use numbers 1, 2 and 3.
                        m_pipette.OnTips(DeckStation.TipBox3, "A", (UInt16)(1 + currentTipNumber), "H", false, 0);
                        tipstate = TipEndPixelDetect.TIP_MOVE_DEFAULT_LOCATION;
                        break;
                    case TipEndPixelDetect.TIP_MOVE_DEFAULT_LOCATION:
                        Logger.Instance.LogData(new LogData() { Description = "MOVE_DEFAULT_LOCATION", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString() });
                        //Move the gantry to the default location for the tip detection
                        m_gantry.Goto(Dimension.X, temp_x);
                        m_gantry.Goto(Dimension.Y, temp_y);
                        m_gantry.Goto(Dimension.Z, temp_z);
                        // attemptCount restarts for each tip. temp_x never changes, so every tip
                        // starts at the same X even after the X steps below.
                        attemptCount = 0;
                        tipstate = TipEndPixelDetect.TIP_LOAD_JOB;
                        break;
                    case TipEndPixelDetect.TIP_LOAD_JOB:
                        Logger.Instance.LogData(new LogData() { Description = "LOAD_TIP_JOB", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString() });
                        CameraJobSetup(CameraJob.CalibrationTip);
                        tipstate = TipEndPixelDetect.TIP_RUN_JOB;
                        break;
                    case TipEndPixelDetect.TIP_RUN_JOB:
                        Logger.Instance.LogData(new LogData() { Description = String.Format("TIP_RUN_JOB attempt = {0}", attemptCount), Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), Description = String.Format("Tip Job attempt = {0}", attemptCount) });
                        // A short reply leaves the result's fields as constructed, so such a run
                        // does not replace a saved reading unless its score still beats or equals
                        // the saved one. A non-integer field throws from Int32.Parse.
                        tpr = ProcessTipPatternMatchJob();

                        // A reading replaces the saved one only when its score is at least as high
                        // as the best score saved so far for this tip, so the best run is kept.
                        if (tpr.PatternMatchTipMidScore >= currentTipScore[currentTipNumber])
                        {
                            Logger.Instance.LogData(new LogData { Description = "new tip mid high score", Class = LogDataType.Debug });
                            currentTipScore[currentTipNumber] = tpr.PatternMatchTipMidScore;
                            currentTipXpix[currentTipNumber] = tpr.PatternMatchTipMidXpix;
                            currentTipYpix[currentTipNumber] = tpr.PatternMatchTipMidYpix;
                        }
                        attemptCount++;

                        //move the gantry to the x axis
                        m_gantry.Goto(Dimension.X, (int)(temp_x + attemptCount * this.Calibration.GantryCalibration.XResolution));
                        // Each run steps X one XResolution further from the start; after the third
                        // run X is at temp_x + 3 × XResolution. From the fifth run on, the best
                        // score is judged. A score of 70 or more moves on to removal. A lower
                        // score keeps running until ten runs, and then detection ends in failure.
                        // Example: best 60 after five runs, then a sixth run scoring 75 replaces
                        // it and passes.
                        if (attemptCount >= 5)
                        {
                            Logger.Instance.LogData(new LogData() { Description = String.Format("tip {0} HighestScore = {1}, Xpix = {2}, Ypix = {3}", currentTipNumber, currentTipScore[currentTipNumber], currentTipXpix[currentTipNumber], currentTipYpix[currentTipNumber]), Class = LogDataType.Debug });
                            OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), Description = String.Format("tip {0} HighestScore = {1}, Xpix = {2}, Ypix = {3}", currentTipNumber, currentTipScore[currentTipNumber], currentTipXpix[currentTipNumber], currentTipYpix[currentTipNumber]) });
                            if (currentTipScore[currentTipNumber] < TIP_SCORE_THRESHOLD)
                            {
                                if (attemptCount < TIP_TRIAL_MAX_COUNTS)
                                {
                                    tipstate = TipEndPixelDetect.TIP_RUN_JOB;
                                }
                                else
                                {
                                    Logger.Instance.LogData(new LogData() { Description = "Error - Not able to detect tip!", Class = LogDataType.Debug });
                                    detectionResult = false;
                                    stopDetectionEnded = true;
                                    OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), Description = "Error - Not able to detect tip!", IsCurrentProgressPass = (detectionResult | stopDetectionEnded) });
                                    tipstate = TipEndPixelDetect.TIP_REMOVE_TO_WASTE;
                                }
                            }
                            else
                            {
                                tipstate = TipEndPixelDetect.TIP_REMOVE_TO_WASTE;
                            }
                        }
                        break;
                    case TipEndPixelDetect.TIP_REMOVE_TO_WASTE:
                        Logger.Instance.LogData(new LogData() { Description = "REMOVE_TIP_TO_WASTE", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString() });      
                        m_gantry.Homing(Dimension.Z);
                        // Z is homed before the drop, and the tip is ejected at the tips waste
                        // with the same arguments whichever tip number was used.
                        m_pipette.OffTips(DeckStation.TipsWaste, "H", 1, "A,B,C,D,E,F,G,H");
                        tipstate = TipEndPixelDetect.TIP_CHECK_FOR_NEXT_TIP;
                        break;
                    case TipEndPixelDetect.TIP_CHECK_FOR_NEXT_TIP:
                        Logger.Instance.LogData(new LogData() { Description = "TIP_CHECK_FOR_NEXT_TIP", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString() });   
                        // A failure ends here without storing. Automatic mode loops back to the
                        // next pick-up until three tips are done.
                        currentTipNumber++;
                        if(stopDetectionEnded)
                        {
                            tipstate = TipEndPixelDetect.TIP_END;
                        }
                        else if (autoTipsOn)
                        {
                            if (currentTipNumber >= tipMaxNumber)
                            {
                                tipstate = TipEndPixelDetect.TIP_STORE_TIP_END_PIXEL;
                            }
                            else
                            {
                                tipstate = TipEndPixelDetect.TIP_AUTOMATIC_TIPS_ON_AT_TB3;
                            }
                        }
                        else
                        {
                            tipstate = TipEndPixelDetect.TIP_STORE_TIP_END_PIXEL;
                        }
                        break;
                    case TipEndPixelDetect.TIP_STORE_TIP_END_PIXEL:
                        Logger.Instance.LogData(new LogData() { Description = "TIP_STORE_TIP_END_PIXEL", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString() });
                        for (uint tipNumber = 0; tipNumber < tipMaxNumber; tipNumber++)
                        {
                            tipHighestScore += currentTipScore[tipNumber];
                            tipHighestScoreXpix += currentTipXpix[tipNumber];
                            tipHighestScoreYpix += currentTipYpix[tipNumber];
                            Logger.Instance.LogData(new LogData { Description = String.Format("tipHighestScore = {0}, tipHighestScoreArray {1} = {2}", tipHighestScore, tipNumber, currentTipScore[tipNumber]), Class = LogDataType.Debug });
                            Logger.Instance.LogData(new LogData { Description = String.Format("tipHighestScoreXpix = {0}, tipHighestScoreXpixArray {1} = {2}", tipHighestScoreXpix, tipNumber, currentTipXpix[tipNumber]), Class = LogDataType.Debug });
                            Logger.Instance.LogData(new LogData { Description = String.Format("tipHighestScoreYpix = {0}, tipHighestScoreYpixArray {1} = {2}", tipHighestScoreYpix, tipNumber, currentTipYpix[tipNumber]), Class = LogDataType.Debug });

                            OnUpdateCalibrationData(new CalibrationUpdateData { CurrentState = tipstate.ToString(), Description = String.Format("tipHighestScore = {0}, tipHighestScoreArray {1} = {2}", tipHighestScore, tipNumber, currentTipScore[tipNumber]) });
                            OnUpdateCalibrationData(new CalibrationUpdateData { CurrentState = tipstate.ToString(), Description = String.Format("tipHighestScoreXpix = {0}, tipHighestScoreXpixArray {1} = {2}", tipHighestScoreXpix, tipNumber, currentTipXpix[tipNumber]) });
                            OnUpdateCalibrationData(new CalibrationUpdateData { CurrentState = tipstate.ToString(), Description = String.Format("tipHighestScoreYpix = {0}, tipHighestScoreYpixArray {1} = {2}", tipHighestScoreYpix, tipNumber, currentTipYpix[tipNumber]) });
                        }
                        // Integer division truncates: Xpix values 320, 321 and 323 sum to 964 and
                        // average 321. The pixel averages are written to EEPROM as floats; the
                        // score is only reported.
                        tipHighestScore = tipHighestScore / tipMaxNumber;
                        tipHighestScoreXpix = tipHighestScoreXpix / tipMaxNumber;
                        tipHighestScoreYpix = tipHighestScoreYpix / tipMaxNumber;

                        Logger.Instance.LogData(new LogData { Description = String.Format("tipHighestScore = {0}", tipHighestScore), Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), Description = String.Format("tipHighestScoreYpix = {0}", tipHighestScoreYpix) });
                        m_gantry.WriteEepromFloat((int)prm.Manual_TipXpixEndAverage_LiveProcess, tipHighestScoreXpix);
                        m_gantry.WriteEepromFloat((int)prm.Manual_TipYpixEndAverage_LiveProcess, tipHighestScoreYpix);
                        detectionResult = true;
                        Logger.Instance.LogData(new LogData() { Description = String.Format("TipEnd X Pixel = {0}, TipEnd Y Pixel = {1}", tipHighestScoreXpix, tipHighestScoreYpix), Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), Description = String.Format("TipEnd X Pixel = {0}, TipEnd Y Pixel = {1}", tipHighestScoreXpix, tipHighestScoreYpix) });
                        tipstate = TipEndPixelDetect.TIP_END;
                        break;
                    case TipEndPixelDetect.TIP_END:
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), IsCurrentProgressPass = (detectionResult | stopDetectionEnded) });
                        IsWorking = false;
                        break;
                    default:
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = tipstate.ToString(), IsCurrentProgressPass = (detectionResult | stopDetectionEnded) });
                        IsWorking = false;
                        break;
                }
            }
            return detectionResult;

        }
        /// <summary>
        /// Builds the pixel-to-physical formula from the calibration plate on the beads and buffer
        /// plate. It probes Z with the plate, moves to the vision default XY at that Z plus the
        /// auto-teach offset, loads the plate job, and then runs it until one run finds all sixteen
        /// dots centered and needs no further move. The formula from that run is written to EEPROM.
        /// Returns true only when the formula was stored.
        /// </summary>
        public bool BuildFormulaUsingCalibrationPlateState()
        {
            if (this.IsUserAbortAutoTeach)
            {
                base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                return false;
            }
            bool detectionResult = false;
            bool IsWorking = true;
            int attemptCount = 0;
            int findZValue = 0;
            bool foundCenter = false;
            int findzAutomaticAttempts = 0;
            PlateCalibrationState plateState = PlateCalibrationState.PLATE_FIND_Z_HEIGHT;
            BuildFormulaReturn formulaStruct = new BuildFormulaReturn();
            while (this.IsUserAbortAutoTeach == false && IsWorking == true)
            {
                switch (plateState)
                {
                    case PlateCalibrationState.PLATE_FIND_Z_HEIGHT:
                        Logger.Instance.LogData(new LogData() { Description = "PLATE_FIND_Z_HEIGHT", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = plateState.ToString() });
                        // Passing true for withCalPlate makes FindHardStopZ subtract the plate
                        // thickness from its estimate and use the with-plate Z offset from EEPROM.
                        findZValue = FindTeachPointZ(DeckStation.BeadsAndBufferPlate, true);

                        GotoVisionDefaultXYLocation(DeckStation.BeadsAndBufferPlate);
                        
                        //Add the auto teach Z offset
                        m_gantry.Goto(Dimension.Z, findZValue + (int)(AutoTeachingInfo.CameraVariable.AutoTeach_Offset * this.Calibration.GantryCalibration.ZResolution));
                        plateState = PlateCalibrationState.PLATE_LOAD_JOB;
                        break;
                    case PlateCalibrationState.PLATE_LOAD_JOB:
                        Logger.Instance.LogData(new LogData() { Description = "PLATE_LOAD_JOB", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = plateState.ToString() });
                        CameraJobSetup(CameraJob.CalibrationPlate);
                        plateState = PlateCalibrationState.PLATE_BUILD_FORMULA;
                        break;
                    case PlateCalibrationState.PLATE_BUILD_FORMULA:
                        Logger.Instance.LogData(new LogData() { Description = String.Format("PLATE_BUILD_FORMULA attempt = {0}", attemptCount), Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = plateState.ToString(), Description = String.Format("build formula attempt = {0}", attemptCount) });
                        foundCenter = false;
                        bool tempFound;
                        // Each call may move the gantry itself, either to recenter on the pattern
                        // or to a retry point whose Y grows with attemptCount.
                        formulaStruct = ProcessCalibrationBuildFormulaJob(attemptCount, out tempFound);
                        // A run counts as found only when the dots are centered and the new
                        // formula's correction is exactly zero. Each failure after the first run
                        // raises findzAutomaticAttempts.
                        if (formulaStruct.Result)
                        {
                            foundCenter = true;
                        }
                        else if (attemptCount > 0)
                        {
                            plateState = PlateCalibrationState.PLATE_BUILD_FORMULA;
                            findzAutomaticAttempts++;
                        }

                        // After twenty counted failures, the last run decides. If it saw all dots
                        // centered but still needed a move, its formula is stored anyway;
                        // otherwise calibration fails. Example: run 0 fails without being counted,
                        // runs 1 to 20 fail, and the limit is reached after twenty-one runs.
                        if (findzAutomaticAttempts >= BUILD_FORMULA_MAX_COUNTS)
                        {
                            if(tempFound)
                            {
                                foundCenter = true;
                            }
                            else
                            {
                                detectionResult = false;
                                Logger.Instance.LogData(new LogData() { Description = "Error - Calibration failed after 20 attempts", Class = LogDataType.Debug });
                                OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = plateState.ToString(), Description = "Error - Calibration failed after 20 attempts", IsCurrentProgressPass = detectionResult });
                                plateState = PlateCalibrationState.PLATE_END;
                            }
                        }
                        attemptCount++;
                        if (foundCenter)
                        {
                            plateState = PlateCalibrationState.PLATE_STORE_FORMULA;
                        }
                        break;
                    case PlateCalibrationState.PLATE_STORE_FORMULA:
                        Logger.Instance.LogData(new LogData() { Description = "PLATE_STORE_FORMULA", Class = LogDataType.Debug });
                        detectionResult = true;
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = plateState.ToString()});
                        // Writes every formula field.
                        // CalculatePhyDistanceFromImageLocationXcYctoXnYn reads the same keys back
                        // for every later teach.
                        StoreBuildFormulaIntoEEPROM(formulaStruct);
                        plateState = PlateCalibrationState.PLATE_END;
                        break;
                    case PlateCalibrationState.PLATE_END:
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = plateState.ToString(), IsCurrentProgressPass = detectionResult });
                        IsWorking = false;
                        break;
                    default:
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = plateState.ToString(), IsCurrentProgressPass = detectionResult });
                        IsWorking = false;
                        break;
                }
            }
            return detectionResult;
        }

        /// <summary>
        /// Finds how much the detected height changes as the Z current threshold drops, and stores
        /// that offset. It probes once at the start threshold, then lowers the threshold by the
        /// decrement and probes again until one probe differs from the previous one by at least
        /// half a ZResolution. The offset is the start height minus the height just before that
        /// jump. Defaults of 1000, 100 and 20 apply when no user preferences are loaded. Returns
        /// false only on user abort.
        /// </summary>
        public bool FindZOffsetValueState(DeckStation location, bool autoMoveGantryToPosition, bool withCalPlate)
        {
            if (this.IsUserAbortAutoTeach)
            {
                base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                return false;
            }
            bool calibrationResult = false;
            int initialZHeight = 0;
            int findZHeight = 0;
            int startZHeight = 0;
            int endZHeight = 0;
            int offsetZHeight = 0;
            int Zmax_threshold = 0;
            FindZState findZState = FindZState.FIND_Z_START;
            bool IsWorking = true;
            int current_threshold = 1000;
            int current_decrement = 100;
            int current_increment = 20;
            if (Calibration != null)
            {
                if (Calibration.UserPreference != null)
                {
                    current_threshold = Calibration.UserPreference.AutoTeachZCurrentStart;
                    current_decrement = Calibration.UserPreference.AutoTeachZCurrentDecrement;
                    current_increment = Calibration.UserPreference.AutoTeachZCurrentIncrement;
                }
            }
            int _Start_current_limit = current_threshold;
            while(this.IsUserAbortAutoTeach == false && IsWorking == true)
            {
                switch(findZState)
                {
                    case FindZState.FIND_Z_START:
                        Logger.Instance.LogData(new LogData() { Description = "FIND_Z_START", Class = LogDataType.Debug });
                        _Start_current_limit = current_threshold;
                        findZHeight = FindZHeightUsingMotorCurrent(location, _Start_current_limit, autoMoveGantryToPosition);
                        startZHeight = findZHeight;
                        Logger.Instance.LogData(new LogData { Description = string.Format("Z height = {0}, at threshold = {1}", findZHeight, _Start_current_limit), Class = LogDataType.Debug });
                        initialZHeight = findZHeight;
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = findZState.ToString(), Description = String.Format("Z height = {0}, at threshold = {1}", findZHeight, _Start_current_limit) });
                        findZState = FindZState.FIND_Z_DECREASE_CURRENT;
                        break;
                    case FindZState.FIND_Z_DECREASE_CURRENT:
                        Logger.Instance.LogData(new LogData() { Description = "FIND_Z_DECREASE_CURRENT", Class = LogDataType.Debug });
                        endZHeight = initialZHeight;
                        _Start_current_limit -= current_decrement;
                        findZHeight = FindZHeightUsingMotorCurrent(location, _Start_current_limit, autoMoveGantryToPosition);
                        Logger.Instance.LogData(new LogData { Description = string.Format("Z height = {0}, at threshold = {1}", findZHeight, _Start_current_limit), Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = findZState.ToString(), Description = String.Format("Z height = {0}, at threshold = {1}", findZHeight, _Start_current_limit) });
                        initialZHeight = findZHeight;
                        // Example: ZResolution 400, threshold 1000 gives 50000, 900 gives 50010,
                        // and 800 gives 50500. The 490 jump is at least 200, so the height before
                        // the jump is 50010 and the stored offset is -10. The loop runs until such
                        // a jump or an abort.
                        if(Math.Abs(initialZHeight - endZHeight) >= (this.Calibration.GantryCalibration.ZResolution / 2))
                        {
                            Zmax_threshold = endZHeight;
                            findZState = FindZState.FIND_Z_STORE;
                        }
                        break;
                    case FindZState.FIND_Z_STORE:
                        Logger.Instance.LogData(new LogData() { Description = "FIND_Z_STORE", Class = LogDataType.Debug });
                        // Z is homed before the offset is written.
                        m_gantry.Homing(Dimension.Z);
                        offsetZHeight = startZHeight - Zmax_threshold;
                        SetZOffsetFromMax(offsetZHeight, location, withCalPlate);
                        if (location == DeckStation.TipBox3)
                        {
                            // For TipBox3 only, the threshold at which the jump happened plus the
                            // increment is stored as the Z current limit; in the example above
                            // that is 800 + 20 = 820. SetGantryZTuningVar loads this value later.
                            m_gantry.WriteTeachPoint(Eeprom.Z_CURRENT_LIMIT_THRESHOLD, (_Start_current_limit + current_increment));
                        }
                        Logger.Instance.LogData(new LogData { Description = string.Format("Location = {0} , Starting Height = {1}, Ending Height = {2}, Height Difference = {3}, threshold = {4}",
                            location, startZHeight, Zmax_threshold, offsetZHeight, _Start_current_limit), Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = findZState.ToString(), 
                            Description = String.Format("Location = {0} , Starting Height = {1}, Ending Height = {2}, Height Difference = {3}, threshold = {4}", location, startZHeight, Zmax_threshold, offsetZHeight, _Start_current_limit) });
                        calibrationResult = true;
                        findZState = FindZState.FIND_Z_END;
                        break;
                    case FindZState.FIND_Z_END:
                    default:
                        Logger.Instance.LogData(new LogData() { Description = "FIND_Z_END", Class = LogDataType.Debug });
                        OnUpdateCalibrationData(new CalibrationUpdateData() { CurrentState = findZState.ToString(), IsCurrentProgressPass = calibrationResult });
                        IsWorking = false;
                        break;
                }
            }
            return calibrationResult;
        }

        /// <summary>
        /// Moves to the station's Z-probe XY, probes the hard stop, converts the result to a teach
        /// point, and subtracts Vision_Z_Offset. The overload with withCalPlate does the same using
        /// the plate-aware estimate and offset.
        /// </summary>
        public int FindTeachPointZ(DeckStation location)
        {
            int zTeachPoint = 0;
            GotoDefaultXYLocation(location);
            zTeachPoint = ConvertToTeachPoint(FindHardStopZ(location, false));
            return zTeachPoint - AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
        }

        public int FindTeachPointZ(DeckStation location, bool withCalPlate)
        {
            int zTeachPoint = 0;
            GotoDefaultXYLocation(location);
            zTeachPoint = ConvertToTeachPoint(FindHardStopZ(location, withCalPlate));
            return zTeachPoint - AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
        }

        /// <summary>
        /// Probes at the given start current, optionally moving to the probe XY first.
        /// FindZOffsetValueState uses it to probe repeatedly at one spot with falling thresholds.
        /// </summary>
        public int FindZHeightUsingMotorCurrent(DeckStation location, int startCurrent, bool autoMoveGantryToPosition)
        {

            if (autoMoveGantryToPosition)
            {
                GotoDefaultXYLocation(location);
            }
            return ConvertToTeachPoint(FindHardStopZUsingMotorCurrent(location, startCurrent));
        }

        /// <summary>
        /// Writes every formula field to its own gantry EEPROM key. The EEPROM overload of
        /// CalculatePhyDistanceFromImageLocationXcYctoXnYn reads the same keys, so a field added to
        /// one must also be added to the other.
        /// </summary>
        public void StoreBuildFormulaIntoEEPROM(BuildFormulaReturn formula)
        {
            m_gantry.WriteEepromFloat((int)prm.Manual_mYCY, formula.m__m_Y_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_cYCY, formula.c__m_Y_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_AyYPy, formula.A__Yphy_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_ByYPy, formula.B__Yphy_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_CyYPy, formula.C__Yphy_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_mXCX, formula.m__m_X_c_X);
            m_gantry.WriteEepromFloat((int)prm.Manual_cXCX, formula.c__m_X_c_X);
            m_gantry.WriteEepromFloat((int)prm.Manual_mXPx, formula.m__Xphy_Xpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_cXPx, formula.c__Xphy_Xpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_my0, formula.m_Y_0);
            m_gantry.WriteEepromFloat((int)prm.Manual_cy0, formula.c_Y_0);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_mY_Short, formula.Small_m__m_Y_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_cY_Short, formula.Small_c__m_Y_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_myYPy_Short, formula.Small_m__Yphy_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_cyYPy_Short, formula.Small_c__Yphy_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_mXCX_Short, formula.Small_m__m_X_c_X);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_cXCX_Short, formula.Small_c__m_X_c_X);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_mXPx_Short, formula.Small_m__Xphy_Xpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_cXPx_Short, formula.Small_c__Xphy_Xpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_my0_Short, formula.Small_m_Y_0);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_cy0_Short, formula.Small_c_Y_0);
            m_gantry.WriteEepromFloat((int)prm.Manual_minXPx_Short, formula.Small_MinXpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_minYPy_Short, formula.Small_MinYpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_maxXPx_Short, formula.Small_MaxXpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_maxYPy_Short, formula.Small_MaxYpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_C_Y_m, formula.Outer_Small_m__m_Y_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_C_Y_c, formula.Outer_Small_c__m_Y_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_P_m, formula.Outer_Small_m__Yphy_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_P_c, formula.Outer_Small_c__Yphy_c_Y);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_C_X_m, formula.Outer_Small_m__m_X_c_X);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_C_X_c, formula.Outer_Small_c__m_X_c_X);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_P_m, formula.Outer_Small_m__Xphy_Xpix);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_P_c, formula.Outer_Small_c__Xphy_Xpix);   
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_0_m, formula.Outer_Small_m_Y_0);
            m_gantry.WriteEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_0_c, formula.Outer_Small_c_Y_0);
        }
        /// <summary>
        /// Moves to the station's Z-probe point, sending Z to 0 first so the XY move happens at Z
        /// 0. The reagent plate and strip tube share one point. Stations not listed, including
        /// TipBox1, TipBox2 and TipBox4, go to X 0, Y 0.
        /// </summary>
        public void GotoDefaultXYLocation(DeckStation location)
        {
            int xLoc = 0;
            int yLoc = 0;

            double ZResolution = this.Calibration.GantryCalibration.ZResolution;
            switch (location)
            {
                case DeckStation.ThermalCycler:
                    xLoc = GetStationProperties(DeckStation.ThermalCycler).X_FindZHeight;
                    yLoc = GetStationProperties(DeckStation.ThermalCycler).Y_FindZHeight;
                    break;
                case DeckStation.TipBox3:
                    xLoc = GetStationProperties(DeckStation.TipBox3).X_FindZHeight;
                    yLoc = GetStationProperties(DeckStation.TipBox3).Y_FindZHeight;
                    break;
                case DeckStation.BufferPlate:
                    xLoc = GetStationProperties(DeckStation.BufferPlate).X_FindZHeight;
                    yLoc = GetStationProperties(DeckStation.BufferPlate).Y_FindZHeight;
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    xLoc = GetStationProperties(DeckStation.ReagentPlate).X_FindZHeight;
                    yLoc = GetStationProperties(DeckStation.ReagentPlate).Y_FindZHeight;
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    xLoc = GetStationProperties(DeckStation.BeadsAndBufferPlate).X_FindZHeight;
                    yLoc = GetStationProperties(DeckStation.BeadsAndBufferPlate).Y_FindZHeight;
                    break;
                case DeckStation.TubeHolder:
                    xLoc = GetStationProperties(DeckStation.TubeHolder).X_FindZHeight;
                    yLoc = GetStationProperties(DeckStation.TubeHolder).Y_FindZHeight;
                    break;
                default:
                    break;
            }

            m_gantry.Goto(Dimension.Z, 0);
            m_gantry.SafeGoto(xLoc, yLoc);
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - X:{1}, Y:{2}", location, xLoc, yLoc), AutoTeachState = AutoTeachState.GotoDefaultLocation });
        }

        /// <summary>
        /// Subtracts the tip-length offset and the auto-teach offset, both scaled by ZResolution,
        /// from a raw Z position. The sum is truncated once. Example: 52000 with offsets 2 and 1.5
        /// at ZResolution 400 gives 52000 - 1400 = 50600.
        /// </summary>
        public int ConvertToTeachPoint(int position)
        {
            int teachPoint = 0;
            double zResolution = this.Calibration.GantryCalibration.ZResolution;
            teachPoint = position - (int)((AutoTeachingInfo.CameraVariable.Tips_length_offset * zResolution) + (AutoTeachingInfo.CameraVariable.AutoTeach_Offset * zResolution));
            return teachPoint;
        }

        /// <summary>
        /// Probes the Z hard stop three times under two current limits and returns the smallest
        /// sample less the station's learned Z offset from EEPROM. Each probe saves the motor's max
        /// position, sends the hard-stop command, reads the max position back as the sample, and
        /// restores the saved value. A sample too far below the estimate is taken again. The first
        /// good sample lowers the first current limit. A later sample more than 100 steps from the
        /// one before it is averaged into it, and measuring restarts.
        /// </summary>
        public int FindHardStopZ(DeckStation location, bool withCalPlate)
        {
            byte deviceID = (byte)CanBusAddress.ZAxis;
            byte numMeasurements = 3; // number of times to measure hardstop
            int[] zSample = new int[numMeasurements];
            int zCurrentMax, prevMax, zMax, zOffsetFromMax, zThreshold;
            byte i; // just an index

            byte[] emptyArgs = new byte[1] { 0 };
            zCurrentMax = 0;
            zOffsetFromMax = 0;

            // The estimate is the station's Z_Height_Estimate plus Vision_Z_Offset, less the plate
            // thickness when probing the beads and buffer plate with the calibration plate.
            // Unlisted stations use the default values in the auto-teach info.
            switch (location)
            {
                case DeckStation.ThermalCycler:
                    zCurrentMax = GetStationProperties(DeckStation.ThermalCycler).ZmaxHeight;
                    zOffsetFromMax = GetStationProperties(DeckStation.ThermalCycler).Z_Height_Estimate + AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
                    break;
                case DeckStation.TipBox3:
                    zCurrentMax = GetStationProperties(DeckStation.TipBox3).ZmaxHeight;
                    zOffsetFromMax = GetStationProperties(DeckStation.TipBox3).Z_Height_Estimate + AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
                    break;
                case DeckStation.BufferPlate:
                    zCurrentMax = GetStationProperties(DeckStation.BufferPlate).ZmaxHeight;
                    zOffsetFromMax = GetStationProperties(DeckStation.BufferPlate).Z_Height_Estimate + AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    zCurrentMax = GetStationProperties(DeckStation.ReagentPlate).ZmaxHeight;
                    zOffsetFromMax = GetStationProperties(DeckStation.ReagentPlate).Z_Height_Estimate + AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    zCurrentMax = GetStationProperties(DeckStation.BeadsAndBufferPlate).ZmaxHeight;
                    if (withCalPlate)
                    {
                        zOffsetFromMax = GetStationProperties(DeckStation.BeadsAndBufferPlate).Z_Height_Estimate + AutoTeachingInfo.FormulaVariable.Vision_Z_Offset - AutoTeachingInfo.CalibrationPlate.PlateThickness;
                    }
                    else
                    {
                        zOffsetFromMax = GetStationProperties(DeckStation.BeadsAndBufferPlate).Z_Height_Estimate + AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
                    }
                    break;
                case DeckStation.TubeHolder:
                    zCurrentMax = GetStationProperties(DeckStation.TubeHolder).ZmaxHeight;
                    zOffsetFromMax = GetStationProperties(DeckStation.TubeHolder).Z_Height_Estimate + AutoTeachingInfo.FormulaVariable.Vision_Z_Offset;
                    break;
                default:
                    zCurrentMax = AutoTeachingInfo.FormulaVariable.Default_ZmaxHeight;
                    zOffsetFromMax = AutoTeachingInfo.FormulaVariable.Default_Z_Height_Estimate;
                    break;
            }

            // Second current limit: the user preference start value, or 1000 when no calibration
            // or preferences are loaded.
            zThreshold = 1000;
            if(Calibration != null)
            {
                if(Calibration.UserPreference != null)
                {
                    zThreshold = Calibration.UserPreference.AutoTeachZCurrentStart;
                }
            }

            Logger.Instance.LogData(new LogData { Description = String.Format("CurLimit threshold = {0}", zThreshold), Class = LogDataType.Debug });
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - ZMaxHeight:{1}, zEstimate:{2}, eepromCurLimitThreshold{3}", location, zCurrentMax, zOffsetFromMax, zThreshold), AutoTeachState = AutoTeachState.FindHardStopZ });
            m_gantry.SetTuning(deviceID, (byte)GeniusWaveTuning.WAVE_ZMotorCurLimit, zCurrentMax);
            m_gantry.SetTuning(deviceID, (byte)GeniusWaveTuning.WAVE_ZMotorCurLimit2, zThreshold);

            // i is a byte. A retake at i = 0 runs i-- to 255, and the loop's i++ wraps it back to
            // 0, so the same slot is measured again.
            for (i = 0; i < numMeasurements; i++)
            {
                if (this.IsUserAbortAutoTeach)
                {
                    base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                    // On abort, the estimate is returned instead of a measurement, and Z is not
                    // sent home.
                    return zOffsetFromMax;
                }
                prevMax = GetMaxRange(deviceID);
                m_gantry.CommandHandshake(deviceID, emptyArgs, (byte)GeniusWaveAPI.C_WAV_CMD_FIND_MOTOR_HARD_STOP, WaveDevice.Command.SETVAR);
                zSample[i] = GetMaxRange(deviceID);
                // Only samples more than Z_Height_Tolerence below the estimate are retaken. A
                // sample equally far above the estimate is kept and skips the checks below.
                if (Math.Abs(zSample[i] - zOffsetFromMax) > AutoTeachingInfo.FormulaVariable.Z_Height_Tolerence)
                {
                    if (zSample[i] < zOffsetFromMax)
                    {
                        Logger.Instance.LogData(new LogData { Description = String.Format("Z height detected wrongly, zSample[{0}] = {1} ,Z_estimate  ={2} ", i, zSample[i], zOffsetFromMax), Class = LogDataType.Debug });
                        this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Z height detected wrongly, zSample[{0}] = {1} ,Z_estimate  ={2} ", i, zSample[i], zOffsetFromMax), AutoTeachState = AutoTeachState.FindHardStopZ });
                        i--;
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        // After the first good sample, the first current limit is set to that
                        // sample less ZmaxHeight_MinusValue for the remaining probes.
                        m_gantry.SetTuning(deviceID, (byte)GeniusWaveTuning.WAVE_ZMotorCurLimit, zSample[i] - AutoTeachingInfo.FormulaVariable.ZmaxHeight_MinusValue);
                    }


                    if (i != 0)
                    {
                        Logger.Instance.LogData(new LogData { Description = String.Format("zSample[{1}] = {0}", zSample[i], i), Class = LogDataType.Debug });
                        Logger.Instance.LogData(new LogData { Description = String.Format("zSample[{1}] = {0}", zSample[i - 1], i - 1), Class = LogDataType.Debug });
                        this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - zSample[{1}] = {2}, zSample[{3}] = {4}", location, zSample[i], i, zSample[i - 1], i - 1), AutoTeachState = AutoTeachState.FindHardStopZ });
                        // When two samples are more than 100 steps apart, the earlier slot gets
                        // their mean and i becomes 0, so after the loop's increment measuring
                        // resumes at slot 1. Example: 50000 and 50300 put 50150 in slot 0.
                        if (Math.Abs(zSample[i] - zSample[i - 1]) > 100)
                        {
                            zSample[i - 1] = (zSample[i] + zSample[i - 1]) / 2;
                            Logger.Instance.LogData(new LogData { Description = String.Format("Z average, zSample[{1}] = {0}", zSample[i - 1], i - 1), Class = LogDataType.Debug });
                            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Z More than 100 steps, Location:{0} - zSample[{1}] = {2}, zSample[{3}] = {4}", location, zSample[i], i, zSample[i - 1], i - 1), AutoTeachState = AutoTeachState.FindHardStopZ });
                            i = 0;
                        }
                    }
                }
                // Restored after every probe, because the probe result is read from this same
                // setting.
                SetMaxRange(deviceID, prevMax);
            }

            // The smallest of the three samples is used. Z then goes to 0, and the offset learned
            // by FindZOffsetValueState is subtracted; a station with no stored offset entry
            // subtracts 0.
            zMax = zSample.Min(); // use the smallest
            m_gantry.Goto(Dimension.Z, 0);
            zOffsetFromMax = GetZOffsetFromMax(location, withCalPlate);
            Logger.Instance.LogData(new LogData { Description = String.Format("zOffsetFromMax = {0}", zOffsetFromMax), Class = LogDataType.Debug });
            zMax -= zOffsetFromMax; //offset
            Logger.Instance.LogData(new LogData { Description = String.Format("z_max = {0}", zMax), Class = LogDataType.Debug });
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - z_max = {1}", location, zMax), AutoTeachState = AutoTeachState.FindHardStopZ });
            return zMax;
        }

        /// <summary>
        /// Writes the learned offset to the station's key. All four tip boxes share one key, and
        /// the beads and buffer plate writes the same value to both its with-plate and
        /// without-plate keys. Unlisted stations are ignored.
        /// </summary>
        private void SetZOffsetFromMax(int tempZDifferenceStartVsEnd, DeckStation location, bool withCalPlate)
        {
            switch(location)
            {
                case DeckStation.ThermalCycler:
                    m_gantry.WriteTeachPoint((int)prm.Manual_ThermalCyclerCP_ZOffset, tempZDifferenceStartVsEnd);
                    break;
                case DeckStation.BufferPlate:
                    m_gantry.WriteTeachPoint((int)prm.Manual_BufferPlateCP_ZOffset, tempZDifferenceStartVsEnd);
                    break;
                case DeckStation.TipBox1:
                case DeckStation.TipBox2:
                case DeckStation.TipBox3:
                case DeckStation.TipBox4:
                    m_gantry.WriteTeachPoint((int)prm.Manual_TipBoxCP_ZOffset, tempZDifferenceStartVsEnd);
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    m_gantry.WriteTeachPoint((int)prm.Manual_BeadsAndBufferPlateCP_ZOffset_WithPlate, tempZDifferenceStartVsEnd);
                    m_gantry.WriteTeachPoint((int)prm.Manual_BeadsAndBufferPlateCP_ZOffset, tempZDifferenceStartVsEnd);
                    break;               
                case DeckStation.ReagentPlate:
                    m_gantry.WriteTeachPoint((int)prm.Manual_ReagentPlateCP_ZOffset, tempZDifferenceStartVsEnd);
                    break;
                case DeckStation.TubeHolder:
                    m_gantry.WriteTeachPoint((int)prm.Manual_TubeHolderCP_ZOffset, tempZDifferenceStartVsEnd);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the offset that SetZOffsetFromMax wrote. Among the tip boxes, only TipBox3 reads
        /// the shared key here. The beads and buffer plate picks its key from withCalPlate. Other
        /// stations get 0.
        /// </summary>
        public int GetZOffsetFromMax(DeckStation location, bool withCalPlate)
        {
            int zOffsetFromMax = 0;
            switch (location)
            {
                case DeckStation.ThermalCycler:
                    zOffsetFromMax = m_gantry.ReadEepromInteger((int)prm.Manual_ThermalCyclerCP_ZOffset, false);
                    break;
                case DeckStation.TipBox3:
                    zOffsetFromMax = m_gantry.ReadEepromInteger((int)prm.Manual_TipBoxCP_ZOffset, false);
                    break;
                case DeckStation.BufferPlate:
                    zOffsetFromMax = m_gantry.ReadEepromInteger((int)prm.Manual_BufferPlateCP_ZOffset, false);
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    zOffsetFromMax = m_gantry.ReadEepromInteger((int)prm.Manual_ReagentPlateCP_ZOffset, false);
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    if (withCalPlate)
                    {
                        zOffsetFromMax = m_gantry.ReadEepromInteger((int)prm.Manual_BeadsAndBufferPlateCP_ZOffset_WithPlate, false);
                    }
                    else
                    {
                        zOffsetFromMax = m_gantry.ReadEepromInteger((int)prm.Manual_BeadsAndBufferPlateCP_ZOffset, false);
                    }
                    break;
                case DeckStation.TubeHolder:
                    zOffsetFromMax = m_gantry.ReadEepromInteger((int)prm.Manual_TubeHolderCP_ZOffset, false);
                    break;
                default:
                    zOffsetFromMax = 0;
                    break;
            }
            return zOffsetFromMax;
        }

        /// <summary>
        /// Like FindHardStopZ, but with a caller-chosen second current limit and no check against
        /// an estimate. It makes three probes, the first of which lowers the first current limit,
        /// and returns the smallest sample as raw steps with no offset subtracted. On abort it
        /// returns the first current limit value instead of a sample.
        /// </summary>
        public int FindHardStopZUsingMotorCurrent(DeckStation location, int startCurrent)
        {
            byte deviceID = (byte)CanBusAddress.ZAxis;
            byte numMeasurements = 3; // number of times to measure hardstop
            int[] zSample = new int[numMeasurements];
            int zCurrentMax, prevMax, zMax;
            byte i; // just an index           

            byte[] emptyArgs = new byte[1] { 0 };
            zCurrentMax = 0;

            switch (location)
            {
                case DeckStation.ThermalCycler:
                    zCurrentMax = GetStationProperties(DeckStation.ThermalCycler).ZmaxHeight;
                    break;
                case DeckStation.TipBox3:
                    zCurrentMax = GetStationProperties(DeckStation.TipBox3).ZmaxHeight;
                    break;
                case DeckStation.BufferPlate:
                    zCurrentMax = GetStationProperties(DeckStation.BufferPlate).ZmaxHeight;
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    zCurrentMax = GetStationProperties(DeckStation.ReagentPlate).ZmaxHeight;
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    zCurrentMax = GetStationProperties(DeckStation.BeadsAndBufferPlate).ZmaxHeight;
                    break;
                case DeckStation.TubeHolder:
                    zCurrentMax = GetStationProperties(DeckStation.TubeHolder).ZmaxHeight;
                    break;
                default:
                    zCurrentMax = AutoTeachingInfo.FormulaVariable.Default_ZmaxHeight;
                    break;
            }
            m_gantry.SetTuning(deviceID, (byte)GeniusWaveTuning.WAVE_ZMotorCurLimit, zCurrentMax);
            m_gantry.SetTuning(deviceID, (byte)GeniusWaveTuning.WAVE_ZMotorCurLimit2, startCurrent);

            for (i = 0; i < numMeasurements; i++)
            {
                if (this.IsUserAbortAutoTeach)
                {
                    base.ShowDebugMessage(string.Format("{0}, IsUserAbortAutoTeach = true", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")));
                    return zCurrentMax;
                }
                prevMax = GetMaxRange(deviceID);
                m_gantry.CommandHandshake(deviceID, emptyArgs, (byte)GeniusWaveAPI.C_WAV_CMD_FIND_MOTOR_HARD_STOP, WaveDevice.Command.SETVAR);
                zSample[i] = GetMaxRange(deviceID);
                
                if (i == 0)
                {
                    m_gantry.SetTuning(deviceID, (byte)GeniusWaveTuning.WAVE_ZMotorCurLimit, zSample[i] - AutoTeachingInfo.FormulaVariable.ZmaxHeight_MinusValue);
                }


                if (i != 0)
                {
                    Logger.Instance.LogData(new LogData { Description = String.Format("zSample[{1}] = {0}", zSample[i], i), Class = LogDataType.Debug });
                    Logger.Instance.LogData(new LogData { Description = String.Format("zSample[{1}] = {0}", zSample[i - 1], i - 1), Class = LogDataType.Debug });
                    this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - zSample[{1}] = {2}, zSample[{3}] = {4}", location, zSample[i], i, zSample[i - 1], i - 1), AutoTeachState = AutoTeachState.FindHardStopZ });
                }

                SetMaxRange(deviceID, prevMax);
            }

            zMax = zSample.Min(); // use the smallest
            m_gantry.Goto(Dimension.Z, 0);
            
            Logger.Instance.LogData(new LogData { Description = String.Format("z_max = {0}", zMax), Class = LogDataType.Debug });
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - z_max = {1}", location, zMax), AutoTeachState = AutoTeachState.FindHardStopZ });
            return zMax;
        }

        /// <summary>
        /// Reads the motor's max position tuning as a 32-bit integer from the first four reply
        /// bytes. The hard-stop probes read their result from this setting.
        /// </summary>
        public int GetMaxRange(byte deviceID)
        {
            byte[] data = m_gantry.ReadTuning(deviceID, (byte)GeniusWaveTuning.WAVE_MotorMaxPosition);
            return BitConverter.ToInt32(data, 0);
        }

        public void SetMaxRange(byte deviceID, int value)
        {
            m_gantry.SetTuning(deviceID, (byte)GeniusWaveTuning.WAVE_MotorMaxPosition, value);
        }

        /// <summary>
        /// Moves to the station's camera XY: its vision default with Vision_Y_Offset added to Y.
        /// Unlisted stations go to X 0, Y 0. Unlike GotoDefaultXYLocation, Z is not moved first, so
        /// callers set Z afterwards.
        /// </summary>
        public void GotoVisionDefaultXYLocation(DeckStation location)
        {
            int xLoc = 0;
            int yLoc = 0;

            switch (location)
            {
                case DeckStation.ThermalCycler:
                    xLoc = GetStationProperties(DeckStation.ThermalCycler).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.ThermalCycler).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TipBox1:
                    xLoc = GetStationProperties(DeckStation.TipBox1).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox1).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset; 
                    break;
                case DeckStation.TipBox3:
                    xLoc = GetStationProperties(DeckStation.TipBox3).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox3).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TipBox2:
                    xLoc = GetStationProperties(DeckStation.TipBox2).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox2).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TipBox4:
                    xLoc = GetStationProperties(DeckStation.TipBox4).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox4).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.BufferPlate:
                    xLoc = GetStationProperties(DeckStation.BufferPlate).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.BufferPlate).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    xLoc = GetStationProperties(DeckStation.ReagentPlate).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.ReagentPlate).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    xLoc = GetStationProperties(DeckStation.BeadsAndBufferPlate).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.BeadsAndBufferPlate).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TubeHolder:
                    xLoc = GetStationProperties(DeckStation.TubeHolder).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TubeHolder).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
            }
            m_gantry.SafeGoto(xLoc, yLoc);
            Logger.Instance.LogData(new LogData() { Description = String.Format("{0}, {1}", xLoc, yLoc), Class = LogDataType.Debug });
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - X:{1}, Y:{2}", location, xLoc, yLoc), AutoTeachState = AutoTeachState.AutoTeachDeck_MoveDefaultLocation });
        }

        /// <summary>
        /// Same point as GotoVisionDefaultXYLocation, but Y moves a further (attemptCounts + 1)
        /// resolution steps. The resolution is truncated before multiplying. Example: attempt 2
        /// with YResolution 80.6 adds 3 × 80 = 240 steps.
        /// </summary>
        public void GotoVisionRetryXYLocation(DeckStation location, int attemptCounts)
        {
            int xLoc = 0;
            int yLoc = 0;

            int retryAttempts = attemptCounts + 1;
            int moveYCount = retryAttempts * (int)this.Calibration.GantryCalibration.YResolution;
            Logger.Instance.LogData(new LogData { Description = String.Format("Retry with Y location offset = {0} steps, retry Attempt:{1}", moveYCount, retryAttempts), Class = LogDataType.Debug });
            switch (location)
            {
                case DeckStation.ThermalCycler:
                    xLoc = GetStationProperties(DeckStation.ThermalCycler).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.ThermalCycler).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TipBox1:
                    xLoc = GetStationProperties(DeckStation.TipBox1).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox1).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset; 
                    break;
                case DeckStation.TipBox3:
                    xLoc = GetStationProperties(DeckStation.TipBox3).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox3).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TipBox2:
                    xLoc = GetStationProperties(DeckStation.TipBox2).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox2).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TipBox4:
                    xLoc = GetStationProperties(DeckStation.TipBox4).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TipBox4).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.BufferPlate:
                    xLoc = GetStationProperties(DeckStation.BufferPlate).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.BufferPlate).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    xLoc = GetStationProperties(DeckStation.ReagentPlate).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.ReagentPlate).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    xLoc = GetStationProperties(DeckStation.BeadsAndBufferPlate).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.BeadsAndBufferPlate).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
                case DeckStation.TubeHolder:
                    xLoc = GetStationProperties(DeckStation.TubeHolder).X_VisionDefault;
                    yLoc = GetStationProperties(DeckStation.TubeHolder).Y_VisionDefault + AutoTeachingInfo.FormulaVariable.Vision_Y_Offset;
                    break;
            }

            yLoc = yLoc + moveYCount;
            m_gantry.SafeGoto(xLoc, yLoc);
            Logger.Instance.LogData(new LogData() { Description = String.Format("{0}, {1}, retry Attempt:{2}", xLoc, yLoc, retryAttempts), Class = LogDataType.Debug });
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - X:{1}, Y:{2}, Attempt:{3}", location, xLoc, yLoc, retryAttempts), AutoTeachState = AutoTeachState.AutoTeachDeck_MoveDefaultLocation });
        }

        public void LoadTeachMarkJob(DeckStation location)
        {
           LoadTeachMarkJob(location, false);
        }

        /// <summary>
        /// Loads the camera job for a station. The tip boxes use the tip box job, as does the beads
        /// and buffer plate unless integratedCalPlate selects its own job. An unlisted station
        /// loads no job and is only reported. The final load-finished message is sent in every
        /// case.
        /// </summary>
        public void LoadTeachMarkJob(DeckStation location, bool integratedCalPlate)
        {
            switch (location)
            {
                case DeckStation.ThermalCycler:
                    Logger.Instance.LogData(new LogData { Description = "Load ThermalCycler Job...", Class = LogDataType.Debug });
                    CameraJobSetup(CameraJob.ThermalCycler);
                    Logger.Instance.LogData(new LogData { Description = "Load Job Finished...", Class = LogDataType.Debug });
                    break;
                case DeckStation.TipBox1:
                    Logger.Instance.LogData(new LogData { Description = "Load TipBox1 Job...", Class = LogDataType.Debug });
                    CameraJobSetup(CameraJob.TipBox);
                    Logger.Instance.LogData(new LogData { Description = "Load Job Finished...", Class = LogDataType.Debug });
                    break;
                case DeckStation.TipBox2:
                case DeckStation.TipBox3:
                case DeckStation.TipBox4:
                    Logger.Instance.LogData(new LogData { Description = String.Format("Load {0} Job...", location), Class = LogDataType.Debug });
                    CameraJobSetup(CameraJob.TipBox);
                    Logger.Instance.LogData(new LogData { Description = "Load Job Finished...", Class = LogDataType.Debug });
                    break;
                case DeckStation.BufferPlate:
                    Logger.Instance.LogData(new LogData { Description = "Load BufferPlate Job...", Class = LogDataType.Debug });
                    CameraJobSetup(CameraJob.HSM);
                    Logger.Instance.LogData(new LogData { Description = "Load Job Finished...", Class = LogDataType.Debug });
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    Logger.Instance.LogData(new LogData { Description = "Load ReagentPlate Job...", Class = LogDataType.Debug });
                    CameraJobSetup(CameraJob.ReagentPlate);
                    Logger.Instance.LogData(new LogData { Description = "Load Job Finished...", Class = LogDataType.Debug });
                    break;
                case DeckStation.BeadsAndBufferPlate:
                    Logger.Instance.LogData(new LogData { Description = "Load BeadsAndBufferPlate Job...", Class = LogDataType.Debug });
                    if (integratedCalPlate)
                    {
                        CameraJobSetup(CameraJob.IntegratedBeadsAndBuffer);
                    }
                    else
                    {
                        CameraJobSetup(CameraJob.TipBox);
                    }
                    Logger.Instance.LogData(new LogData { Description = "Load Job Finished...", Class = LogDataType.Debug });
                    break;
                case DeckStation.TubeHolder:
                    Logger.Instance.LogData(new LogData { Description = "Load TubeHolder Job...", Class = LogDataType.Debug });
                    CameraJobSetup(CameraJob.TubeHolder);
                    Logger.Instance.LogData(new LogData { Description = "Load Job Finished...", Class = LogDataType.Debug });
                    break;
                default:
                    this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - Undefined location.", location), AutoTeachState = AutoTeachState.AutoTeachDeck_LoadTeachJob });
                    break;
            }

            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - Load Job Finished.", location), AutoTeachState = AutoTeachState.AutoTeachDeck_LoadTeachJob });
        }

        /// <summary>
        /// Executes the loaded job, reads its text reply in eight-byte chunks, and splits the text
        /// on commas. Fields are not trimmed, so callers compare and parse them exactly as sent.
        /// </summary>
        private string[] RunCameraJobReturnString()
        {
            UInt16 offset = 0;
            StringBuilder builder = new StringBuilder();
            int length = 0;
            byte[] convertedLengthBitArray = new byte[4];

            /* retrieve barcode from barcode reader */
            Logger.Instance.LogData(new LogData { Description = "Send barcode command...", Class = LogDataType.Debug });
            CameraJobExecute();

            Logger.Instance.LogData(new LogData { Description = "Get length...", Class = LogDataType.Debug });
            // The value from CameraGetResponseLength is turned into bytes, reversed, and read back
            // from bytes 2 and 3. On a little-endian host this swaps the low two bytes and drops
            // the high two; for example, 0x0134 becomes 0x3401.
            length = this.CameraGetResponseLength();
            convertedLengthBitArray = BitConverter.GetBytes(length);
            Array.Reverse(convertedLengthBitArray);
            length = BitConverter.ToUInt16(convertedLengthBitArray, 2);
            offset = 0;

            byte[] data = new byte[8];
            for (; offset < length; offset += 8)
            {
                Logger.Instance.LogData(new LogData { Description = String.Format("{0}", offset), Class = LogDataType.Debug });
                data = this.BarcodeGetResponseEx((Int16)offset);
                // Decodes each chunk with Encoding.Default. Extra bytes in the last chunk stay in
                // the text and end up in the last field.
                builder.Append(Encoding.Default.GetString(data, 0, data.Count()));
            }
            Logger.Instance.LogData(new LogData { Description = String.Format("text: {0}", builder.ToString()), Class = LogDataType.Debug });
            string[] data_string = builder.ToString().Split(',');
            return data_string;
        }

        /// <summary>
        /// Parses a teach-mark reply. Field 1 must be exactly "true", fields 2 and 3 are the
        /// pattern match point, and fields 4 to 7 are two corner points. Success needs at least
        /// eight fields, no zero corner value, and both the two corner Xs and the two corner Ys
        /// within XY_AllowPixel of each other. Example: corner Xs of 300 and 306 with an allowance
        /// of 5 fail.
        /// </summary>
        private TeachPointReturn RunTeachMarkJob(DeckStation location)
        {
            TeachPointReturn tpr = new TeachPointReturn();
            string[] data_string = RunCameraJobReturnString();
            tpr.Result = true;
            tpr.Xc = 0;
            tpr.Yc = 0;
            tpr.X1 = 0;
            tpr.X2 = 0;
            tpr.Y1 = 0;
            tpr.Y2 = 0;
            bool successful = false;
            UInt32 resultPoistion = 0;
            string stringTrue = "true";
            double patternMatchX, patternMatchY;
            Double XY_allow = AutoTeachingInfo.CameraVariable.XY_AllowPixel;
            UInt32 locationTrawCount = DATA_XY_ARRAY_SIZE - 1;
            byte expectedStringLength = 8;
            if (data_string.Length >= expectedStringLength)
            {
                Logger.Instance.LogData(new LogData { Description = String.Format("String Length , Read back Length = {0}, Expected Length = {1}", data_string.Length, expectedStringLength), Class = LogDataType.Debug });
                // resultPoistion + 1 is field 1. Field 0 is not read.
                string resultString = data_string[resultPoistion + 1];
                if (string.Equals(resultString, stringTrue))
                {
                    successful = true;
                    patternMatchX = double.Parse(data_string[2]);
                    patternMatchY = double.Parse(data_string[3]);
                    double[] locationTraw = new double[locationTrawCount];
                    locationTraw[0] = double.Parse(data_string[4]);
                    locationTraw[1] = double.Parse(data_string[5]);
                    locationTraw[2] = double.Parse(data_string[6]);
                    locationTraw[3] = double.Parse(data_string[7]);
                    for (byte locationTawAttempt = 0; locationTawAttempt < locationTrawCount; locationTawAttempt++)
                    {
                        // A zero in any corner value counts as no detection and fails the run.
                        if (locationTraw[locationTawAttempt] == 0)
                        {
                            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - locationTrawOp[{1}] is equal to zero.", location, locationTawAttempt), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
                            successful = false;
                            break;
                        }
                    }
                    if (successful)
                    {
                        if (Math.Abs(locationTraw[0] - locationTraw[2]) > XY_allow)
                        {
                            Logger.Instance.LogData(new LogData { Description = String.Format("X more than {0} pixels {1} {2}", XY_allow, locationTraw[0], locationTraw[2]), Class = LogDataType.Debug });
                            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - X more than {1} pixels {2} {3}.", location, XY_allow, locationTraw[0], locationTraw[2]), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
                            successful = false;
                        }

                        if (Math.Abs(locationTraw[1] - locationTraw[3]) > XY_allow)
                        {
                            Logger.Instance.LogData(new LogData { Description = String.Format("Y more than {0} pixels {1} {2}", XY_allow, locationTraw[1], locationTraw[3]), Class = LogDataType.Debug });
                            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - Y more than {1} pixels {2} {3}.", location, XY_allow, locationTraw[1], locationTraw[3]), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
                            successful = false;
                        }
                    }

                    // Corner fields are copied only on full success. A failed run returns all
                    // zeros with Result false.
                    if (successful)
                    {
                        tpr.Xc = patternMatchX;
                        tpr.Yc = patternMatchY;
                        tpr.X1 = locationTraw[0];
                        tpr.X2 = locationTraw[2];
                        tpr.Y1 = locationTraw[1];
                        tpr.Y2 = locationTraw[3];
                    }
                }

                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0} - patternMatchX:{1}, patternMatchY:{2}, locationTrawOp[0]:{3}, locationTrawOp[1]:{4}, locationTrawOp[2]:{5}, locationTrawOp[3]:{6}, Result:{7}", location, tpr.Xc, tpr.Yc, tpr.X1, tpr.Y1, tpr.X2, tpr.Y2, tpr.Result), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
            }
            else
            {
                Logger.Instance.LogData(new LogData { Description = String.Format("Incompatible String Length , Read back Length = {0}, Expected Length = {1}", data_string.Length, expectedStringLength), Class = LogDataType.Debug });
                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Incompatible String Length , Read back Length = {0}, Expected Length = {1}", data_string.Length, expectedStringLength), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
                successful = false;
                
            }
            tpr.Result = successful;
            return tpr;
        }

        /// <summary>
        /// Parses a tip reply of at least ten fields: score, X pixel and Y pixel for the whole
        /// pattern in fields 1 to 3, for the tip middle in 4 to 6, and for the tip end in 7 to 9. A
        /// shorter reply is reported, and the result is returned unfilled. A non-integer field
        /// throws from Int32.Parse.
        /// </summary>
        private CalibrateTipReturn ProcessTipPatternMatchJob()
        {
            CalibrateTipReturn tpr = new CalibrateTipReturn();
            string[] data_string = RunCameraJobReturnString();
            byte expectedStringLength = TIP_TRIAL_MAX_COUNTS;
            if (data_string.Length >= expectedStringLength)
            {
                tpr.PatternMatchScore = Int32.Parse(data_string[1]);
                tpr.PatternMatchXpix = Int32.Parse(data_string[2]);
                tpr.PatternMatchYpix = Int32.Parse(data_string[3]);

                tpr.PatternMatchTipMidScore = Int32.Parse(data_string[4]);
                tpr.PatternMatchTipMidXpix = Int32.Parse(data_string[5]);
                tpr.PatternMatchTipMidYpix = Int32.Parse(data_string[6]);

                tpr.PatternMatchTipEndScore = Int32.Parse(data_string[7]);
                tpr.PatternMatchTipEndXpix = Int32.Parse(data_string[8]);
                tpr.PatternMatchTipEndYpix = Int32.Parse(data_string[9]);
                Logger.Instance.LogData(new LogData { Description = String.Format("Tip ReturnScore = {0}, X = {1}, Y = {2}, TipMidScore = {3}, TipMidX = {4}, TipMidY = {5}, TipEndScore{6}, TipEndX = {7}, TipEndY = {8}",
                    tpr.PatternMatchScore, tpr.PatternMatchXpix, tpr.PatternMatchYpix, tpr.PatternMatchTipMidScore, tpr.PatternMatchTipMidXpix, tpr.PatternMatchTipMidYpix, 
                    tpr.PatternMatchTipEndScore, tpr.PatternMatchTipEndXpix, tpr.PatternMatchTipEndYpix), Class = LogDataType.Debug });
            }
            else
            {
                Logger.Instance.LogData(new LogData { Description = String.Format("Incompatible String Length , Read back Length = {0}, Expected Length = {1}", data_string.Length, expectedStringLength), Class = LogDataType.Debug });
                this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Incompatible String Length , Read back Length = {0}, Expected Length = {1}", data_string.Length, expectedStringLength), AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });
            }
            return tpr;
        }


        private BuildFormulaReturn ProcessCalibrationBuildFormulaJob(out bool foundCenter)
        {
            return ProcessCalibrationBuildFormulaJob(0, out foundCenter);
                
        }

        /// <summary>
        /// Parses a calibration-plate reply of at least 52 fields and tries to build a formula.
        /// Field 1 must be "true", and fields 2 and 3 are the pattern center. Dot k has its X at
        /// field 5 + 3k and its Y at 6 + 3k, so fields 4, 7, 10 and so on are not read. Missing
        /// dots or an off-center pattern move the gantry using the default formula and fail the
        /// run. A centered pattern builds a new formula, moves by its correction, and succeeds only
        /// if that correction is exactly zero.
        /// </summary>
        private BuildFormulaReturn ProcessCalibrationBuildFormulaJob(int attemptCount, out bool foundCenter)
        {
            foundCenter = false;
            BuildFormulaReturn tpr = new BuildFormulaReturn();
            string[] data_string = RunCameraJobReturnString();
            tpr.Result = false;
            UInt32 resultPoistion = 0;
            string stringTrue = "true";
            Double XY_allow = AutoTeachingInfo.CameraVariable.XY_AllowPoint;
            double patternMatchX, patternMatchY;            
            UInt32 outerdotCount = 16;
            UInt32 dataTypeCount = 2;
            // Sixteen dots at three fields each, after four leading fields: 4 + 16 × 3 = 52.
            byte expectedStringLength = 52;
            if (data_string.Length >= expectedStringLength)
            {
                string resultString = data_string[resultPoistion + 1];            
                if (string.Equals(resultString, stringTrue))
                {
                    tpr.Result = true;
                    patternMatchX = double.Parse(data_string[2]);
                    patternMatchY = double.Parse(data_string[3]);
                    float[,] dotCenter = new float[outerdotCount, dataTypeCount];
                    float[] dotCenterX = new float[outerdotCount];
                    float[] dotCenterY = new float[outerdotCount];

                    dotCenter[0, 0] = float.Parse(data_string[5]);
                    dotCenter[0, 1] = float.Parse(data_string[6]);
                    dotCenter[1, 0] = float.Parse(data_string[8]);
                    dotCenter[1, 1] = float.Parse(data_string[9]);
                    dotCenter[2, 0] = float.Parse(data_string[11]);
                    dotCenter[2, 1] = float.Parse(data_string[12]);
                    dotCenter[3, 0] = float.Parse(data_string[14]);
                    dotCenter[3, 1] = float.Parse(data_string[15]);
                    dotCenter[4, 0] = float.Parse(data_string[17]);
                    dotCenter[4, 1] = float.Parse(data_string[18]);
                    dotCenter[5, 0] = float.Parse(data_string[20]);
                    dotCenter[5, 1] = float.Parse(data_string[21]);
                    dotCenter[6, 0] = float.Parse(data_string[23]);
                    dotCenter[6, 1] = float.Parse(data_string[24]);
                    dotCenter[7, 0] = float.Parse(data_string[26]);
                    dotCenter[7, 1] = float.Parse(data_string[27]);
                    dotCenter[8, 0] = float.Parse(data_string[29]);
                    dotCenter[8, 1] = float.Parse(data_string[30]);
                    dotCenter[9, 0] = float.Parse(data_string[32]);
                    dotCenter[9, 1] = float.Parse(data_string[33]);
                    dotCenter[10, 0] = float.Parse(data_string[35]);
                    dotCenter[10, 1] = float.Parse(data_string[36]);
                    dotCenter[11, 0] = float.Parse(data_string[38]);
                    dotCenter[11, 1] = float.Parse(data_string[39]);
                    dotCenter[12, 0] = float.Parse(data_string[41]);
                    dotCenter[12, 1] = float.Parse(data_string[42]);
                    dotCenter[13, 0] = float.Parse(data_string[44]);
                    dotCenter[13, 1] = float.Parse(data_string[45]);
                    dotCenter[14, 0] = float.Parse(data_string[47]);
                    dotCenter[14, 1] = float.Parse(data_string[48]);
                    dotCenter[15, 0] = float.Parse(data_string[50]);
                    dotCenter[15, 1] = float.Parse(data_string[51]);

                    // A zero anywhere marks the run failed. break leaves only the inner loop, so
                    // later dots are still checked but cannot change the result.
                    for (byte dotAttempt = 0; dotAttempt < outerdotCount; dotAttempt++)
                    {
                        for (byte dataType = 0; dataType < dataTypeCount; dataType++)
                        {
                            if (dotCenter[dotAttempt, dataType] == 0)
                            {
                                tpr.Result = false;
                                break;
                            }
                        }

                    }

                    // The pattern center must be within XY_AllowPoint of the image center on both
                    // axes. Otherwise the default formula from the auto-teach info turns the pixel
                    // offset into a gantry move toward the center, and the run fails.
                    if (!tpr.Result || Math.Abs(patternMatchX - AutoTeachingInfo.CameraVariable.ImageCenterPoint_X) > XY_allow || Math.Abs(patternMatchY - AutoTeachingInfo.CameraVariable.ImageCenterPoint_Y) > XY_allow)
                    {
                        double X_finalDistFromCenter = 0;
                        double Y_finalDistFromCenter = 0;
                        CalculatePhyDistanceFromImageLocationXcYctoXnYnUseXMLDefault(AutoTeachingInfo.CameraVariable.ImageCenterPoint_X, AutoTeachingInfo.CameraVariable.ImageCenterPoint_Y, patternMatchX, patternMatchY, out X_finalDistFromCenter, out Y_finalDistFromCenter);
                        int diff_X, diff_Y;
                        MoveGantryXYfromCurrentPosition(X_finalDistFromCenter, Y_finalDistFromCenter, out diff_X, out diff_Y);
                        Logger.Instance.LogData(new LogData { Description = "Recentering...", Class = LogDataType.Debug });
                        tpr.Result = false;
                    }
                    else
                    {
                        // tpr.Result is always true at this point, so foundCenter is set for every
                        // centered run with all dots found.
                        if (tpr.Result)
                        {
                            foundCenter = true;
                        }
                        for (byte dotAttempt = 0; dotAttempt < outerdotCount; dotAttempt++)
                        {
                            dotCenterX[dotAttempt] = dotCenter[dotAttempt, 0];
                            dotCenterY[dotAttempt] = dotCenter[dotAttempt, 1];
                        }

                        // BuildFormula's result replaces tpr. Its Result is true from BuildFormula
                        // and is then overwritten by the zero-move test below.
                        tpr = BuildFormula(dotCenterX[0], dotCenterY[0], dotCenterX[1], dotCenterY[1], dotCenterX[2], dotCenterY[2],
                            dotCenterX[3], dotCenterY[3], dotCenterX[4], dotCenterY[4], dotCenterX[5], dotCenterY[5], dotCenterX[6],
                            dotCenterY[6], dotCenterX[7], dotCenterY[7], dotCenterX[8], dotCenterY[8], dotCenterX[9], dotCenterY[9],
                            dotCenterX[10], dotCenterY[10], dotCenterX[11], dotCenterY[11], dotCenterX[12], dotCenterY[12], dotCenterX[13],
                            dotCenterY[13], dotCenterX[14], dotCenterY[14], dotCenterX[15], dotCenterY[15]);
                        
                        double tempX = 0;
                        double tempY = 0;
                        CalculatePhyDistanceFromImageLocationXcYctoXnYnRealTime(AutoTeachingInfo.CameraVariable.ImageCenterPoint_X, AutoTeachingInfo.CameraVariable.ImageCenterPoint_Y, patternMatchX, patternMatchY, out tempX, out tempY, tpr);
                        int diffX_Temp, diffY_Temp;
                        MoveGantryXYfromCurrentPosition(tempX, tempY, out diffX_Temp, out diffY_Temp);
                        // Success needs an exact zero distance on both axes. That happens, for
                        // instance, when the pattern center equals the image center point, since
                        // both points are converted with the same formula.
                        if((tempX == 0) && (tempY == 0))
                        {
                            tpr.Result = true;
                        }
                        else
                        {
                            tpr.Result = false;
                        }
                    }
                }
                else
                {
                    // No "true" result: move to a retry point further along Y on the beads and
                    // buffer plate, and fail this run.
                    GotoVisionRetryXYLocation(DeckStation.BeadsAndBufferPlate, attemptCount);
                    Logger.Instance.LogData(new LogData { Description = "Move To Default BB Center again", Class = LogDataType.Debug });
                }
            }
            else
            {
                Logger.Instance.LogData(new LogData { Description = String.Format("Incompatible String Length , Read back Length = {0}, Expected Length = {1}", data_string.Length, expectedStringLength), Class = LogDataType.Debug });
                tpr.Result = false;
            }

            return tpr;
        }

        /// <summary>
        /// Loads the formula written by StoreBuildFormulaIntoEEPROM, one EEPROM read per field, and
        /// converts with it. AutoTeachDeckState uses this overload for every teach run.
        /// </summary>
        public void CalculatePhyDistanceFromImageLocationXcYctoXnYn(double Xc, double Yc, double Xn, double Yn, out double XfromCenter, out double YfromCenter)
        {
            BuildFormulaReturn tempFormula = new BuildFormulaReturn();

            tempFormula.m__m_Y_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_mYCY);
            tempFormula.c__m_Y_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_cYCY);
            tempFormula.A__Yphy_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_AyYPy);
            tempFormula.B__Yphy_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_ByYPy);
            tempFormula.C__Yphy_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_CyYPy);
            tempFormula.m__m_X_c_X = m_gantry.ReadEepromFloat((int)prm.Manual_mXCX);
            tempFormula.c__m_X_c_X = m_gantry.ReadEepromFloat((int)prm.Manual_cXCX);
            tempFormula.m__Xphy_Xpix = m_gantry.ReadEepromFloat((int)prm.Manual_mXPx);
            tempFormula.c__Xphy_Xpix = m_gantry.ReadEepromFloat((int)prm.Manual_cXPx);
            tempFormula.m_Y_0 = m_gantry.ReadEepromFloat((int)prm.Manual_my0);
            tempFormula.c_Y_0 = m_gantry.ReadEepromFloat((int)prm.Manual_cy0);
            //Small dots
            tempFormula.Small_m__m_Y_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_mY_Short);
            tempFormula.Small_c__m_Y_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_cY_Short);
            tempFormula.Small_m__Yphy_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_myYPy_Short);
            tempFormula.Small_c__Yphy_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_cyYPy_Short);
            tempFormula.Small_m__m_X_c_X = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_mXCX_Short);
            tempFormula.Small_c__m_X_c_X = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_cXCX_Short);
            tempFormula.Small_m__Xphy_Xpix = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_mXPx_Short);
            tempFormula.Small_c__Xphy_Xpix = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_cXPx_Short);
            tempFormula.Small_m_Y_0 = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_my0_Short);
            tempFormula.Small_c_Y_0 = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_cy0_Short);         
            tempFormula.Small_MinXpix = m_gantry.ReadEepromFloat((int)prm.Manual_minXPx_Short);
            tempFormula.Small_MinYpix = m_gantry.ReadEepromFloat((int)prm.Manual_minYPy_Short);
            tempFormula.Small_MaxXpix = m_gantry.ReadEepromFloat((int)prm.Manual_maxXPx_Short);
            tempFormula.Small_MaxYpix = m_gantry.ReadEepromFloat((int)prm.Manual_maxYPy_Short);
            //Outer small dots
            tempFormula.Outer_Small_m__m_Y_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_C_Y_m);
            tempFormula.Outer_Small_c__m_Y_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_C_Y_c);
            tempFormula.Outer_Small_m__Yphy_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_P_m);
            tempFormula.Outer_Small_c__Yphy_c_Y = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_P_c);
            tempFormula.Outer_Small_m__m_X_c_X = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_C_X_m);
            tempFormula.Outer_Small_c__m_X_c_X = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_C_X_c);
            tempFormula.Outer_Small_m__Xphy_Xpix = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_P_m);
            tempFormula.Outer_Small_c__Xphy_Xpix = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_X_P_c);          
            tempFormula.Outer_Small_m_Y_0 = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_0_m);
            tempFormula.Outer_Small_c_Y_0 = m_gantry.ReadEepromFloat((int)prm.Manual_Centerline_Outer_Slope_P_Y_0_c);

            CalculatePhyDistanceFromImageLocationXcYctoXnYn(Xc, Yc, Xn, Yn, out XfromCenter, out YfromCenter, tempFormula);
        }

        /// <summary>
        /// Same conversion with the default coefficients from the auto-teach info. It is used to
        /// recenter on the calibration plate while a new formula is being built.
        /// </summary>
        public void CalculatePhyDistanceFromImageLocationXcYctoXnYnUseXMLDefault(double Xc, double Yc, double Xn, double Yn, out double XfromCenter, out double YfromCenter)
        {
            BuildFormulaReturn tempFormula = new BuildFormulaReturn();

            tempFormula.m__m_Y_c_Y = AutoTeachingInfo.CalibrationPlate.Default_m__m_Y_c_Y;
            tempFormula.c__m_Y_c_Y = AutoTeachingInfo.CalibrationPlate.Default_c__m_Y_c_Y;
            tempFormula.A__Yphy_c_Y = AutoTeachingInfo.CalibrationPlate.Default_A__Yphy_c_Y;
            tempFormula.B__Yphy_c_Y = AutoTeachingInfo.CalibrationPlate.Default_B__Yphy_c_Y;
            tempFormula.C__Yphy_c_Y = AutoTeachingInfo.CalibrationPlate.Default_C__Yphy_c_Y;
            tempFormula.m__m_X_c_X = AutoTeachingInfo.CalibrationPlate.Default_m__m_X_c_X;
            tempFormula.c__m_X_c_X = AutoTeachingInfo.CalibrationPlate.Default_c__m_X_c_X;
            tempFormula.m__Xphy_Xpix = AutoTeachingInfo.CalibrationPlate.Default_m__Xphy_Xpix;
            tempFormula.c__Xphy_Xpix = AutoTeachingInfo.CalibrationPlate.Default_c__Xphy_Xpix;
            tempFormula.m_Y_0 = AutoTeachingInfo.CalibrationPlate.Default_m_Y_0;
            tempFormula.c_Y_0 = AutoTeachingInfo.CalibrationPlate.Default_c_Y_0;
            //Small dots
            tempFormula.Small_m__m_Y_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Small_m__m_Y_c_Y;
            tempFormula.Small_c__m_Y_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Small_c__m_Y_c_Y;
            tempFormula.Small_m__Yphy_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Small_m__Yphy_c_Y;
            tempFormula.Small_c__Yphy_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Small_c__Yphy_c_Y;
            tempFormula.Small_m__m_X_c_X = AutoTeachingInfo.CalibrationPlate.Default_Small_m__m_X_c_X;
            tempFormula.Small_c__m_X_c_X = AutoTeachingInfo.CalibrationPlate.Default_Small_c__m_X_c_X;
            tempFormula.Small_m__Xphy_Xpix = AutoTeachingInfo.CalibrationPlate.Default_Small_m__Xphy_Xpix;
            tempFormula.Small_c__Xphy_Xpix = AutoTeachingInfo.CalibrationPlate.Default_Small_c__Xphy_Xpix;
            tempFormula.Small_m_Y_0 = AutoTeachingInfo.CalibrationPlate.Default_Small_m_Y_0;
            tempFormula.Small_c_Y_0 = AutoTeachingInfo.CalibrationPlate.Default_Small_c_Y_0;
            tempFormula.Small_MinXpix = AutoTeachingInfo.CalibrationPlate.Default_Small_MinXpix;
            tempFormula.Small_MinYpix = AutoTeachingInfo.CalibrationPlate.Default_Small_MinYpix;
            tempFormula.Small_MaxXpix = AutoTeachingInfo.CalibrationPlate.Default_Small_MaxXpix;
            tempFormula.Small_MaxYpix = AutoTeachingInfo.CalibrationPlate.Default_Small_MaxYpix;
            //Outer small dots
            tempFormula.Outer_Small_m__m_Y_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_m__m_Y_c_Y;
            tempFormula.Outer_Small_c__m_Y_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_c__m_Y_c_Y;
            tempFormula.Outer_Small_m__Yphy_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_m__Yphy_c_Y;
            tempFormula.Outer_Small_c__Yphy_c_Y = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_c__Yphy_c_Y;
            tempFormula.Outer_Small_m__m_X_c_X = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_m__m_X_c_X;
            tempFormula.Outer_Small_c__m_X_c_X = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_c__m_X_c_X;
            tempFormula.Outer_Small_m__Xphy_Xpix = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_m__Xphy_Xpix;
            tempFormula.Outer_Small_c__Xphy_Xpix = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_c__Xphy_Xpix;
            tempFormula.Outer_Small_m_Y_0 = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_m_Y_0;
            tempFormula.Outer_Small_c_Y_0 = AutoTeachingInfo.CalibrationPlate.Default_Outer_Small_c_Y_0;

            CalculatePhyDistanceFromImageLocationXcYctoXnYn(Xc, Yc, Xn, Yn, out XfromCenter, out YfromCenter, tempFormula);
        }

        /// <summary>
        /// Converts with a formula that has just been built and not yet stored.
        /// </summary>
        public void CalculatePhyDistanceFromImageLocationXcYctoXnYnRealTime(double Xc, double Yc, double Xn, double Yn, out double XfromCenter, out double YfromCenter, BuildFormulaReturn realTimeFormula)
        {
            CalculatePhyDistanceFromImageLocationXcYctoXnYn(Xc, Yc, Xn, Yn, out XfromCenter, out YfromCenter, realTimeFormula);
        }

        /// <summary>
        /// Converts two image points to physical positions with the same model and returns their
        /// difference, target minus reference. Each point goes to one of three regions: the outer
        /// small-dot model when its X is beyond the inner block's largest X and its Y is below the
        /// inner block's smallest Y; the small-dot model when it is inside the inner block's box or
        /// when the full-matrix quadratic has no real root; otherwise the full dot-matrix model.
        /// The two points can fall in different regions.
        /// </summary>
        public void CalculatePhyDistanceFromImageLocationXcYctoXnYn(double Xc, double Yc, double Xn, double Yn, out double XfromCenter, out double YfromCenter, BuildFormulaReturn formulaStruct)
        {
            double _CenterXOffset = 0;
            double _CenterYOffset = 0;
            double _TargetX = 0;
            double _TargetY = 0;
            double _Yintersect = 0;
            double _myPY_cY2_det = 0;
            StringBuilder stringBuilder = new StringBuilder();
            string _SM_DebugString = string.Empty;
            #region Read Formula
            float _m__m_Y_c_Y = formulaStruct.m__m_Y_c_Y;
            float _c__m_Y_c_Y = formulaStruct.c__m_Y_c_Y;
            float _A__Yphy_c_Y = formulaStruct.A__Yphy_c_Y;
            float _B__Yphy_c_Y = formulaStruct.B__Yphy_c_Y;
            float _C__Yphy_c_Y = formulaStruct.C__Yphy_c_Y;
            float _m__m_X_c_X = formulaStruct.m__m_X_c_X;
            float _c__m_X_c_X = formulaStruct.c__m_X_c_X;
            float _m__Xphy_Xpix = formulaStruct.m__Xphy_Xpix;
            float _c__Xphy_Xpix = formulaStruct.c__Xphy_Xpix;
            float _m_Y_0 = formulaStruct.m_Y_0;
            float _c_Y_0 = formulaStruct.c_Y_0;
            //Small dots
            float _Small_m__m_Y_c_Y = formulaStruct.Small_m__m_Y_c_Y;
            float _Small_c__m_Y_c_Y = formulaStruct.Small_c__m_Y_c_Y;
            float _Small_m__Yphy_c_Y = formulaStruct.Small_m__Yphy_c_Y;
            float _Small_c__Yphy_c_Y = formulaStruct.Small_c__Yphy_c_Y;
            float _Small_m__m_X_c_X = formulaStruct.Small_m__m_X_c_X;
            float _Small_c__m_X_c_X = formulaStruct.Small_c__m_X_c_X;
            float _Small_m__Xphy_Xpix = formulaStruct.Small_m__Xphy_Xpix;
            float _Small_c__Xphy_Xpix = formulaStruct.Small_c__Xphy_Xpix;
            float _Small_m_Y_0 = formulaStruct.Small_m_Y_0;
            float _Small_c_Y_0 = formulaStruct.Small_c_Y_0;
            float _Small_MinXpix = formulaStruct.Small_MinXpix;
            float _Small_MinYpix = formulaStruct.Small_MinYpix;
            float _Small_MaxXpix = formulaStruct.Small_MaxXpix;
            float _Small_MaxYpix = formulaStruct.Small_MaxYpix;
            //Outer small dots
            float _Outer_Small_m__m_Y_c_Y = formulaStruct.Outer_Small_m__m_Y_c_Y;
            float _Outer_Small_c__m_Y_c_Y = formulaStruct.Outer_Small_c__m_Y_c_Y;
            float _Outer_Small_m__Yphy_c_Y = formulaStruct.Outer_Small_m__Yphy_c_Y;
            float _Outer_Small_c__Yphy_c_Y = formulaStruct.Outer_Small_c__Yphy_c_Y;
            float _Outer_Small_m__m_X_c_X = formulaStruct.Outer_Small_m__m_X_c_X;
            float _Outer_Small_c__m_X_c_X = formulaStruct.Outer_Small_c__m_X_c_X;
            float _Outer_Small_m__Xphy_Xpix = formulaStruct.Outer_Small_m__Xphy_Xpix;
            float _Outer_Small_c__Xphy_Xpix = formulaStruct.Outer_Small_c__Xphy_Xpix;
            float _Outer_Small_m_Y_0 = formulaStruct.Outer_Small_m_Y_0;
            float _Outer_Small_c_Y_0 = formulaStruct.Outer_Small_c_Y_0;
            #endregion
            stringBuilder.AppendLine(_m__m_Y_c_Y.ToString());
            stringBuilder.AppendLine(_c__m_Y_c_Y.ToString());
            stringBuilder.AppendLine(_A__Yphy_c_Y.ToString());
            stringBuilder.AppendLine(_B__Yphy_c_Y.ToString());
            stringBuilder.AppendLine(_C__Yphy_c_Y.ToString());
            stringBuilder.AppendLine(_m__m_X_c_X.ToString());
            stringBuilder.AppendLine(_c__m_X_c_X.ToString());
            stringBuilder.AppendLine(_m__Xphy_Xpix.ToString());
            stringBuilder.AppendLine(_c__Xphy_Xpix.ToString());
            stringBuilder.AppendLine(_m_Y_0.ToString());
            stringBuilder.AppendLine(_c_Y_0.ToString());
            stringBuilder.AppendLine(_Small_m__m_Y_c_Y.ToString());
            stringBuilder.AppendLine(_Small_c__m_Y_c_Y.ToString());
            stringBuilder.AppendLine(_Small_m__Yphy_c_Y.ToString());
            stringBuilder.AppendLine(_Small_c__Yphy_c_Y.ToString());
            stringBuilder.AppendLine(_Small_m__m_X_c_X.ToString());
            stringBuilder.AppendLine(_Small_c__m_X_c_X.ToString());
            stringBuilder.AppendLine(_Small_m__Xphy_Xpix.ToString());
            stringBuilder.AppendLine(_Small_c__Xphy_Xpix.ToString());
            stringBuilder.AppendLine(_Small_m_Y_0.ToString());
            stringBuilder.AppendLine(_Small_c_Y_0.ToString());
            stringBuilder.AppendLine(_Small_MinXpix.ToString());
            stringBuilder.AppendLine(_Small_MinYpix.ToString());
            stringBuilder.AppendLine(_Small_MaxXpix.ToString());
            stringBuilder.AppendLine(_Small_MaxYpix.ToString());
            stringBuilder.AppendLine(_Outer_Small_m__m_Y_c_Y.ToString());
            stringBuilder.AppendLine(_Outer_Small_c__m_Y_c_Y.ToString());
            stringBuilder.AppendLine(_Outer_Small_m__Yphy_c_Y.ToString());
            stringBuilder.AppendLine(_Outer_Small_c__Yphy_c_Y.ToString());
            stringBuilder.AppendLine(_Outer_Small_m__m_X_c_X.ToString());
            stringBuilder.AppendLine(_Outer_Small_c__m_X_c_X.ToString());
            stringBuilder.AppendLine(_Outer_Small_m__Xphy_Xpix.ToString());
            stringBuilder.AppendLine(_Outer_Small_c__Xphy_Xpix.ToString());
            stringBuilder.AppendLine(_Outer_Small_m_Y_0.ToString());
            stringBuilder.AppendLine(_Outer_Small_c_Y_0.ToString());

            //Physical offset of the reference point
            _Yintersect = (Yc + Xc * _c__m_Y_c_Y / _m__m_Y_c_Y) / (Xc / _m__m_Y_c_Y + 1);
            _myPY_cY2_det = _B__Yphy_c_Y * _B__Yphy_c_Y - 4f * _A__Yphy_c_Y * (_C__Yphy_c_Y - _Yintersect);
            // Outer small-dot region: pixel X beyond the inner block's largest X and pixel Y below
            // its smallest Y.
            if (Xc > _Small_MaxXpix && Yc < _Small_MinYpix)
            {
                //Outer small dots region
                if (Xc / _Outer_Small_m__m_X_c_X + 1 == 0 || float.IsNaN(_Outer_Small_m__m_X_c_X) || float.IsNaN(_Outer_Small_c__m_X_c_X))
                {
                    // When the column-line formula would divide by zero, or its coefficients are
                    // NaN, physical X is taken straight from the pixel X through the linear X fit.
                    stringBuilder.AppendLine("infinite slope at X");
                    _CenterXOffset = (Xc - _Outer_Small_c__Xphy_Xpix) / _Outer_Small_m__Xphy_Xpix;
                }
                else
                {
                    // Column version of the intercept formula. It finds the image Y at X = 0 of
                    // the column line through the point, then that line's slope from the point,
                    // then where the line crosses the block's reference row line. The X fit then
                    // maps that crossing's pixel X to physical X.
                    double _XintersectY = (Yc + _Outer_Small_c__m_X_c_X * Xc / _Outer_Small_m__m_X_c_X) / (Xc / _Outer_Small_m__m_X_c_X + 1);
                    double _My_Cy_in_Cam = (Yc - _XintersectY) / Xc;
                    double _MachineTargetX_interceptY = (_Outer_Small_c_Y_0 - _XintersectY) / (_My_Cy_in_Cam - _Outer_Small_m_Y_0);
                    _CenterXOffset = (_MachineTargetX_interceptY - _Outer_Small_c__Xphy_Xpix) / _Outer_Small_m__Xphy_Xpix;
                }

                //Special handling (divide by zero) if value is infinite
                if (_Outer_Small_m_Y_0 == 0)
                {
                    stringBuilder.AppendLine("infinite slope at Y");
                    _CenterYOffset = (Yc - _Outer_Small_c__Yphy_c_Y) / _Outer_Small_m__Yphy_c_Y;
                }
                else
                {
                    // Physical Y here is linear in the row intercept, Y = (I - c) / m, unlike the
                    // quadratic used by the full-matrix model.
                    double _Yintersect_section = (Yc + Xc * _Outer_Small_c__m_Y_c_Y / _Outer_Small_m__m_Y_c_Y) / (Xc / _Outer_Small_m__m_Y_c_Y + 1);
                    _CenterYOffset = (_Yintersect_section - _Outer_Small_c__Yphy_c_Y) / _Outer_Small_m__Yphy_c_Y;
                }
            }
            else if (_myPY_cY2_det < 0 || (Xc >= _Small_MinXpix && Xc <= _Small_MaxXpix && Yc >= _Small_MinYpix && Yc <= _Small_MaxYpix))
            {
                //Small dots region
                if (Xc / _Small_m__m_X_c_X + 1 == 0 || float.IsNaN(_Small_m__m_X_c_X) || float.IsNaN(_Small_c__m_X_c_X))
                {
                    stringBuilder.AppendLine("infinite slope at X");
                    _CenterXOffset = (Xc - _Small_c__Xphy_Xpix) / _Small_m__Xphy_Xpix;
                }
                else
                {
                    double _XintersectY = (Yc + _Small_c__m_X_c_X * Xc / _Small_m__m_X_c_X) / (Xc / _Small_m__m_X_c_X + 1);
                    double _My_Cy_in_Cam = (Yc - _XintersectY) / Xc;
                    double _MachineTargetX_interceptY = (_Small_c_Y_0 - _XintersectY) / (_My_Cy_in_Cam - _Small_m_Y_0);
                    _CenterXOffset = (_MachineTargetX_interceptY - _Small_c__Xphy_Xpix) / _Small_m__Xphy_Xpix;
                }

                //Special handling (divide by zero) if value is infinite
                if (_Small_m_Y_0 == 0)
                {
                    stringBuilder.AppendLine("infinite slope at Y");
                    _CenterYOffset = (Yc - _Small_c__Yphy_c_Y) / _Small_m__Yphy_c_Y;
                }
                else
                {
                    double _Yintersect_section = (Yc + Xc * _Small_c__m_Y_c_Y / _Small_m__m_Y_c_Y) / (Xc / _Small_m__m_Y_c_Y + 1);
                    _CenterYOffset = (_Yintersect_section - _Small_c__Yphy_c_Y) / _Small_m__Yphy_c_Y;
                }
            }
            else
            {
                //Full dot matrix region
                double _XintersectY = (Yc + _c__m_X_c_X * Xc / _m__m_X_c_X) / (Xc / _m__m_X_c_X + 1);
                double _My_Cy_in_Cam = (Yc - _XintersectY) / Xc;
                // Crossing of this point's column line with row 0 of the dot matrix, as an image
                // X. The X fit of row 0's dots then gives physical X. Example: a crossing at 400
                // with m 50 and c 320 gives (400 - 320) / 50 = 1.6.
                double _MachineTargetX_interceptY = (_c_Y_0 - _XintersectY) / (_My_Cy_in_Cam - _m_Y_0);
                _CenterXOffset = (_MachineTargetX_interceptY - _c__Xphy_Xpix) / _m__Xphy_Xpix;

                double _Yintersect_section = (Yc + Xc * _c__m_Y_c_Y / _m__m_Y_c_Y) / (Xc / _m__m_Y_c_Y + 1);
                // Positive root of A y² + B y + C = I, that is y = (-B + sqrt(B² - 4A(C - I))) /
                // 2A. Example: A 1, B 0, C 0 and I 2.25 give sqrt(9) / 2 = 1.5.
                _CenterYOffset = (-1f * _B__Yphy_c_Y + System.Math.Sqrt(_B__Yphy_c_Y * _B__Yphy_c_Y - 4f * _A__Yphy_c_Y * (_C__Yphy_c_Y - _Yintersect_section))) / (2f * _A__Yphy_c_Y);
            }

            //Physical offset of the target point
            Xc = Xn;
            // Xc and Yc are reused for the target point, and the same three-way region test and
            // formulas follow.
            Yc = Yn;

            _Yintersect = (Yc + Xc * _c__m_Y_c_Y / _m__m_Y_c_Y) / (Xc / _m__m_Y_c_Y + 1);
            _myPY_cY2_det = _B__Yphy_c_Y * _B__Yphy_c_Y - 4f * _A__Yphy_c_Y * (_C__Yphy_c_Y - _Yintersect);
            if (Xc > _Small_MaxXpix && Yc < _Small_MinYpix)
            {
                //Outer small dots region
                if (Xc / _Outer_Small_m__m_X_c_X + 1 == 0 || float.IsNaN(_Outer_Small_m__m_X_c_X) || float.IsNaN(_Outer_Small_c__m_X_c_X))
                {
                    stringBuilder.AppendLine("infinite slope at X");
                    _TargetX = (Xc - _Outer_Small_c__Xphy_Xpix) / _Outer_Small_m__Xphy_Xpix;
                }
                else
                {
                    double _XintersectY = (Yc + _Outer_Small_c__m_X_c_X * Xc / _Outer_Small_m__m_X_c_X) / (Xc / _Outer_Small_m__m_X_c_X + 1);
                    double _My_Cy_in_Cam = (Yc - _XintersectY) / Xc;
                    double _MachineTargetX_interceptY = (_Outer_Small_c_Y_0 - _XintersectY) / (_My_Cy_in_Cam - _Outer_Small_m_Y_0);
                    _TargetX = (_MachineTargetX_interceptY - _Outer_Small_c__Xphy_Xpix) / _Outer_Small_m__Xphy_Xpix;
                }

                //Special handling (divide by zero) if value is infinite
                if (_Outer_Small_m_Y_0 == 0)
                {
                    stringBuilder.AppendLine("infinite slope at Y");
                    _TargetY = (Yc - _Outer_Small_c__Yphy_c_Y) / _Outer_Small_m__Yphy_c_Y;
                }
                else
                {
                    double _Yintersect_section = (Yc + Xc * _Outer_Small_c__m_Y_c_Y / _Outer_Small_m__m_Y_c_Y) / (Xc / _Outer_Small_m__m_Y_c_Y + 1);
                    _TargetY = (_Yintersect_section - _Outer_Small_c__Yphy_c_Y) / _Outer_Small_m__Yphy_c_Y;
                }
            }
            else if (_myPY_cY2_det < 0 || (Xc >= _Small_MinXpix && Xc <= _Small_MaxXpix && Yc >= _Small_MinYpix && Yc <= _Small_MaxYpix))
            {
                //Small dots region
                if (Xc / _Small_m__m_X_c_X + 1 == 0 || float.IsNaN(_Small_m__m_X_c_X) || float.IsNaN(_Small_c__m_X_c_X))
                {
                    stringBuilder.AppendLine("infinite slope at X");
                    _TargetX = (Xc - _Small_c__Xphy_Xpix) / _Small_m__Xphy_Xpix;
                }
                else
                {
                    double _XintersectY = (Yc + _Small_c__m_X_c_X * Xc / _Small_m__m_X_c_X) / (Xc / _Small_m__m_X_c_X + 1);
                    double _My_Cy_in_Cam = (Yc - _XintersectY) / Xc;
                    double _MachineTargetX_interceptY = (_Small_c_Y_0 - _XintersectY) / (_My_Cy_in_Cam - _Small_m_Y_0);
                    _TargetX = (_MachineTargetX_interceptY - _Small_c__Xphy_Xpix) / _Small_m__Xphy_Xpix;
                }

                //Special handling (divide by zero) if value is infinite
                if (_Small_m_Y_0 == 0)
                {
                    stringBuilder.AppendLine("infinite slope at Y");
                    _TargetY = (Yc - _Small_c__Yphy_c_Y) / _Small_m__Yphy_c_Y;
                }
                else
                {
                    double _Yintersect_section = (Yc + Xc * _Small_c__m_Y_c_Y / _Small_m__m_Y_c_Y) / (Xc / _Small_m__m_Y_c_Y + 1);
                    _TargetY = (_Yintersect_section - _Small_c__Yphy_c_Y) / _Small_m__Yphy_c_Y;
                }
            }
            else
            {
                //Full dot matrix region
                double _XintersectY = (Yc + _c__m_X_c_X * Xc / _m__m_X_c_X) / (Xc / _m__m_X_c_X + 1);
                double _My_Cy_in_Cam = (Yc - _XintersectY) / Xc;
                double _MachineTargetX_interceptY = (_c_Y_0 - _XintersectY) / (_My_Cy_in_Cam - _m_Y_0);
                _TargetX = (_MachineTargetX_interceptY - _c__Xphy_Xpix) / _m__Xphy_Xpix;

                double _Yintersect_section = (Yc + Xc * _c__m_Y_c_Y / _m__m_Y_c_Y) / (Xc / _m__m_Y_c_Y + 1);
                _TargetY = (-1f * _B__Yphy_c_Y + System.Math.Sqrt(_B__Yphy_c_Y * _B__Yphy_c_Y - 4f * _A__Yphy_c_Y * (_C__Yphy_c_Y - _Yintersect_section))) / (2f * _A__Yphy_c_Y);
            }

            // Example: a reference at physical Y -0.2 and a target at 0.3 give a YfromCenter of
            // 0.5.
            XfromCenter = _TargetX - _CenterXOffset;
            YfromCenter = _TargetY - _CenterYOffset;
            stringBuilder.AppendLine(string.Format("XfromCenter = {0}, _TargetX = {1}, _CenterXOffset = {2} ", XfromCenter, _TargetX, _CenterXOffset));
            stringBuilder.AppendLine(string.Format("YfromCenter = {0}, _TargetY = {1}, _CenterYOffset = {2} ", YfromCenter, _TargetY, _CenterYOffset));
            
            _SM_DebugString = stringBuilder.ToString();
            Logger.Instance.LogData(new LogData { Description = _SM_DebugString, Class = LogDataType.Debug });
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = _SM_DebugString, AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });

        }

        /// <summary>
        /// Fits the pixel-to-physical model from sixteen dot centers. The inputs are reordered into
        /// a 4 × 4 grid by rows: 1 2 9 10, 3 4 11 12, 5 6 13 14, 7 8 15 16. A line is fitted
        /// through each row and each column. Fits across those lines then give how a line's slope
        /// changes with its intercept and how the intercept relates to physical position. The same
        /// is repeated for two 2 × 2 blocks of the grid.
        /// </summary>
        private BuildFormulaReturn BuildFormula(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, float x5, float y5,
                                                float x6, float y6, float x7, float y7, float x8, float y8, float x9, float y9, float x10, float y10,
                                                float x11, float y11, float x12, float y12, float x13, float y13, float x14, float y14, float x15, float y15,
                                                float x16, float y16)
        {
            BuildFormulaReturn newFormula = new BuildFormulaReturn();
            UInt16 i, j;

            float _slope = 0, _intercept = 0, _A_Yphy_c_Y = 0, _B_Yphy_c_Y = 0, _C_Yphy_c_Y = 0;
            //Dot centers ordered row by row
            float[] _dotCenter_X = new float[] { x1, x2, x9, x10, x3, x4, x11, x12, x5, x6, x13, x14, x7, x8, x15, x16 };
            float[] _dotCenter_Y = new float[] { y1, y2, y9, y10, y3, y4, y11, y12, y5, y6, y13, y14, y7, y8, y15, y16 };
            float[] _SM_tempX = new float[4];
            float[] _SM_tempY = new float[4];
            //Physical dot positions
            float[] _SUM_Yphy = new float[] { -1.5f, -0.5f, 0.5f, 1.5f };
            // Physical positions of the four rows and the four columns: evenly spaced one unit
            // apart and centered on zero.
            float[] _SUM_Xphy = new float[] { -1.5f, -0.5f, 0.5f, 1.5f };
            //Slopes and intercepts of the full dot matrix
            float[] _columnSlope = new float[4];
            float[] _columnIntercept = new float[4];
            float[] _rowSlope = new float[4];
            float[] _rowIntercept = new float[4];
            //Small dots
            float[] _smallColumnSlope = new float[2];
            float[] _smallColumnIntercept = new float[2];
            float[] _smallRowSlope = new float[2];
            float[] _smallRowIntercept = new float[2];
            // Inner 2 × 2 block in grid order: dots 4 and 11 form grid row 1, and dots 6 and 13
            // form grid row 2. With two points per fit, each line passes exactly through them.
            float[] _dotCenterXSmall = new float[] { x4, x11, x6, x13 };
            float[] _dotCenterYSmall = new float[] { y4, y11, y6, y13 };
            //Outer small dots
            float[] _outerColumnSlope = new float[2];
            float[] _outerColumnIntercept = new float[2];
            float[] _outerRowSlope = new float[2];
            float[] _outerRowIntercept = new float[2];
            // Block at grid rows 0 and 1, columns 2 and 3: dots 9 and 10, then dots 11 and 12.
            float[] _dotCenterXOuterSmall = new float[] { x9, x10, x11, x12 };
            float[] _dotCenterYOuterSmall = new float[] { y9, y10, y11, y12 };

            //Fit every row of the dot matrix
            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    _SM_tempX[j] = _dotCenter_X[(i * 4) + j];
                    _SM_tempY[j] = _dotCenter_Y[(i * 4) + j];
                }
                // Row line y = slope × x + intercept through the four dots of grid row i.
                LinearRegression(_SM_tempX, _SM_tempY, 0, 4, out _intercept, out _slope);
                _rowSlope[i] = _slope;
                _rowIntercept[i] = _intercept;
            }

            //Fit every column of the dot matrix
            for (i = 0; i < 4; i++)
            {
                // Column lines are also fitted as y on x, so a column close to vertical gives a
                // large slope.
                for (j = 0; j < 4; j++)
                {
                    _SM_tempX[j] = _dotCenter_X[(j * 4) + i];
                    _SM_tempY[j] = _dotCenter_Y[(j * 4) + i];
                }
                LinearRegression(_SM_tempX, _SM_tempY, 0, 4, out _intercept, out _slope);
                _columnSlope[i] = _slope;
                _columnIntercept[i] = _intercept;
            }

            // Row intercept as a linear function of row slope, intercept = m × slope + c.
            // CalculatePhyDistanceFromImageLocationXcYctoXnYn inverts this to find the row line
            // through a point.
            LinearRegression(_rowSlope, _rowIntercept, 0, 4, out _intercept, out _slope);
            newFormula.m__m_Y_c_Y = _slope;
            newFormula.c__m_Y_c_Y = _intercept;

            // Row intercept as a quadratic in physical Y, A y² + B y + C, fitted over the four
            // rows.
            PolynomialSecondDegreeRegression(_SUM_Yphy, _rowIntercept, 0, 4, out _A_Yphy_c_Y, out _B_Yphy_c_Y, out _C_Yphy_c_Y);
            newFormula.A__Yphy_c_Y = _A_Yphy_c_Y;
            newFormula.B__Yphy_c_Y = _B_Yphy_c_Y;
            newFormula.C__Yphy_c_Y = _C_Yphy_c_Y;

            LinearRegression(_columnSlope, _columnIntercept, 0, 4, out _intercept, out _slope);
            newFormula.m__m_X_c_X = _slope;
            newFormula.c__m_X_c_X = _intercept;

            // Physical X to pixel X, fitted on the first four grid entries, which are row 0's
            // dots: pixel = m × x + c.
            LinearRegression(_SUM_Xphy, _dotCenter_X, 0, 4, out _intercept, out _slope);
            newFormula.m__Xphy_Xpix = _slope;
            newFormula.c__Xphy_Xpix = _intercept;

            // Row 0's line is the reference row where column lines are crossed.
            newFormula.m_Y_0 = _rowSlope[0];
            newFormula.c_Y_0 = _rowIntercept[0];

            //Small dots: rows
            LinearRegression(_dotCenterXSmall, _dotCenterYSmall, 0, 2, out _intercept, out _slope);
            _smallRowSlope[0] = _slope;
            _smallRowIntercept[0] = _intercept;

            // Entries 2 and 3 of the inner block are grid row 2.
            LinearRegression(_dotCenterXSmall, _dotCenterYSmall, 2, 4, out _intercept, out _slope);
            _smallRowSlope[1] = _slope;
            _smallRowIntercept[1] = _intercept;

            //Small dots: columns
            for (i = 0; i < 2; i++)
            {
                _SM_tempX[i] = _dotCenterXSmall[i * 2];
                _SM_tempY[i] = _dotCenterYSmall[i * 2];
            }
            LinearRegression(_SM_tempX, _SM_tempY, 0, 2, out _intercept, out _slope);
            _smallColumnSlope[0] = _slope;
            _smallColumnIntercept[0] = _intercept;

            for (i = 0; i < 2; i++)
            {
                _SM_tempX[i] = _dotCenterXSmall[(i * 2) + 1];
                _SM_tempY[i] = _dotCenterYSmall[(i * 2) + 1];
            }
            LinearRegression(_SM_tempX, _SM_tempY, 0, 2, out _intercept, out _slope);
            _smallColumnSlope[1] = _slope;
            _smallColumnIntercept[1] = _intercept;

            LinearRegression(_smallRowSlope, _smallRowIntercept, 0, 2, out _intercept, out _slope);
            newFormula.Small_m__m_Y_c_Y = _slope;
            newFormula.Small_c__m_Y_c_Y = _intercept;

            // Inner rows sit at physical Y -0.5 and 0.5, entries 1 and 2 of the position table.
            // Here Y is linear in the intercept.
            for (i = 0; i < 2; i++)
            {
                _SM_tempX[i] = _SUM_Yphy[i + 1];
                _SM_tempY[i] = _smallRowIntercept[i];
            }
            LinearRegression(_SM_tempX, _SM_tempY, 0, 2, out _intercept, out _slope);
            newFormula.Small_m__Yphy_c_Y = _slope;
            newFormula.Small_c__Yphy_c_Y = _intercept;

            LinearRegression(_smallColumnSlope, _smallColumnIntercept, 0, 2, out _intercept, out _slope);
            newFormula.Small_m__m_X_c_X = _slope;
            newFormula.Small_c__m_X_c_X = _intercept;

            // The inner X fit uses the two dots of grid row 1 against physical X -0.5 and 0.5.
            for (i = 0; i < 2; i++)
            {
                _SM_tempX[i] = _SUM_Xphy[i + 1];
                _SM_tempY[i] = _dotCenterXSmall[i];
            }
            LinearRegression(_SM_tempX, _SM_tempY, 0, 2, out _intercept, out _slope);
            newFormula.Small_m__Xphy_Xpix = _slope;
            newFormula.Small_c__Xphy_Xpix = _intercept;

            newFormula.Small_m_Y_0 = _smallRowSlope[0];
            newFormula.Small_c_Y_0 = _smallRowIntercept[0];

            // Bounding box of the inner dots, used to choose the small-dot model.
            newFormula.Small_MinXpix = _dotCenterXSmall.Min();
            newFormula.Small_MinYpix = _dotCenterYSmall.Min();
            newFormula.Small_MaxXpix = _dotCenterXSmall.Max();
            newFormula.Small_MaxYpix = _dotCenterYSmall.Max();

            //Outer small dots: rows
            LinearRegression(_dotCenterXOuterSmall, _dotCenterYOuterSmall, 0, 2, out _intercept, out _slope);
            _outerRowSlope[0] = _slope;
            _outerRowIntercept[0] = _intercept;

            LinearRegression(_dotCenterXOuterSmall, _dotCenterYOuterSmall, 2, 4, out _intercept, out _slope);
            _outerRowSlope[1] = _slope;
            _outerRowIntercept[1] = _intercept;

            //Outer small dots: columns
            for (i = 0; i < 2; i++)
            {
                _SM_tempX[i] = _dotCenterXOuterSmall[i * 2];
                _SM_tempY[i] = _dotCenterYOuterSmall[i * 2];
            }
            LinearRegression(_SM_tempX, _SM_tempY, 0, 2, out _intercept, out _slope);
            _outerColumnSlope[0] = _slope;
            _outerColumnIntercept[0] = _intercept;

            for (i = 0; i < 2; i++)
            {
                _SM_tempX[i] = _dotCenterXOuterSmall[(i * 2) + 1];
                _SM_tempY[i] = _dotCenterYOuterSmall[(i * 2) + 1];
            }
            LinearRegression(_SM_tempX, _SM_tempY, 0, 2, out _intercept, out _slope);
            _outerColumnSlope[1] = _slope;
            _outerColumnIntercept[1] = _intercept;

            LinearRegression(_outerRowSlope, _outerRowIntercept, 0, 2, out _intercept, out _slope);
            newFormula.Outer_Small_m__m_Y_c_Y = _slope;
            newFormula.Outer_Small_c__m_Y_c_Y = _intercept;

            // Outer rows are grid rows 0 and 1, at physical Y -1.5 and -0.5, the first two table
            // entries.
            LinearRegression(_SUM_Yphy, _outerRowIntercept, 0, 2, out _intercept, out _slope);
            newFormula.Outer_Small_m__Yphy_c_Y = _slope;
            newFormula.Outer_Small_c__Yphy_c_Y = _intercept;

            LinearRegression(_outerColumnSlope, _outerColumnIntercept, 0, 2, out _intercept, out _slope);
            newFormula.Outer_Small_m__m_X_c_X = _slope;
            newFormula.Outer_Small_c__m_X_c_X = _intercept;

            // The outer X fit uses row 0's dots at columns 2 and 3, at physical X 0.5 and 1.5.
            for (i = 0; i < 2; i++)
            {
                _SM_tempX[i] = _SUM_Xphy[i + 2];
                _SM_tempY[i] = _dotCenterXOuterSmall[i];
            }
            LinearRegression(_SM_tempX, _SM_tempY, 0, 2, out _intercept, out _slope);
            newFormula.Outer_Small_m__Xphy_Xpix = _slope;
            newFormula.Outer_Small_c__Xphy_Xpix = _intercept;

            newFormula.Outer_Small_m_Y_0 = _outerRowSlope[0];
            newFormula.Outer_Small_c_Y_0 = _outerRowIntercept[0];

            //Set Success
            newFormula.Result = true;

            return newFormula;
        }

        /// <summary>
        /// Least-squares line y = slope × x + intercept over the entries from inclusiveStart to
        /// exclusiveEnd - 1. The slope is Sxy / Sxx from centered sums, and the intercept is meanY
        /// - slope × meanX. Example: points (0, 1) and (2, 5) give sums 2, 6, 10 and 4, so Sxx is
        /// 2, Sxy is 4, the slope is 2 and the intercept is 1.
        /// </summary>
        public void LinearRegression (float[] xVals, float[] yVals,int inclusiveStart, int exclusiveEnd, out float yintercept, out float slope)
        {
            float sumOfX =0, sumOfY=0, sumOfXSq =0, sumOfYSq=0,ssX=0,sumCo=0;
            float NumberOfDataPoint = exclusiveEnd - inclusiveStart;
            yintercept =0;
            slope = 0;
            for (int index = inclusiveStart; index < exclusiveEnd; index++)
            {
                float xValue = xVals[index];
                float yValue = yVals[index];
                sumCo += xValue * yValue;
                sumOfX += xValue;
                sumOfY += yValue;
                sumOfXSq += xValue * xValue;
                sumOfYSq += yValue * yValue;
            }
            ssX = sumOfXSq - ((sumOfX * sumOfX) / NumberOfDataPoint);
            float sumCo1 = sumCo - ((sumOfX * sumOfY) / NumberOfDataPoint);
            float meanX = (sumOfX / NumberOfDataPoint);
            float meanY = (sumOfY / NumberOfDataPoint);
            yintercept = meanY - ((sumCo1 / ssX) * meanX);
            slope = sumCo1 / ssX;
        }

        /// <summary>
        /// Least-squares parabola y = A x² + B x + C. A and B are solved from centered sums by
        /// Cramer's rule, then C from the means. Example: x values -1.5, -0.5, 0.5, 1.5 with y = x²
        /// give Sxx 5, Sxxx 0, Sxxxx 4, Sxxy 4 and Sxy 0, so A is 1, B is 0 and C is 1.25 - 1.25 =
        /// 0.
        /// </summary>
        public void PolynomialSecondDegreeRegression(float[] xVals, float[] yVals, int inclusiveStart, int exclusiveEnd, out float A, out float B, out float C)
        {
            float sumOfX, sumOfY, sumOfXSq, sumOfYSq, SSxx, SSxy, SSxxx, SSxxxx, SSxxy;
            float NumberOfDataPoint = exclusiveEnd - inclusiveStart;
            sumOfX = 0; sumOfY = 0; sumOfXSq = 0; sumOfYSq = 0; SSxy = 0; SSxxx = 0; SSxxxx = 0; SSxxy = 0;
            for (int index = inclusiveStart; index < exclusiveEnd; index++)
            {
                float xValue = xVals[index];
                float yValue = yVals[index];
                SSxy += xValue * yValue;
                sumOfX += xValue;
                sumOfY += yValue;
                sumOfXSq += xValue * xValue;
                sumOfYSq += yValue * yValue;
                SSxxx += xValue * xValue * xValue;
                SSxxxx += xValue * xValue * xValue * xValue;
                SSxxy += xValue * xValue * yValue;

            }
            SSxx = sumOfXSq - ((sumOfX * sumOfX) / NumberOfDataPoint);
            SSxy = SSxy - ((sumOfX * sumOfY) / NumberOfDataPoint);
            SSxxx = SSxxx - ((sumOfXSq * sumOfX) / NumberOfDataPoint);
            SSxxy = SSxxy - ((sumOfXSq * sumOfY) / NumberOfDataPoint);
            SSxxxx = SSxxxx - ((sumOfXSq * sumOfXSq) / NumberOfDataPoint);

            A = (SSxxy * SSxx - SSxy * SSxxx) / (SSxx * SSxxxx - SSxxx * SSxxx);
            B = (SSxy * SSxxxx - SSxxy * SSxxx) / (SSxx * SSxxxx - SSxxx * SSxxx);

            float meanY = (sumOfY / NumberOfDataPoint);
            float meanX = (sumOfX / NumberOfDataPoint);
            float meanXSq = (sumOfXSq / NumberOfDataPoint);

            C = meanY - (B * meanX) - (A * meanXSq);

        }

        /// <summary>
        /// Turns a physical distance into steps at ten times the axis resolution, moves X and then
        /// Y to the current position minus those steps, and reports the leftover correction.
        /// Example: X_dist 0.5 with XResolution 80 gives 400 steps, X moves from 10000 to 9600, and
        /// diff_X returns 200 if the move lands exactly.
        /// </summary>
        public void MoveGantryXYfromCurrentPosition(double X_dist, double Y_dist, out int diff_X, out int diff_Y)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string _SM_OutputString = string.Empty;

            Point pointLoc = m_gantry.GetAllAxesLocation();

            diff_X = 0;
            diff_Y = 0;

            int _new_X_position, _new_Y_position, tempX, tempY;
            double XResolution = this.Calibration.GantryCalibration.XResolution * 10;
            double YResolution = this.Calibration.GantryCalibration.YResolution * 10;
            // Pre-move distance: three whole X resolution steps, with the resolution truncated
            // first.
            int negativeBacklashCompensation = (int)this.Calibration.GantryCalibration.XResolution * 3;

            tempX = (int)(X_dist * XResolution);
            tempY = (int)(Y_dist * YResolution);

            int currX = pointLoc.X;
            int currY = pointLoc.Y;


            // Unless tempX is at or below minus one resolution step, X first moves three
            // resolution steps below its current position before the final move. Example: with
            // resolution 80, a tempX of -50 still pre-moves, but -100 does not.
            if(tempX > (int)(this.Calibration.GantryCalibration.XResolution * -1))
            {
                stringBuilder.AppendLine(string.Format("cm backlash X pos = {0}", currX - negativeBacklashCompensation));
                m_gantry.Goto(Dimension.X, currX - negativeBacklashCompensation);
            }

            _new_X_position = currX - tempX;
            _new_Y_position = currY - tempY;

            #region String log for debug

            stringBuilder.AppendLine(string.Format("X_dist = {0}, tempX = {1}, currX = {2} ", X_dist, tempX, currX));
            stringBuilder.AppendLine(string.Format("Y_dist = {0}, tempY = {1}, currY = {2} ", Y_dist, tempY ,currY));
            #endregion

            m_gantry.Goto(Dimension.X, _new_X_position);
            m_gantry.Goto(Dimension.Y, _new_Y_position);

            pointLoc = m_gantry.GetAllAxesLocation();

            // Any difference between the commanded and the reached position goes into diff_X and
            // diff_Y.
            if (pointLoc.X != _new_X_position || pointLoc.Y != _new_Y_position)
            {
                diff_X = _new_X_position - pointLoc.X;
                diff_Y = _new_Y_position - pointLoc.Y;
                stringBuilder.AppendLine(string.Format("new_position_X = {0}, currX = {1}, diff={2} ", _new_X_position, pointLoc.X, _new_X_position - pointLoc.X));
                stringBuilder.AppendLine(string.Format("new_position_Y = {0}, currY = {1}, diff={2} ", _new_Y_position, pointLoc.Y, _new_Y_position - pointLoc.Y));
            }

            // Half the step move is added, using integer division; for example, tempX 401 adds
            // 200. AutoTeachDeckState applies this at store time only when it stops on the success
            // cap.
            diff_X = diff_X + tempX / 2;
            diff_Y = diff_Y + tempY / 2;
            stringBuilder.AppendLine(string.Format("Difference to store X = {0}, Y = {1} ", diff_X, diff_Y));

            _SM_OutputString = stringBuilder.ToString();
            Logger.Instance.LogData(new LogData { Description = _SM_OutputString, Class = LogDataType.Debug });
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = _SM_OutputString, AutoTeachState = AutoTeachState.AutoTeachDeck_RunTeachJob });

        }

        /// <summary>
        /// Compares a newly found point with the stored one, axis by axis. Any absolute difference
        /// strictly greater than its allowance marks the station as shifted. Example: an X
        /// difference of 12 with maxXAllow 10 is shifted, while a difference of 10 passes. The
        /// result goes to m_isShifted and to the host update.
        /// </summary>
        public void VerifyTeachPoints(DeckStation location, TeachArea newTeachArea, TeachArea curTeachArea, int maxXAllow, int maxYAllow, int maxZAllow, Stopwatch stopWatch)
        {
            int diff_X = 65535;
            int diff_Y = 65535;
            int diff_Z = 65535;
            diff_X = Math.Abs(newTeachArea.HomeX - curTeachArea.HomeX);
            diff_Y = Math.Abs(newTeachArea.HomeY - curTeachArea.HomeY);
            diff_Z = Math.Abs(newTeachArea.DistanceFromHomeZ - curTeachArea.DistanceFromHomeZ);
            Logger.Instance.LogData(new LogData
            {
                Description = String.Format("readbackX = {0} , readbackY = {1}, readbackZ  = {2}, newTeachX = {3}, newTeachY = {4}, newTeachZ = {5}",
                    curTeachArea.HomeX, curTeachArea.HomeY, curTeachArea.DistanceFromHomeZ, newTeachArea.HomeX, newTeachArea.HomeY, newTeachArea.DistanceFromHomeZ),
                Class = LogDataType.Debug
            }); stopWatch.Stop();
            if ((diff_X > maxXAllow) || (diff_Y > maxYAllow) || (diff_Z > maxZAllow))
            {
                Logger.Instance.LogData(new LogData { Description = "AutoVerify Result - Teach location out of position", Class = LogDataType.Debug });
                if ((diff_X > maxXAllow))
                {
                    Logger.Instance.LogData(new LogData { Description = string.Format("Different X more than allowable, diff_X = {0}", diff_X), Class = LogDataType.Debug });
                }
                if ((diff_Y > maxYAllow))
                {
                    Logger.Instance.LogData(new LogData { Description = string.Format("Different Y more than allowable, diff_Y = {0}", diff_Y), Class = LogDataType.Debug });
                }
                if ((diff_Z > maxZAllow))
                {
                    Logger.Instance.LogData(new LogData { Description = string.Format("Different Z more than allowable, diff_Z = {0}", diff_Z), Class = LogDataType.Debug });
                }
                m_isShifted = true;
            }
            else
            {
                Logger.Instance.LogData(new LogData { Description = string.Format("AutoVerify Result = PASS, elapsetime = {0}", stopWatch.Elapsed), Class = LogDataType.Debug });
                m_isShifted = false;
            }
            this.OnUpdateAutoTeachData(new AutoTeachUpdateData() { Description = String.Format("Location:{0}, Elapsed Time:{1}, On Verify teach point - Result Pass = {2}, maxXAllow = {3}, diff_X = {4}, readbackX = {5}, newTeachX = {6}, maxYAllow = {7}, diff_Y = {8}, readbackY = {9}, newTeachY = {10}, maxZAllow = {11}, diff_Z = {12}, readbackZ = {13}, newTeachZ = {14}", location, stopWatch.Elapsed, !m_isShifted, maxXAllow, diff_X, curTeachArea.HomeX, newTeachArea.HomeX, maxYAllow, diff_Y, curTeachArea.HomeY, newTeachArea.HomeY, maxZAllow, diff_Z, curTeachArea.DistanceFromHomeZ, newTeachArea.DistanceFromHomeZ), AutoTeachState = AutoTeachState.AutoTeachDeck_VerifyTeachPoint, SelectedDeckTeachArea = newTeachArea, IsTeachPointShifted = m_isShifted });
        }

        /// <summary>
        /// Reads X, Y and Z from three consecutive EEPROM offsets, starting at the station's table
        /// entry.
        /// </summary>
        public TeachArea ReadTeachAreaFromFirmware(DeckStation station)
        {
            TeachArea area = new TeachArea();
            base.ShowDebugMessage("Get Teach Area from EEPROM");
            int eepromOffset = GetAutoTeachEEPROMValue(station);
            area.HomeX = m_gantry.ReadEepromInteger(eepromOffset, true);
            eepromOffset++;
            area.HomeY = m_gantry.ReadEepromInteger(eepromOffset, true);
            eepromOffset++;
            area.DistanceFromHomeZ = m_gantry.ReadEepromInteger(eepromOffset, true);
            return area;
        }

        /// <summary>
        /// Starting offset of each station's three-value block. A station without an entry throws,
        /// so verify mode cannot read a stored point for it.
        /// </summary>
        private int GetAutoTeachEEPROMValue(DeckStation station)
        {
            switch(station)
            {
                case DeckStation.BeadsAndBufferPlate:
                    return 75;
                case DeckStation.BufferPlate:
                    return 54;
                case DeckStation.HotTop:
                    return 87;
                case DeckStation.LiquidWaste:
                    return 81;
                case DeckStation.ReagentPlate:
                    return 57;
                case DeckStation.StripTube:
                    return 60;
                case DeckStation.ThermalCycler:
                    return 51;
                case DeckStation.TipBox1:
                    return 63;
                case DeckStation.TipBox2:
                    return 66;
                case DeckStation.TipBox3:
                    return 69;
                case DeckStation.TipBox4:
                    return 72;
                case DeckStation.TipDetection:
                    return 90;
                case DeckStation.TipsWaste:
                    return 78;
                case DeckStation.TubeHolder:
                    return 93;
                default:
                    throw ErrorResources.GetSystemException("Fail to get teach area", station);
            }
        }


        /// <summary>
        /// Linear search of the auto-teach info for the entry whose Module equals the station's
        /// enum name. The first match wins, and no match throws. Each call also runs the
        /// AutoTeachingInfo checks again.
        /// </summary>
        public StationProperty GetStationProperties(DeckStation location)
        {
            foreach (StationProperty SP in AutoTeachingInfo.StationProperties)
            {
                if(SP.Module == location.ToString())
                    return SP;
            }
            throw ErrorResources.GetSystemException("Unable to get station property from AutoTeachInfo file");
        }

        /// <summary>
        /// Only asks the gantry to read its layout version from the instrument.
        /// </summary>
        public void LoadAutoTeachingInfo(string fileName)
        {
            m_gantry.ReadLayoutVersion();
        }

        #region Get Temp Humid Sensor Value
        /// <summary>
        /// Copies DataSize reply bytes and decodes two floats in host byte order: temperature from
        /// bytes 0-3 and humidity from bytes 4-7. A reply shorter than eight bytes makes
        /// BitConverter throw.
        /// </summary>
        public TempHumidSensorRead ReadTHSValue()
        {
            TempHumidSensorRead result = new TempHumidSensorRead();
            CANData cdData = this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_TH_SENSOR, WaveDevice.Command.GETVAR);
            byte[] temperature = new byte[cdData.DataSize];
            Array.Copy(cdData.DataBytes, temperature, cdData.DataSize);
            result.Humidity = BitConverter.ToSingle(temperature, THS_HUMIDITY_VALUE_START_INDEX);
            result.Temperature = BitConverter.ToSingle(temperature, THS_TEMPERATURE_VALUE_START_INDEX);
            return result;
        }


        /// <summary>
        /// Returns the first reply byte cast to THSGetState.
        /// </summary>
        public THSGetState ReadTHSState()
        {
            CANData cdData = this.CommandHandshake((byte)CanBusAddress.Barcode, null, (byte)CameraCommand.CAM_TH_SENSOR_GETSTATUS, WaveDevice.Command.GETVAR);
            return (THSGetState)cdData.DataBytes[0];
        }

        /// <summary>
        /// Sends the reset action with a zero second byte.
        /// </summary>
        public void ResetTHS()
        {
            int deviceID = (byte)CanBusAddress.Barcode;
            byte[] arguement = new byte[]
            {
                (byte)THSPerform.THS_RESET_ALL,
                THS_NO_BROADCAST
            };
            this.CommandHandshake((byte)deviceID, arguement, (byte)CameraCommand.CAM_TH_SENSOR_PERFORM, WaveDevice.Command.SETVAR);
        }

        /// <summary>
        /// The second argument byte carries the broadcast period in seconds.
        /// </summary>
        public void StartTHSBroadcast(byte seconds)
        {
            this.CommandHandshake((byte)CanBusAddress.Barcode, new byte[] { (byte)THSPerform.THS_START_BROADCAST, seconds }, (byte)CameraCommand.CAM_TH_SENSOR_PERFORM, WaveDevice.Command.SETVAR);
        }

        public void StopTHSBroadcast()
        {
            int deviceID = (byte)CanBusAddress.Barcode;
            byte[] arguement = new byte[]
            {
                (byte)THSPerform.THS_STOP_BROADCAST,
                THS_NO_BROADCAST
            };
            this.CommandHandshake((byte)deviceID, arguement, (byte)CameraCommand.CAM_TH_SENSOR_PERFORM, WaveDevice.Command.SETVAR);
        }

        #endregion
    }

}
