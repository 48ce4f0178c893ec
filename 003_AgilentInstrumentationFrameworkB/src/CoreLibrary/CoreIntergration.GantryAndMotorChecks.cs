/*
 * Gathers instrument data for a log bundle, keeps gantry travel limits in step with firmware, and
 * checks taught deck positions against them. LogCalibrationAndHUT copies the calibration file into
 * a Misc subfolder. It also writes HUT.txt with UV tube time, motor revolution counts and
 * preventive-maintenance dates read from module EEPROM, using the ID and address lists from
 * GetMotorTrackingList and GetPMList. CheckAndUpdateGantryMinMax writes firmware X/Y ranges into
 * the gantry calibration, and CheckIllegalZone tests every position from CheckXYLimit against
 * those same MinX/MaxX/MinY/MaxY fields. The remaining methods apply a rotation-count option to
 * each tracked motor and store the device version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Threading;
using System.Text;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using File = System.IO.File;
using RetryManager = Agilent.Exquisitor.Compact.Infrastructure.RetryManager;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    partial class CoreIntergration
    {
        /// <summary>
        /// Returns a one-element array holding only mainFolder, because the Misc subfolder it fills
        /// sits inside that folder. Failures are reported through HandleException.Process instead
        /// of being thrown, so the same array comes back whether or not logging succeeded.
        /// </summary>
        private string[] LogCalibrationAndHUT(string mainFolder)
        {
            string calibrationHutFolder = string.Empty;

            try
            {
                calibrationHutFolder = string.Format(@"{0}/Misc", mainFolder);
                // A Misc folder left from an earlier call is passed to DeleteDirectory with false;
                // only a missing folder is created here.
                if (Directory.Exists(calibrationHutFolder))
                {
                    Core.FileIO.Directory.DeleteDirectory(new DirectoryInfo(calibrationHutFolder), false);
                }
                else
                {
                    Core.FileIO.Directory.Create(calibrationHutFolder);
                }

                // A missing calibration file only produces a debug line; HUT data is still written
                // below.
                if (File.Exists(BluejaySettings.PathCollection.CalibrationFileFullPath))
                {
                    // Copy calibration file to log files folder
                    try
                    {
                        //copy calibration file
                        FileInfo calibration = new FileInfo(BluejaySettings.PathCollection.CalibrationFileFullPath);
                        // CopyTo is called without an overwrite flag, so it throws if a file of
                        // that name is already in Misc. The inner catch reports it and lets HUT
                        // logging continue.
                        calibration.CopyTo(string.Format(@"{0}/{1}", calibrationHutFolder, calibration.Name));
                    }
                    catch (Exception ex)
                    {
                        HandleException.Process(string.Format("CoreIntergration.cs - Copy Calibration File: {0}", ex.Message));
                    }

                }
                else
                {
                    DebugLogger.Instance.AddDebug("Log Calibration: Calibration file does not exist.");
                }
                // HUT values come from live modules, so this block is skipped in hardware-bypass
                // mode; the flush wait below still runs.
                if (!Core.Settings.AppSetting.IsByPassHardware)
                {
                    // Log HUT Data
                    using (StreamWriter sw = new StreamWriter(string.Format(@"{0}/HUT.txt", calibrationHutFolder)))
                    {
                        // value is shared by every read and set back to null in each catch, so a
                        // failed read is printed as a failure rather than repeating the previous
                        // reading.
                        byte[] value = null;

                        // UV
                        sw.WriteLine("UV");
                        try
                        {
                            // The UV entry is four bytes read as a UInt32 count of seconds and
                            // formatted by GetUVString.
                            value = this.ModuleController.PowerMiscModule.ReadTuning(Resources.POWER_MISC, PowerMiscTuning.UV_ELAPSED_TIME);
                        }
                        catch (Exception ex)
                        {
                            LogError(ex, "Log HUT Values: EEPROM value retrieval failure for UV Tube");
                            value = null;
                        }

                        // Each value line has three outcomes: a null read prints
                        // EEPROM_VALUE_RETRIEVAL_FAILURE, four 0xFF bytes print INVALID_VALUE, and
                        // anything else is decoded.
                        sw.WriteLine(String.Format("  UV Tube: {0}", value != null ? ValidateTuningValue(value) ? GetUVString(BitConverter.ToUInt32(value, 0)) : INVALID_VALUE : EEPROM_VALUE_RETRIEVAL_FAILURE));

                        // Motor EEPROM
                        List<byte> motorList = GetMotorTrackingList();
                        // Names are matched to motorList by index, so both lists must keep the
                        // same order. IDs 4, 5, 7, 38, 34, 66, 47, 15 and 14 map to Gantry X
                        // through HSM Shaker; a longer motor list would index past the end of this
                        // one.
                        List<string> motorRotationlogname =
                            new List<string>() {"Gantry X", "Gantry Y", "Gantry Z", "Pipette", "PCR X", "PCR Z", "HSM Magnet X", "HSM Magnet Z", "HSM Shaker"};
                        sw.WriteLine("\nMotor(Revolution)");

                        for (int i = 0; i < motorList.Count; i++)
                        {
                            // GetMotorValue catches read errors itself and returns null, so this
                            // loop needs no try block.
                            value = GetMotorValue(motorList[i], "Log HUT Values");
                            sw.WriteLine(String.Format("  {0}: {1}", motorRotationlogname[i],
                                value != null
                                    ? ValidateTuningValue(value) ? BitConverter.ToUInt32(value, 0).ToString() : INVALID_VALUE
                                    : EEPROM_VALUE_RETRIEVAL_FAILURE));
                        }

                        // PM List
                        List<int> pmList = GetPMList();
                        // components is matched to GetPMList by index; both hold six entries in
                        // the same order.
                        List<string> components = new List<string>() { "Waste Bin Holder", "Pipette (Barrels, ORing)", "PCR Rubber Seal", "Barcode Scanner Cover", "Deck Barcode Image", "LED Covers" };
                        sw.WriteLine("\nPreventative Maintenance List");
                        for (int i = 0; i < pmList.Count; i++)
                        {
                            try
                            {
                                value = this.ModuleController.GantryXYZ.ReadEepromByte(pmList[i], false);
                            }
                            catch (Exception ex)
                            {
                                LogError(ex, String.Format("Log HUT Values: EEPROM value retrieval failure for {0}", components[i]));
                                value = null;
                            }

                            // A PM entry is a float holding DateTime ticks. A positive value is
                            // truncated to Int64 and converted by ToLocalTime as if it were UTC,
                            // then printed as dd MMM yyyy. Zero or a negative value prints
                            // INVALID_VALUE.
                            sw.WriteLine(String.Format("  {0}: {1}", components[i],
                                value == null ? EEPROM_VALUE_RETRIEVAL_FAILURE :
                                !ValidateTuningValue(value) ? INVALID_VALUE :
                                BitConverter.ToSingle(value, 0) > 0 ? new DateTime(Convert.ToInt64(BitConverter.ToSingle(value, 0))).ToLocalTime().ToString("dd MMM yyyy") : INVALID_VALUE));
                        }
                    }
				}

                #region Wait for logging to flush
                // Polls once a second, at most MAX_SELF_DIAG_REPORTS times, until the general,
                // debug and raw-data logger queues are all empty. This gives queued entries time
                // to be written before the folder is returned. If the queues never empty, the loop
                // simply ends and the method returns anyway.
                for (int i = 0; i < MAX_SELF_DIAG_REPORTS; i++)
                {
                    if (LoggerManager.Instance.IsLoggerEmpty() && DebugLogger.Instance.IsQueueEmpty && RawDataLogger.Instance.IsQueueEmpty)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure outside the inner try blocks lands here; HUT.txt may then be partly
                // written.
                HandleException.Process(string.Format("CoreIntergration.cs - LogCalibrationAndHUT(): {0}",ex.Message));
            }

            // NOTE: in case we might log more than one directories in the future, so it's written in an array format
            return new string[] { mainFolder };
        }

        public string GetUVString(uint uv)
        {
            // Whole days are folded into hours, so durations past one day still read in hours.
            // Example: 90061 seconds is 1 day, 1 h, 1 min, 1 s, which prints "25h 01m 01s".
            // Minutes and seconds are padded to two digits; hours are not.
            TimeSpan ts = TimeSpan.FromSeconds(uv);
            //Format to (xxh yym zzs)
            return string.Format("{0}h {1}m {2}s", ts.Days == 0 ? ts.Hours : ts.Days * 24 + ts.Hours, ts.Minutes.ToString("D2"), ts.Seconds.ToString("D2"));
        }

        /// <summary>
        /// Reads tuning parameter 237 from the module that owns the motor ID, passing the ID as the
        /// node. An unknown ID is logged and returns null. A read exception is logged with the
        /// action text as prefix and also returns null, so callers need only a null check.
        /// </summary>
        public byte[] GetMotorValue(byte deviceID, string action)
        {
            byte[] result = null;
            try
            {
                switch (deviceID)
                {
                    case 4: //Gantry X
                    case 5: //Gantry Y
                    case 7: //Gantry Z
                        result = this.ModuleController.GantryXYZ.ReadTuning(deviceID, 237);
                        break;
                    case 38: //Pipette
                        result = this.ModuleController.Pipette.ReadTuning(deviceID, 237);
                        break;
                    case 34: //PCR X
                    case 66: //PCR Z
                        result = this.ModuleController.ThermalCycler.ReadTuning(deviceID, 237);
                        break;
                    case 47: //HSM Magnet X
                    case 15: //HSM Magnet Z
                    case 14: //HSM Shaker
                        result = this.ModuleController.HSM.ReadTuning(deviceID, 237);
                        break;
                    default:
                        DebugLogger.Instance.AddDebug(string.Format("Get Motor Rotation Count: Invalid motor ID ({0}).", deviceID));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, String.Format("{0}: EEPROM value retrieval failure for motor ID {1}", action, deviceID));
                result = null;
            }

            return result;
        }

        // PM List
        public List<int> GetPMList()
        {
            // EEPROM addresses of the six preventive-maintenance entries, in the order
            // LogCalibrationAndHUT labels them.
            List<int> hexAddressList = new List<int>();
            hexAddressList.Add(Eeprom.WASTE_BIN_HOLDER); // Waste Bin Holder
            hexAddressList.Add(Eeprom.PIPETTE_BARREL); // Pipette
            hexAddressList.Add(Eeprom.RUBBER_SEAL); // PCR Seal
            hexAddressList.Add(Eeprom.BARCODE_SCANNER_COVER); // Barcode Cover
            hexAddressList.Add(Eeprom.DECK_BARCODE); // Deck Barcode
            hexAddressList.Add(Eeprom.LED_COVER); // LED
            return hexAddressList;
        }

        /// <summary>
        /// Reads the X and Y motor ranges from gantry firmware. If any of the four values differs
        /// from the stored gantry calibration, it writes all four in, calls
        /// UpdateIllegalZoneToCalibration and saves the controller's calibration to the calibration
        /// file. When all four match, nothing is changed or saved.
        /// </summary>
        public void CheckAndUpdateGantryMinMax()
        {
            try
            {
                DebugLogger.Instance.AddDebug("Getting Min and Max for Gantry X and Gantry Y from firmware.");

                int minX = this.m_controller.GantryXYZ.ReadMinMotorRange(Dimension.X);
                int minY = this.m_controller.GantryXYZ.ReadMinMotorRange(Dimension.Y);

                int maxX = this.m_controller.GantryXYZ.ReadMaxMotorRange(Dimension.X);
                int maxY = this.m_controller.GantryXYZ.ReadMaxMotorRange(Dimension.Y);

                if (minX != m_instrumentCalibration.GantryCalibration.MinX || maxX != m_instrumentCalibration.GantryCalibration.MaxX ||
                    minY != m_instrumentCalibration.GantryCalibration.MinY || maxY != m_instrumentCalibration.GantryCalibration.MaxY)
                {
                    DebugLogger.Instance.AddDebug("Update calibration min and max value for Gantry X and Gantry Y.");

                    // If UpdateIllegalZoneToCalibration or the save throws after these
                    // assignments, the new limits stay in memory but the file is not written.
                    this.m_instrumentCalibration.GantryCalibration.MinX = minX;
                    this.m_instrumentCalibration.GantryCalibration.MaxX = maxX;
                    this.m_instrumentCalibration.GantryCalibration.MinY = minY;
                    this.m_instrumentCalibration.GantryCalibration.MaxY = maxY;

                    DebugLogger.Instance.AddDebug("Update calibration zone value.");
                    this.m_controller.GantryXYZ.UpdateIllegalZoneToCalibration();

                    // A false return from SaveCalibration is logged as error 8001 and not thrown;
                    // the in-memory limits keep their new values.
                    if (!ProtocolConfigurationUtility.SaveCalibration(this.m_controller.Calibration, BluejaySettings.PathCollection.CalibrationFileFullPath))
                    {
                        ErrorLogger.Instance.AddError("8001", "CoreIntergration:CheckAndUpdateGantryMinMax", "Failed to save calibration file.", LogType.General, false);
                    }
                }
            }
            catch (Exception ex)
            {                
                // A failed firmware read lands here before any assignment, leaving the calibration
                // unchanged.
                LogError(ex, "CoreIntergration.CheckAndUpdateGantryMinMax");
            }
        }

        /// <summary>
        /// Returns true without checking in bypass mode. Otherwise each check runs even after an
        /// earlier one fails, so every out-of-range position gets its own error, and any single
        /// failure makes the result false.
        /// </summary>
        public bool CheckXYLimit()
        {
            bool IsValid = true;

            if (Core.Settings.AppSetting.IsByPassHardware)
                return IsValid;

            try
            {
                // Logs the limits in use. Each check below projects one corner of a deck item:
                // buffer plate A1, thermal cycler A12, tip box H1 and reagent plate H12, each with
                // the pipette channel equal to the row. The tip waste bin uses its teach position
                // only.
                DebugLogger.Instance.AddDebug(string.Format("MinX:{0} MaxX:{1} MinY:{2} MaxY:{3}",
                                InstrumentCalibration.GantryCalibration.MinX, InstrumentCalibration.GantryCalibration.MaxX,
                                InstrumentCalibration.GantryCalibration.MinY, InstrumentCalibration.GantryCalibration.MaxY));

                // Buffer Plate
                if (!CheckPlateInfo(DeckStation.BufferPlate, "A", 1, "A"))
                {
                    IsValid = false;
                    ErrorLogger.Instance.AddError("XY1", "CheckXYLimit", "Failed to validate XY limit at Buffer Plate", LogType.Setup, false);
                }

                // Thermal Cycler
                if (!CheckPlateInfo(DeckStation.ThermalCycler, "A", 12, "A"))
                {
                    IsValid = false;
                    ErrorLogger.Instance.AddError("XY2", "CheckXYLimit", "Failed to validate Gantry XY limit at Thermal Cycler", LogType.Setup, false);
                }

                // TipBox 4
                if (!CheckTipBoxInfo(DeckStation.TipBox4, "H", 1, "H"))
                {
                    IsValid = false;
                    ErrorLogger.Instance.AddError("XY1", "CheckXYLimit", "Failed to validate Gantry XY limit at Tipbox 4", LogType.Setup, false);
                }

                // Reagent Plate
                if (!CheckPlateInfo(DeckStation.ReagentPlate, "H", 12, "H"))
                {
                    IsValid = false;
                    ErrorLogger.Instance.AddError("XY3", "CheckXYLimit", "Failed to validate Gantry XY limit at Reagent Plate", LogType.Setup, false);
                }

                // Tip Waste Bin
                if (!CheckTipwaste())
                {
                    IsValid = false;
                    ErrorLogger.Instance.AddError("XY4", "CheckXYLimit", "Failed to validate Gantry XY limit at Tip waste", LogType.Setup, false);
                }

            }
            catch (Exception ex)
            {
                // An exception stops the remaining checks and gives false. One example is a deck
                // of another type, which makes the as-cast in a helper return null.
                LogError(ex, "CoreIntergration.CheckXYLimit");
                IsValid = false;
            }


            DebugLogger.Instance.AddDebug(string.Format("XY Limit Check: {0}", IsValid));
            return IsValid;
        }

        //I. Check in the Teach Area area
        private bool CheckPlateInfo(DeckStation station, string row, ushort column, string pipetteChannel)
        {
            // Finds the station's teach area, then the deck configured for it in the current
            // protocol. The as-cast gives null if that deck is not a PlateInfo, and the member
            // access below then throws into CheckXYLimit's catch.
            TeachArea teachArea = PlateUtility.GetTeachArea(station, InstrumentCalibration);

            PlateInfo plateInfo = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, m_currentProtocolConfiguration) as PlateInfo;

            // The home point is the teach-area home plus the plate's teaching offsets scaled by
            // gantry resolution. GetColumnCoordinate treats this X as column 12, and
            // GetRowCoordinate treats this Y as the row passed in.
            float h12XHome = Convert.ToSingle(teachArea.HomeX + plateInfo.Plate.TeachingColOffset
                * m_instrumentCalibration.GantryCalibration.XResolution);

            float h12YHome = Convert.ToSingle(teachArea.HomeY + plateInfo.Plate.TeachingRowOffset
                                            * m_instrumentCalibration.GantryCalibration.YResolution);
            
            // Both coordinates are rounded to int before the range test in CheckIllegalZone.
            int x = GetColumnCoordinate(h12XHome, column, plateInfo.Plate.ColOffset, m_instrumentCalibration.GantryCalibration.XResolution);
            int y = GetRowCoordinate(h12YHome, row, pipetteChannel, plateInfo.Plate.RowOffset, m_instrumentCalibration.GantryCalibration.YResolution);

            DebugLogger.Instance.AddDebug(string.Format("DeckSation = {0}: X={1} Y={2}, HomeX={3}, HomeY={4}, TeachingColOffset={5}, TeachingRowOffset={6}",
                station.ToString(), x, y, teachArea.HomeX, teachArea.HomeY, plateInfo.Plate.TeachingColOffset, plateInfo.Plate.TeachingRowOffset));
                
            return CheckIllegalZone(x,y);   
        }

        //Tip Box contains home "H"
        private bool CheckTipBoxInfo(DeckStation station, string row, ushort column, string pipetteChannel)
        {
            // Same projection as CheckPlateInfo, but it takes its offsets from the TipBox of a
            // TipBoxInfo deck; any other deck type makes infor null.
            TeachArea teachArea = PlateUtility.GetTeachArea(station, InstrumentCalibration);
            TipBoxInfo infor = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, m_currentProtocolConfiguration) as TipBoxInfo;


            float h12XHome = Convert.ToSingle(teachArea.HomeX + infor.TipBox.TeachingColOffset
                * m_instrumentCalibration.GantryCalibration.XResolution);

            float h12YHome = Convert.ToSingle(teachArea.HomeY + infor.TipBox.TeachingRowOffset
                                            * m_instrumentCalibration.GantryCalibration.YResolution);

            int x = GetColumnCoordinate(h12XHome, column, infor.TipBox.ColOffset,
                m_instrumentCalibration.GantryCalibration.XResolution);

            int y = GetRowCoordinate(h12YHome, row, pipetteChannel, infor.TipBox.RowOffset, m_instrumentCalibration.GantryCalibration.YResolution);

            DebugLogger.Instance.AddDebug(string.Format("Tip Box: X={0} Y={1}, HomeX={2}, HomeY={3}, TeachingColOffset={4}, TeachingRowOffset={5}", 
                x, y, teachArea.HomeX, teachArea.HomeY, infor.TipBox.TeachingColOffset, infor.TipBox.TeachingRowOffset));

            return CheckIllegalZone(x, y);       
        }

        /// <summary>
        /// The tip waste position is the teach-area home plus the bin's teaching offsets only, with
        /// no row or column step, rounded to int with Convert.ToInt32.
        /// </summary>
        private bool CheckTipwaste()
        {
            TeachArea teachArea = PlateUtility.GetTeachArea(DeckStation.TipsWaste, InstrumentCalibration);

            TipWasteBinInfo infor = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, m_currentProtocolConfiguration) as TipWasteBinInfo;
            
            int x = Convert.ToInt32(
                    teachArea.HomeX + infor.TipWasteBin.TeachingColOffset * m_instrumentCalibration.GantryCalibration.XResolution);
            int y = Convert.ToInt32(
                     teachArea.HomeY + infor.TipWasteBin.TeachingRowOffset * m_instrumentCalibration.GantryCalibration.YResolution);


            DebugLogger.Instance.AddDebug(string.Format("Tip Waste: X={0} Y={1}, HomeX={2}, HomeY={3}, TeachingColOffset={4}, TeachingRowOffset={5}",
                x, y, teachArea.HomeX, teachArea.HomeY, infor.TipWasteBin.TeachingColOffset, infor.TipWasteBin.TeachingRowOffset));

            return CheckIllegalZone(x,y);
        }
        
        private bool CheckLiquidWaste()
        { 
            // Same calculation as CheckTipwaste, applied to the reservoir deck at the liquid waste
            // station.
            TeachArea teachArea = PlateUtility.GetTeachArea(DeckStation.LiquidWaste, InstrumentCalibration);
            Deck deck = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, m_currentProtocolConfiguration);
            ReservoirInfo infor = deck as ReservoirInfo;
            
            int x = Convert.ToInt32(
                    teachArea.HomeX + infor.Reservoir.TeachingColOffset * m_instrumentCalibration.GantryCalibration.XResolution);
            int y = Convert.ToInt32(
                     teachArea.HomeY + infor.Reservoir.TeachingRowOffset * m_instrumentCalibration.GantryCalibration.YResolution);


            DebugLogger.Instance.AddDebug(string.Format("Liquid Waste: X={0} Y={1}, HomeX={2}, HomeY={3}, TeachingColOffset={4}, TeachingRowOffset={5}",
                x, y, teachArea.HomeX, teachArea.HomeY, infor.Reservoir.TeachingColOffset, infor.Reservoir.TeachingRowOffset));
             
            return CheckIllegalZone(x, y);            
        }
        
        /// <summary>
        /// Splits pipetteChannel on commas, sorts the parts and uses the lowest as the start row.
        /// Letters map to 0-7 through "ABCDEFGH"; any other letter gives -1. The row shift is
        /// rounded to int before it is subtracted. Example: row "H", channel "A", rowOffset 9,
        /// yResolution 10 gives (0-7)*9*10 = -630, so y = h12YHome + 630. In the calls here row and
        /// channel match, so the shift is 0.
        /// </summary>
        private int GetRowCoordinate(float h12YHome, string row, string pipetteChannel,
            float rowOffset, double yResolution)
        {
            string[] results = (from channle in pipetteChannel.Split(',')
                                orderby channle
                                select channle).ToArray();

            string rowStr = "ABCDEFGH";

            int rowStartIndex = rowStr.IndexOf(results[0]);
            int rowEndIndex = rowStr.IndexOf(results.Last());

            int teachCornerIndex = rowStr.IndexOf(row[0]);

            int hRow = Convert.ToInt32(((rowStartIndex - teachCornerIndex)) * rowOffset * yResolution);

            float yH12 = h12YHome - hRow;

            return Convert.ToInt32(yH12);
        }
                
        private int GetColumnCoordinate(float h12XHome, ushort column,  float columnOffset, double xResolution)
        {
            // Column 12 sits at h12XHome, and lower columns step back by columnOffset*xResolution
            // each. Example: h12XHome 5000, column 1, columnOffset 9, xResolution 10 gives 5000 -
            // 11*9*10 = 4010.
            return Convert.ToInt32(h12XHome - (12 - column) * columnOffset * xResolution);
        }
        
        /// <summary>
        /// Both axes are tested separately, so one call can log both XY5 and XY6. IsInValid starts
        /// true and is set false on any violation. The bounds are inclusive: a position equal to
        /// MinX or MaxX passes.
        /// </summary>
        private bool CheckIllegalZone(int xPosition, int yPosition)
        {
            Point LimitPoint = new Point(xPosition, yPosition, 0);
            bool IsInValid = true;
           
            if ((LimitPoint.X < m_instrumentCalibration.GantryCalibration.MinX || 
                LimitPoint.X > m_instrumentCalibration.GantryCalibration.MaxX))
            {
                ErrorLogger.Instance.AddError("XY5", "XYLimit",
                    String.Format("X={0}. Range: {1} -> {2}", xPosition, InstrumentCalibration.GantryCalibration.MinX, InstrumentCalibration.GantryCalibration.MaxX));
                IsInValid = false;
            }

            if ((LimitPoint.Y < m_instrumentCalibration.GantryCalibration.MinY || 
                LimitPoint.Y > m_instrumentCalibration.GantryCalibration.MaxY))
            {
                ErrorLogger.Instance.AddError("XY6", "XYLimit",
                    String.Format("Y={0}. Range: {1} -> {2}", yPosition, InstrumentCalibration.GantryCalibration.MinY, InstrumentCalibration.GantryCalibration.MaxY));
                IsInValid = false;
            }

            return IsInValid;
        }

        /// <summary>
        /// Nine node IDs in a fixed order shared with the name list in LogCalibrationAndHUT. Each
        /// ID is handled by a case in GetMotorValue and SetMotorModuleRotationCount, and is looked
        /// up in ModuleName.ModuleDictionary when it overflows.
        /// </summary>
        public List<byte> GetMotorTrackingList()
        {
            List<byte> motorList = new List<byte>();
            motorList.Add(4); //Gantry X
            motorList.Add(5); //Gantry Y
            motorList.Add(7); //Gantry Z
            motorList.Add(38); // Pipette
            motorList.Add(34); //PCRXMotor,
            motorList.Add(66); //PCRZMotor,
            motorList.Add(47); //HSMMagnetMotor,
            motorList.Add(15); //HSMMagnetLiftMotor,
            motorList.Add(14); // HSMMixMotor

            return motorList;
        }

        /// <summary>
        /// Configure all modules with a new motor tracking configuration
        /// </summary>
        public bool ConfigureMotorRotationCountOption(MotorRotationCountOption option, out string overflowMessage)
        {
            // overflowMessage stays empty unless at least one motor reports an overflow, including
            // in bypass mode.
            overflowMessage = string.Empty;

            if (Core.Settings.AppSetting.IsByPassHardware)
                return true;
            else
            {
                //To record overflowed module message.
                string message = string.Empty;
                bool result = true;
                List<string> overflowMsg = new List<string>();
                List<byte> motorList = GetMotorTrackingList();
                MotorTrackingStatus status = MotorTrackingStatus.None;

                // Every motor is attempted even after a failure. An overflow is collected but
                // leaves result true; only FAIL makes it false.
                foreach (byte node in motorList)
                {
                    status = SetMotorModuleRotationCount(node, option, out message);
                    if (status == MotorTrackingStatus.OVERFLOW)
                    {
                        overflowMsg.Add(message);
                    }
                    else if (status == MotorTrackingStatus.FAIL)
                    {
                        result = false;
                    }
                }
                if (overflowMsg.Count > 0)
                {
                    // Builds the header line followed by the module names joined with ", ". For
                    // example, two overflowing modules P and Q give the header, a line break, then
                    // "P, Q".
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Motor rotation count overflow in module ");
                    for (int i = 0; i < overflowMsg.Count; i++)
                    {
                        if (i == 0)
                            sb.Append(overflowMsg[i]);
                        else
                            sb.AppendFormat(", {0}", overflowMsg[i]);
                    }

                    overflowMessage = sb.ToString();
                }
                return result;
            }
        }

        /// <summary>
        /// Sends the option to the module owning the motor ID. Gantry, thermal cycler and HSM
        /// magnet motors also pass their axis.
        /// </summary>
        private MotorTrackingStatus SetMotorModuleRotationCount(byte device, MotorRotationCountOption option, out string message)
        {
            message = string.Empty;
            try
            {
                switch (device)
                {
                    case 4: //Gantry X
                        m_controller.GantryXYZ.MotorRotationCount(Dimension.X, option);
                        break;
                    case 5: //Gantry Y
                        m_controller.GantryXYZ.MotorRotationCount(Dimension.Y, option);
                        break;
                    case 7: //Gantry Z
                        m_controller.GantryXYZ.MotorRotationCount(Dimension.Z, option);
                        break;
                    case 38: //Pipette
                        m_controller.Pipette.MotorRotationCount(option);
                        break;                    
                    case 34: //PCR X
                        m_controller.ThermalCycler.MotorRotationCount(SteppperMotorDimension.X, option);
                        break;
                    case 66: //PCR Z
                        m_controller.ThermalCycler.MotorRotationCount(SteppperMotorDimension.Z, option);
                        break;
                    case 47: //HSM Magnet X
                        m_controller.HSM.MagnetMotorRotationCount(SteppperMotorDimension.X, option);
                        break;
                    case 14: //HSM Shaker
                        m_controller.HSM.ShakerMotorRotationCount(option);
                        break;
                    case 15: //HSM Magnet Z
                        m_controller.HSM.MagnetMotorRotationCount(SteppperMotorDimension.Z, option);
                        break;
                    default:
                        // An unknown ID calls no module and still returns PASS.
                        break;
                }
              
                return MotorTrackingStatus.PASS;
            }
            catch (Exception ex)
            {
                //Ignore Warning that occurs retry know of warning & config fail. [smb2blrnd00026928]
                if (!HandleMotorRotationException(ex))
                {
                    LogError(ex, String.Format("SetModuleMotorRotationCount: Module: {0}, option= {1}", device.ToString(), option.ToString()));
                    return MotorTrackingStatus.FAIL;
                }
                else
                {
                    message = ModuleName.ModuleDictionary[device];
                    return MotorTrackingStatus.OVERFLOW;
                }
            }
        }

        /// <summary>
        /// Below code added to override the PIpette reset issue by reset the pipette node, this is
        /// a temporary solution as the script that running currently may not using the tuning reset script. Reset module communication indirectly update fw varaiple.
        /// to avoid invalid value and warning on setting motor rotation.
        /// [SMB2BLRND00026928] 
        /// </summary>
        public bool HandleMotorRotationException(Exception ex)
        {
            //Handle warning in pipette during download motor rotation
            if (ex is RetryManager.AbortOperationException)
            {
                // Only an AbortOperationException wrapping a FirmwareWarningException qualifies;
                // any other exception returns false.
                if (ex.InnerException is FirmwareWarningException)
                {
                    FirmwareWarningException warning = ex.InnerException as FirmwareWarningException;
                    List<ErrorHandlingData> errorBit = ErrorLibrary.Instance.GetWarningHandling(warning.ModuleName, warning.ErrorBits);

                    foreach (ErrorHandlingData item in errorBit)
                    {
                        if (item.ErrorType == ErrorType.FIRMWARE_WARNING)
                        {
                            // The first firmware warning with code 80 or 81 resets communication
                            // with the reporting module and returns true, so the reset runs at
                            // most once per call. Other codes fall through to false.
                            if (item.ErrorCode == 80 || item.ErrorCode == 81)
                            {
                                ResetCommunication(warning.ModuleName);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool ValidateTuningValue(byte[] value)
        {
            // Returns false only for exactly four bytes that are all 0xFF. Any other length,
            // including empty, returns true. value must not be null, so callers check for null
            // first.
            if (value.Length == 4 &&
                value[0] == 0xFF && value[1] == 0xFF &&
                value[2] == 0xFF && value[3] == 0xFF)
                return false;
            else
                return true;
        }

        public bool SetDeviceVersion(string version)
        {
            bool result = false;
            try
            {
                // Parsing ignores case, and an unknown name throws; the catch logs it and returns
                // false. None is rejected explicitly.
                DeviceVersion deviceVersion = (DeviceVersion)Enum.Parse(typeof(DeviceVersion), version, true);
                if (deviceVersion == DeviceVersion.None)
                    return false;

                // In bypass mode, or without a controller or gantry, nothing is written and false
                // is returned.
                if (!Core.Settings.AppSetting.IsByPassHardware && m_controller != null && m_controller.GantryXYZ != null)
                {
                    // The enum's numeric value is stored in EEPROM as a float. This write comes
                    // first, so if it throws, m_deviceVersion, the settings text file and the
                    // event log stay unchanged.
                    float deviceVersionFloat = Convert.ToInt64(deviceVersion);
                    m_controller.GantryXYZ.WriteEepromFloat(Eeprom.INSTRUMENT_DEVICE_VERSION, deviceVersionFloat);

                    m_deviceVersion = deviceVersion;
                    SystemSettings.InstrumentSettingsHelper.WriteToTxt(InstrumentInformation.DeviceVersion, version);
                    EventLogger.Instance.AddEvent("Manufacturing", "8000", "Set Device Version", version);

                    // The status light is refreshed only after m_deviceVersion holds the new
                    // value.
                    Bar.StaticControl.Instance.UpdateStatusLightColor();
                    result = true;
                }
            }
            catch (Exception ex)
            {                
                LogError(ex, "CoreIntergration.SetDeviceVersion");
            }
            return result;
        }
    }
}
