/*
 * Reads and writes the XML files for deck configuration, calibration and protocols, and loads
 * liquid class profiles into one shared manager. Each XML kind has a static XmlSerializer that is
 * built on first use and then reused; it registers the labware, teach-area or operation subclasses
 * the file may contain. The load methods read from a file path and turn any exception into a
 * reported error and a null result, so callers check for null rather than catching.
 * GetSelectedDeck then picks one deck out of a loaded Configuration by station ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure.Modules;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    public static class ProtocolConfigurationUtility
    {
        #region Configuration management
        /// <summary>
        /// Cached configuration serializer, null until ConfigurationSerializer is first read.
        /// </summary>
        static XmlSerializer s_configurationSerializer = null;
         /// <summary>
         /// Provides an XML Serializer for the deck configuration
         /// </summary>
         public static XmlSerializer ConfigurationSerializer
         {
             get
             {
                 if (s_configurationSerializer == null)
                 {
                     // These labware classes are passed as known types so deck entries of these
                     // concrete classes can be read from and written to Configuration XML; other
                     // derived labware classes are not known to this serializer.
                     Type[] extraTypes = new Type[]
                     { 
                          typeof(PlateInfo),
                          typeof(StripTubeInfo),
                          typeof(TipBoxInfo),
                          typeof(TipWasteBinInfo),
                          typeof(ReservoirInfo),
                          typeof(TubeHolderInfo)
                         
                     };
                     s_configurationSerializer = new XmlSerializer(typeof(Configuration), extraTypes);
                 }
                 return s_configurationSerializer;
             }
         }

         /// <summary>
         /// Cached calibration serializer, built on first read with TeachArea as its only extra
         /// type.
         /// </summary>
         static XmlSerializer s_calibrationSerializer = null;
         /// <summary>
         /// Provides an XML Serializer for the calibration
         /// </summary>
         public static XmlSerializer CalibrationSerializer
         {
             get
             {
                 if (s_calibrationSerializer == null)
                 {
                     Type[] extraTypes = new Type[]
                     { 
                          typeof(TeachArea)                          
                     };
                     s_calibrationSerializer = new XmlSerializer(typeof(Calibration), extraTypes);
                 }
                 return s_calibrationSerializer;
             }
         }

         /// <summary>
         /// Load the configuration from a file
         /// </summary>
         /// <param name="configurationFilePath">the path of the configuration file</param>
         /// <returns>a Configuration object, null on failure</returns>
         public static Configuration LoadConfiguration(string configurationFilePath)
         {
             try
             {
                 using (StreamReader reader = new StreamReader(configurationFilePath))
                 {
                     // Malformed XML or an unreadable path throws and is handled in the catch
                     // below; the using block closes the reader in both cases.
                     Configuration config = ConfigurationSerializer.Deserialize(reader) as Configuration;
                     return config;
                 }
             }
             catch (Exception ex)
             {
                 // Only the exception message is reported, and the null return is the caller's
                 // sole failure signal.
                 HandleException.Process("Error ProtocolConfigurationUtility.cs - LoadConfiguration: " + ex.Message);
                 return null;
             }
         }

         /// <summary>
         /// Load the Calibration from a file
         /// </summary>
         /// <param name="calibrationFilePath">the path of the calibration file</param>
         /// <returns>a Calibration object, null on failure</returns>
         public static Calibration LoadCalibration(string calibrationFilePath)
         {

             try
             {
                 using (StreamReader reader = new StreamReader(calibrationFilePath))
                 {
                     Calibration calibration = CalibrationSerializer.Deserialize(reader) as Calibration;
                     return calibration;
                 }
             }
             catch (Exception ex)
             {
                HandleException.Process("Error ProtocolConfigurationUtility.cs - LoadCalibration: " + ex.Message);
                return null;
             }            
         }

        /// <summary>
        /// One LiquidClassManager shared by every caller of LiquidClassManager and LoadLiquidClass,
        /// created lazily on first access.
        /// </summary>
        static LiquidClassManager s_liquidClassManager = null;
        /// <summary>
        /// Gets the liquid class manager for the BlueJay Protocol Manager
        /// </summary>
        public static LiquidClassManager LiquidClassManager
        {
            get
            {
                if (s_liquidClassManager == null)
                {
                    s_liquidClassManager = new LiquidClassManager();

                }
                return s_liquidClassManager;
            }
        }

        /// <summary>
        /// Load the LIquid class from a file
        /// </summary>
        /// <param name="liquidClassFilePath">the path of the Liquid file</param>
        /// <returns>a Liquid Manage object, null on failure</returns>
        public static LiquidClassManager LoadLiquidClass(string liquidClassFilePath)
         {

             try
             {
                 // A missing file returns null without logging anything, unlike the catch branch
                 // below, which records an error.
                 if (System.IO.File.Exists(liquidClassFilePath))
                 {
                     using (StreamReader reader = new StreamReader(liquidClassFilePath))
                     {
                         // Profiles are loaded into the shared manager and that same instance is
                         // returned, so a successful load changes the manager that every other
                         // holder sees.
                         LiquidClassManager.LoadLiquidProfile(reader);
                         return LiquidClassManager;
                     }
                 }
                 return null;
             }
             catch (Exception ex)
             {
                 // This error is logged with code "8000" through ErrorLogger, rather than through
                 // HandleException as the other loaders do.
                 ErrorLogger.Instance.AddError("8000", "ProtocolConfigurationUtility:LoadLiquidClass", ex.Message);
                 return null;
             }
         }

        /// <summary>
        /// Save the calibration to a file
        /// </summary>
        /// <param name="calibration">the calibration object to save</param>
        /// <param name="calibrationFilePath">the path of the configuration file</param>
        /// <returns>true if successful, false on failure</returns>
        public static bool SaveCalibration(Calibration calibration, string calibrationFilePath)
         {
             try
             {
                 // StreamWriter creates the file, or overwrites it if it already exists.
                 using (StreamWriter writer = new StreamWriter(calibrationFilePath))
                 {
                     CalibrationSerializer.Serialize(writer, calibration);
                 }
                 // True is returned only after the using block has disposed the writer, so the XML
                 // has been flushed to the file.
                 return true;
             }
             catch (Exception ex)
             {
                 HandleException.Process("Error ProtocolConfigurationUtility.cs - SaveCalibration: " + ex.Message);
                 return false;
             }            
         }
        #endregion

        /// <summary>
        /// Scans configuration.DeckInfo in order and decides on the first deck whose ID equals
        /// locationID: it is returned if it is a T, otherwise an exception is thrown, even if a
        /// later deck with the same ID would match. Finding no deck throws the same message, so the
        /// two cases cannot be told apart by message. For example, asking for T at station 3 throws
        /// if deck 3 has another Deck type.
        /// </summary>
        public static T GetSelectedDeck<T>(int locationID, Configuration configuration) where T : Deck
        {
            foreach (Deck deck in configuration.DeckInfo)
            {
                if (deck.ID == locationID)
                {
                    if (deck is T)
                        return (T)deck;
                    else
                        throw new InvalidOperationException(String.Format("Unable to detect proper labware on at station {0}", locationID));
                }
            }
            throw new InvalidOperationException(String.Format("Unable to detect proper labware on at station {0}", locationID));
        }

        static XmlSerializer s_protocolSerializer = null;
        /// <summary>
        /// Provides an XML Serializer for the protocol
        /// </summary>
        public static XmlSerializer ProtocolSerializer
        {
            get
            {
                // The serializer is built once, so operation types the module controller reports
                // after this first read are left out of it.
                if (s_protocolSerializer == null)
                {
                    // Host operation types from the infrastructure Util list, plus the module
                    // controller's supported operation types, become known types so protocol steps
                    // of those concrete operation classes can be deserialized. CoreIntergration's
                    // module controller must therefore be available when this getter first runs.
                    List<Type> extraTypes = Agilent.Exquisitor.Compact.Infrastructure.Util.SupportedHostOperationsType;
                    extraTypes.AddRange(CoreIntergration.Instance.ModuleController.GetSupportedOperationsType());
                    s_protocolSerializer = new XmlSerializer(typeof(Protocol), extraTypes.ToArray());

                }
                return s_protocolSerializer;
            }
        }

        /// <summary>
        /// Load a protocol from a file
        /// </summary>
        /// <param name="protocolFilePath">the path of the protocol file</param>
        /// <returns>A protocol object, null on failure</returns>
        public static Protocol LoadProtocol(string protocolFilePath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(protocolFilePath))
                {
                    Protocol protocol = ProtocolSerializer.Deserialize(reader) as Protocol;
                    return protocol;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("Error ProtocolConfigurationUtility.cs - LoadProtocol: " + ex.Message);
                return null;
            }
        }

        
    }
}
