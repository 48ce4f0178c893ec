/*
 * Runs the deck auto-teach sequence as a self test and gathers its results. InitAutoTeachSettings
 * comes first: it resets the pass flag and the teach-point dictionary, opens the report log, hooks
 * ReceiveEventFromAutoTeachAction to the barcode module's UpdateAutoTeachData and announces the
 * AutoTeach status. PerformTeaching is then called per deck station. DeInitAutoTeachSettings
 * finishes by unhooking, parking the gantry when the door is open, announcing Ready and closing
 * the log. Progress events update the pass flag and the dictionary of new teach points, and each
 * event's description goes to AutoTeachLogger, a thin wrapper that writes single messages to one
 * file.
 */
using System;
using System.Collections.Generic;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;
using Agilent.Instrumentation.Framework.Core.Utility;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    public class AutoTeachLogger : DataLoggerBase
    {
        private string m_logDirectory;
        private string m_logFilename;

        public AutoTeachLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName, true)
        {
            m_logDirectory = logDirectory;
            m_logFilename = logFileName;
        }

        /// <summary>
        /// Each call builds a new LogInfo with the directory and file name captured at
        /// construction, so every message goes to the same file.
        /// </summary>
        public void AddLog(string message)
        {
            LogInfo logInfo = new LogInfo();
            logInfo.logDirectory = m_logDirectory;
            logInfo.logFileName = m_logFilename;
            logInfo.message = message;            
            this.WriteLog(logInfo);

        }
    }

   internal class AutoTeachingSelfTest
   {
       /// <summary>
       /// Starts true and can only turn false during a run; only InitAutoTeachSettings sets it
       /// back, so one failing event fails the whole run.
       /// </summary>
       private bool m_isSelfTestPass = true;  
       private bool m_isIHC = false;
       private AutoTeachLogger m_autoTeachLogger = null;
       private string m_logFilename = "AutoTeachReport.txt";
       /// <summary>
       /// Null until InitAutoTeachSettings runs; it holds one TeachArea per DeckStation, and later
       /// saves replace earlier ones.
       /// </summary>
       private Dictionary<DeckStation, TeachArea> m_newTeachPointsDict;
       /// <summary>
       /// Registered with the event broker under "Instrument.InstrumentStatusChanged" in
       /// InitAutoTeachSettings and removed in DeInitAutoTeachSettings.
       /// </summary>
       public event EventHandler InstrumentStatusChanged = null;
       public Dictionary<DeckStation, TeachArea> NewTeachPointsDictionary
       {
           get { return this.m_newTeachPointsDict; }
       }

       public AutoTeachingSelfTest(bool isIHC)
       {
           this.m_isIHC = isIHC;
       }

       /// <summary>
       /// Auto Teaching for the deck station
       /// </summary>
       public bool PerformTeaching(DeckStation deckStation, TeachAction teachAct, int maxAllowX, int maxAllowY, int maxAllowZ, bool findZOffset, bool isIntegratedPlate)
       {
           // The returned flag reflects only events received by the time AutoTeachDeckXYZ returns,
           // and it carries over results from earlier PerformTeaching calls since Init.
           CoreIntergration.Instance.ModuleController.Barcode.AutoTeachDeckXYZ(deckStation, teachAct, maxAllowX, maxAllowY, maxAllowZ, findZOffset, isIntegratedPlate);
           return m_isSelfTestPass;
       }
       
       /// <summary>
       /// Receive result from Auto teaching
       /// AutoTeachUpdateData provide the updated deck teaching information.
       /// </summary>
       public void ReceiveEventFromAutoTeachAction(AutoTeachUpdateData autoTeachData)
       {
           // A null update counts as a failure and is written only to the error log, not to the
           // report file.
           if (autoTeachData == null)
           {
               ErrorLogger.Instance.AddError("", "AutoTeachingSelfTest.ReceiveEventFromAutoTeachAction", "AutoTeachUpdateData is null.");
               m_isSelfTestPass = false;
               return ;        
           }

           switch (autoTeachData.AutoTeachState)
           {
               // Progress states change nothing here apart from their log line at the end.
               case AutoTeachState.DeckManualTeachZ:
               case AutoTeachState.DeckManualTeachXY:
               case AutoTeachState.GantryTeaching:
               case AutoTeachState.StripTubeManualTeachZ:
               case AutoTeachState.TipsWasteManualTeachZ:
               case AutoTeachState.Start:
                   {
                       break;
                   }
               case AutoTeachState.SaveCalibration:
                   {
                       TeachArea autoTeachArea = new TeachArea();
                       string strName = autoTeachData.SelectedDeckTeachArea.Module;
                       // Module names match case-insensitively, so "deck_bay_15" gives
                       // Deck_Bay_15; a name that is not a DeckStation makes Enum.Parse throw.
                       DeckStation tempDeckStation = (DeckStation)Enum.Parse(typeof(DeckStation), strName, true);

                       autoTeachArea.HomeX = autoTeachData.SelectedDeckTeachArea.HomeX;
                       autoTeachArea.HomeY = autoTeachData.SelectedDeckTeachArea.HomeY;
                       autoTeachArea.DistanceFromHomeZ = autoTeachData.SelectedDeckTeachArea.DistanceFromHomeZ;

                       // Removing and then adding overwrites any earlier teach point for the
                       // station.
                       if (m_newTeachPointsDict.ContainsKey(tempDeckStation))
                           m_newTeachPointsDict.Remove(tempDeckStation);

                       m_newTeachPointsDict.Add(tempDeckStation, autoTeachArea);

                       // Some stations carry dependent areas. Deck_Bay_3 also records the strip
                       // tube rack, and Deck_Bay_15 also records liquid waste and tip waste, so
                       // saving Deck_Bay_15 leaves three entries.
                       switch (tempDeckStation)
                       {
                           case DeckStation.Deck_Bay_3:
                               autoTeachArea = new TeachArea();
                               autoTeachArea.HomeX = autoTeachData.StripTubeTeachArea.HomeX;
                               autoTeachArea.HomeY = autoTeachData.StripTubeTeachArea.HomeY;
                               autoTeachArea.DistanceFromHomeZ = autoTeachData.StripTubeTeachArea.DistanceFromHomeZ;
                               m_newTeachPointsDict[DeckStation.Deck_Strip_Tube_Rack] = autoTeachArea;
                               break;
                           case DeckStation.Deck_Bay_15:
                               autoTeachArea = new TeachArea();
                               autoTeachArea.HomeX = autoTeachData.LiquidWasteTeachArea.HomeX;
                               autoTeachArea.HomeY = autoTeachData.LiquidWasteTeachArea.HomeY;
                               autoTeachArea.DistanceFromHomeZ = autoTeachData.LiquidWasteTeachArea.DistanceFromHomeZ;
                               m_newTeachPointsDict[DeckStation.Deck_LiquidWaste] = autoTeachArea;

                               autoTeachArea = new TeachArea();
                               autoTeachArea.HomeX = autoTeachData.TipsWasteWasteTeachArea.HomeX;
                               autoTeachArea.HomeY = autoTeachData.TipsWasteWasteTeachArea.HomeY;
                               autoTeachArea.DistanceFromHomeZ = autoTeachData.TipsWasteWasteTeachArea.DistanceFromHomeZ;
                               m_newTeachPointsDict[DeckStation.Deck_TipWaste] = autoTeachArea;
                               break;
                           default:
                               break;
                       }

                       break;
                   }
               case AutoTeachState.AutoTeachDeck_VerifyTeachPoint:
                   {
                       // A verified point counts as a test failure only when it has shifted.
                       // Abort and the progress states leave the flag unchanged.
                       if (autoTeachData.IsTeachPointShifted)
                           m_isSelfTestPass = false;
                       break;
                   }
               // Exceeding the retries fails the run regardless of any earlier successes.
               case AutoTeachState.Error_MaxRetriesExceeded:
                   {
                       m_isSelfTestPass = false;

                       break;
                   }
               case AutoTeachState.Abort:
                   {
                       break;
                   }
               default:
                   {
                       break;
                   }
           }

           // The logger exists only between Init and DeInit, so events outside that window are not
           // written to the report.
           if(m_autoTeachLogger != null)           
               m_autoTeachLogger.AddLog(autoTeachData.Description);          
       }

       /// <summary>
       /// Init Auto Teaching Event and teaching for "Teaching Mode"
       /// </summary>
       public void InitAutoTeachSettings()
       {
           // An older dictionary that callers may still hold through NewTeachPointsDictionary is
           // emptied before a new one replaces it.
           if (this.m_newTeachPointsDict != null && this.m_newTeachPointsDict.Count > 0)
           {
               this.m_newTeachPointsDict.Clear();
               this.m_newTeachPointsDict = null;
           }            

           m_newTeachPointsDict = new Dictionary<DeckStation, TeachArea>();
           m_isSelfTestPass = true;

           m_autoTeachLogger = new AutoTeachLogger(BluejaySettings.PathCollection.AutoTeachReportPath, m_logFilename);
           // Subscribes only when the event has no handlers, so repeated Init calls do not attach
           // this handler twice; if any other handler is already attached, this one is not added.
           if (CoreIntergration.Instance.ModuleController.Barcode.UpdateAutoTeachData == null)
           {
               CoreIntergration.Instance.ModuleController.Barcode.UpdateAutoTeachData += this.ReceiveEventFromAutoTeachAction;
           }

           // Teaching mode is switched on before the teach info and Z tuning variables are loaded.
           if (!CoreIntergration.Instance.ModuleController.Calibration.TravelPath.TeachingMode)
               CoreIntergration.Instance.ModuleController.Calibration.TravelPath.TeachingMode = true;
           CoreIntergration.Instance.ModuleController.Barcode.LoadAutoTeachingInfo(BluejaySettings.PathCollection.AutoTeachInfoXmlFullPath);
           CoreIntergration.Instance.ModuleController.Barcode.SetGantryZTuningVar();

           // The Z current limit threshold read from EEPROM is passed into the Z axis tuning;
           // DeInitAutoTeachSettings later calls ResetDefaultParam for Z.
           int csaParameter = CoreIntergration.Instance.ModuleController.GantryXYZ.ReadEepromInteger(Eeprom.Z_CURRENT_LIMIT_THRESHOLD, false);
           CoreIntergration.Instance.ModuleController.GantryXYZ.SetTuning(BlueJayModuleID.GANTRY_Z, 0x90, csaParameter);
           // Clears any user abort left over from a previous run.
           CoreIntergration.Instance.ModuleController.Barcode.IsUserAbortAutoTeach = false; 
           
           // The publication is registered only when the event has no handler yet; the AutoTeach
           // status is then raised in either case.
           if (InstrumentStatusChanged == null)
               CEventBroker.getInstance().AddPublication("Instrument.InstrumentStatusChanged",
                   this,
                   ref InstrumentStatusChanged);
           InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.AutoTeach));
       }

       /// <summary>
       /// DeInit Auto Teaching Event and update the auto teaching result
       /// </summary>
       public void DeInitAutoTeachSettings()
       {
           // Any exception is logged rather than rethrown, and the finally block still closes the
           // report log.
           try
           {
               // Reset the default parameters
               if (CoreIntergration.Instance.ModuleController.Barcode.UpdateAutoTeachData != null)
                   CoreIntergration.Instance.ModuleController.Barcode.UpdateAutoTeachData -= this.ReceiveEventFromAutoTeachAction;

               // With the door open, any busy axis is aborted, Z goes to 0 and the gantry homes;
               // with the door closed, no motion is commanded.
               if (StaticControl.Instance.InstrumentDoorStatus == InstrumentDoorStatus.DoorOpen)
               {
                   if (CoreIntergration.Instance.ModuleController.GantryXYZ.GetMotorStatus(Dimension.Z) == BLDCMotorState.MOTOR_BUSY
                    || CoreIntergration.Instance.ModuleController.GantryXYZ.GetMotorStatus(Dimension.X) == BLDCMotorState.MOTOR_BUSY
                    || CoreIntergration.Instance.ModuleController.GantryXYZ.GetMotorStatus(Dimension.Y) == BLDCMotorState.MOTOR_BUSY)
                   {
                       CoreIntergration.Instance.ModuleController.GantryXYZ.Abort();
                   }
                   CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Z, 0);
                   CoreIntergration.Instance.ModuleController.GantryXYZ.Home();
               }
               // Drops the teach info loaded by InitAutoTeachSettings.
               CoreIntergration.Instance.ModuleController.Barcode.AutoTeachingInfo = null;
               CoreIntergration.Instance.ModuleController.GantryXYZ.ResetDefaultParam(Dimension.Z);
               // Ready is announced only when the instrument is not in Error, so an error status
               // is not overwritten.
               if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error && InstrumentStatusChanged != null)
                   InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));
               CEventBroker.getInstance().RemovePublication("Instrument.InstrumentStatusChanged",
                  this,
                  ref InstrumentStatusChanged);
           }
           catch (Exception ex)
           {
               CoreIntergration.Instance.LogError(ex, "DeinitAutoTeachSettins");
           }
           finally
           {
               if (m_autoTeachLogger != null)
               {
                   // Disposed and set to null, so ReceiveEventFromAutoTeachAction stops logging
                   // and the next Init opens a new logger.
                   m_autoTeachLogger.Dispose(false);
                   m_autoTeachLogger = null;
               }
           }       
       }
   }
}
