/*
 * Service and remote-test commands for the instrument core. They read and write identity data such
 * as the device version and serial number, which are held in EEPROM through the gantry controller
 * and mirrored to or read back from InstrumentSettingsHelper's text store. They also set the OS
 * time zone or clock together with an external real-time clock, query firmware versions and reboot
 * modules. Remote-interface handlers simulate error dialogs, patch XML settings files and read or
 * set the RTC, replying with short strings framed by a leading \n and trailing \r. Most methods
 * catch every exception, log it and return false, an empty string or "\nACK|ERROR\r" rather than
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Xml;

using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using static Agilent.Exquisitor.Compact.BlueJay.ModuleName;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.DateAndTime;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.FileIO;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Utility;
using Agilent.Instrumentation.Framework.RemoteInterface;
using Ionic.Zip;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
	internal partial class CoreIntergration
	{
		/// <summary>
		/// First field of a SimulateErrorDialog input: E builds a firmware error, S a system error
		/// and W a firmware warning; Enum.Parse is called case-insensitively, so "e" also matches.
		/// </summary>
		public enum ErrorSymbol
		{
			E,
			S,
			W
		}

		public enum DeviceVersion
		{
			None = -1,
			RUO = 0,
			IVD = 1,
			BR = 2
		}

		private static object lockRuntimeInfo = new object();

		/// <summary>
		/// Module addresses passed to the module controllers. MagnetZ shares 0x0F with Magnet, and
		/// Chiller1 shares 0x0A with Chiller, so each pair names the same numeric ID.
		/// </summary>
		public enum BlueJayModuleID : int {
			BroadCast = 0x1F,
			GantryX   = 0x04,
			GantryY   = 0x05,
			GantryZ   = 0x07,
			Pipette   = 0x06,
			PCR         = 0x02,
			Heater      = 0x0D,
			Shaker      = 0x0E,
			Magnet      = 0x0F,
			Chiller     = 0x0A,
			BarcodeScanner = 0x03,
			PowerMisc   = 0x08,
			PCRHotTopX = 0x22,
			PCRHotTopZ = 0x42,
			MagnetX     = 0x2F,
			MagnetZ     = 0x0F,
			Chiller1      = 0x0A,
			Chiller2      = 0x0B,
			Chiller3      = 0x0C,
		}

		public enum FirmwareWarningErrorCode
		{
			STAT_MOTOR_ROTATION_COUNT_OVERFLOW = 80, //0x50
			STAT_UV_ELAPSED_TIME_OVERFLOW = 81 //0x51
		}

		public enum MotorTrackingStatus
		{
			None = 0,
			PASS = 1,
			FAIL = 2,
			OVERFLOW = 3
		}

		public enum SupportedDeviceType
		{
			AGILENT = 0,
			BR = 1
		}

		/// <summary>
		/// Reads the version as a float from EEPROM and parses its text form as an enum, so 1.0f
		/// prints as "1" and maps to IVD; a value whose text isn't a number or member name makes
		/// Enum.Parse throw. When hardware is bypassed the default RUO is kept and written to the
		/// text store. On any exception the stored text value is used instead and the store is left
		/// unchanged. The result is also cached in m_deviceVersion.
		/// </summary>
		private DeviceVersion GetDeviceVersion(out string message)
		{
			DeviceVersion deviceVersion = DeviceVersion.RUO;
			message = string.Empty;

			try
			{
				if (!AppSetting.IsByPassHardware)
				{
					if (m_controller != null && m_controller.GantryXYZ != null)
					{
						Single value = m_controller.GantryXYZ.ReadEepromFloat(Eeprom.INSTRUMENT_DEVICE_VERSION, true);
						deviceVersion = (DeviceVersion)Enum.Parse(typeof(DeviceVersion), value.ToString(), true);
					}

				}
				// Writes only when the stored text differs, so repeated calls with an unchanged
				// version don't rewrite the file.
				if (InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.DeviceVersion) != deviceVersion.ToString())
				{
					InstrumentSettingsHelper.WriteToTxt(InstrumentInformation.DeviceVersion, deviceVersion.ToString());
				}

			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.GetDeviceVersion.ReadFromEEPROM");
				if (e is SystemErrorException)
				{
					SystemErrorException exception = e as SystemErrorException;

					// The caller-facing message is set only for this specific EEPROM error; other
					// failures leave it empty while still falling back to the file.
					if (exception.ErrorName == "Invalid calibration value from EEPROM.")
						message = "Device Version is not preset";
				}

				string deviceVersionInFile = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.DeviceVersion);
				// An empty or missing file entry keeps the RUO default; a non-empty entry that
				// isn't a member name or number throws from inside the catch block and escapes the
				// method.
				if (!string.IsNullOrEmpty(deviceVersionInFile))
					deviceVersion = (DeviceVersion)Enum.Parse(typeof(DeviceVersion), deviceVersionInFile, true);
			}

			m_deviceVersion = deviceVersion;
			return deviceVersion;
		}

		/// <summary>
		/// The serial number spans four consecutive EEPROM addresses starting at
		/// INSTRUMENT_SERIAL_NUMBER. If the read throws or yields an empty string, the value saved
		/// in the text store is returned, which may itself be empty.
		/// </summary>
		public string GetSerialNumber()
		{

			string serialNumber = string.Empty;

			try
			{
				List<int> addresses = new List<int>();
				for (int i = 0; i < 4; i++)
				{
					addresses.Add(Eeprom.INSTRUMENT_SERIAL_NUMBER + i);
				}

				serialNumber = m_controller.GantryXYZ.ReadEepromString(addresses, true);
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.GetSerialNumber");
			}

			if (string.IsNullOrEmpty(serialNumber))
			{
				serialNumber = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber);
			}

			return serialNumber;

		}

		/// <summary>
		/// Accepts exactly two uppercase ASCII letters followed by eight digits. A null input makes
		/// Regex.IsMatch throw, which the catch turns into false. The EEPROM is written before the
		/// text store, so an EEPROM failure leaves the file untouched, and the event is logged only
		/// after both writes succeed.
		/// </summary>
		public bool SetSerialNumber(string serialNumber)
		{
			bool success = false;

			try
			{
				//Assume the serial number format is like "MY12345678"
				if (!Regex.IsMatch(serialNumber, "^[A-Z][A-Z]\\d{8}$"))
				{
					DebugLogger.Instance.AddDebug(string.Format("SetSerialNumber: Serial Number format is invalid. {0}", serialNumber));
					return success;
				}

				m_controller.GantryXYZ.WriteEepromString(Eeprom.INSTRUMENT_SERIAL_NUMBER, serialNumber);
				InstrumentSettingsHelper.WriteToTxt(InstrumentInformation.InstrumentSerialNumber, serialNumber);

				EventLogger.Instance.AddEvent(User, "10", "Set Serial Number", serialNumber);

				success = true;
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.SetSerialNumber");
			}

			return success;
		}

		/// <summary>
		/// Looks up the zone by exact, case-sensitive StandardName; an unknown name is only logged
		/// and returns false.
		/// </summary>
		public bool SetTimeZone(string timeZone)
		{
			bool success = false;
			try
			{
				TimeZoneCollection tzCollection = new TimeZoneCollection();
				tzCollection.PopulateList();

				TimeZoneInformation timeZoneInfo = null;
				foreach (TimeZoneInformation tzItem in tzCollection)
				{
					if (tzItem.StandardName == timeZone)
					{
						timeZoneInfo = tzItem;
						break;
					}
				}

				if (timeZoneInfo != null)
				{
					// The current zone is captured before switching so it can be restored if the
					// RTC write fails.
					TimeZoneInformation existingTimeZoneInfo = new TimeZoneInformation();
					DateTimeHelper.GetTimeZoneInformation(ref existingTimeZoneInfo);
					DateTimeHelper.SetTimeZoneInformation(timeZoneInfo);
					// Clears cached culture data so later local-time conversions see the new zone
					// rather than the cached one.
					CultureInfo.CurrentCulture.ClearCachedData();
					SystemDateTime.Reset();

					// The RTC receives local time under the new zone; only when that write
					// succeeds is the change logged and reported as success.
					bool isRTCSuccess = SetExternalRTC(DateTime.Now);
					if (isRTCSuccess)
					{
						EventLogger.Instance.AddEvent(User, "10", "Set Time Zone", timeZone);
						success = true;
					}
					else
					{
						//If fail to set external RTC, change the time zone back to the original one
						DateTimeHelper.SetTimeZoneInformation(existingTimeZoneInfo);
						CultureInfo.CurrentCulture.ClearCachedData();
						SystemDateTime.Reset();
					}
				}
				else
				{
					DebugLogger.Instance.AddDebug(string.Format("SetTimeZone: TimeZone is not found. {0}", timeZone));
				}
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.SetTimeZone");
			}

			return success;
		}

		/// <summary>
		/// Input must match "M/d/yyyy H:m:s tt" exactly under the invariant culture, with
		/// single-digit fields allowed; any mismatch throws and returns false.
		/// </summary>
		public bool SetDateTime(string dateTime)
		{
			bool success = false;

			try
			{
				DateTime newDateTime = DateTime.ParseExact(dateTime, "M/d/yyyy H:m:s tt", CultureInfo.InvariantCulture);
				// The clock before the change is saved so the OS time can be restored when the RTC
				// rejects the new value.
				DateTime oldDateTime = DateTime.Now;

				DateTimeHelper.LocalTime = newDateTime;
				SystemDateTime.Reset();

				bool isRTCSuccess = SetExternalRTC(newDateTime);
				if (isRTCSuccess)
				{
					success = true;

					EventLogger.Instance.AddEvent(User, "10", "Set Date Time", dateTime);
				}
				else
				{
					//If fail to set external RTC, change the date / time back to the original one
					DateTimeHelper.LocalTime = oldDateTime;
					SystemDateTime.Reset();
				}
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.SetDateTime");
			}

			return success;
		}

		/// <summary>
		/// Finds the first module whose dictionary name equals moduleName exactly. ID 0 doubles as
		/// "not found", so an unknown name returns an empty string without touching hardware.
		/// </summary>
		public string GetFirmwareVersion(string moduleName)
		{
			string firmwareVersion = string.Empty;

			byte moduleID = 0;
			foreach (KeyValuePair<byte, string> pair in ModuleDictionary)
			{
				if (pair.Value == moduleName)
				{
					moduleID = pair.Key;
					break;
				}
			}

			if (moduleID == 0)
				return firmwareVersion;

			return GetFirmwareVersion(moduleID);
		}

		/// <summary>
		/// Routes the query to the controller that owns the module and lets it fill
		/// firmwareVersion. An ID not listed in the switch returns an empty string, and a
		/// controller exception is logged with the module's dictionary name.
		/// </summary>
		public string GetFirmwareVersion(byte selectedModule)
		{
			string firmwareVersion = string.Empty;

			try
			{
				switch (selectedModule)
				{
					case (byte)BlueJayModuleID.GantryX:
					case (byte)BlueJayModuleID.GantryY:
					case (byte)BlueJayModuleID.GantryZ:
						m_controller.GantryXYZ.GetFirmwareVersion(selectedModule, out firmwareVersion);
						break;
					// Only ID 38 reaches the pipette controller; BlueJayModuleID.Pipette (0x06)
					// isn't a case here and falls through to the empty result.
					case 38:
						m_controller.Pipette.GetFirmwareVersion(selectedModule, out firmwareVersion);
						break;
					case (byte)BlueJayModuleID.PCR:
					case (byte)BlueJayModuleID.PCRHotTopX:
					case (byte)BlueJayModuleID.PCRHotTopZ:
						m_controller.ThermalCycler.GetFirmwareVersion(selectedModule, out firmwareVersion);
						break;
					case (byte)BlueJayModuleID.PowerMisc:
						m_controller.PowerMiscModule.GetFirmwareVersion(selectedModule, out firmwareVersion);
						break;
					case (byte)BlueJayModuleID.Heater:
					case (byte)BlueJayModuleID.Shaker:
					case (byte)BlueJayModuleID.Magnet:
					case (byte)BlueJayModuleID.MagnetX:
						m_controller.HSM.GetFirmwareVersion(selectedModule, out firmwareVersion);
						break;
					case (byte)BlueJayModuleID.BarcodeScanner:
						m_controller.Barcode.GetFirmwareVersion(selectedModule, out firmwareVersion);
						break;
					case (byte)BlueJayModuleID.Chiller:
						m_controller.Chiller.GetFirmwareVersion(selectedModule, out firmwareVersion);
						break;
				}
			}
			catch (Exception e)
			{
				LogError(e, string.Format("CoreIntergration.GetFirmwareVersion in module: {0}", ModuleDictionary[selectedModule]));
				//Do NOT show success message in this method when failed.
			}

			return firmwareVersion;
		}

		/// <summary>
		/// Issues a full reboot to PowerMisc and quick reboots to the other modules, waits
		/// REBOOT_TIMEOUT_MSEC, and then resets communication on every controller. The wait sits
		/// between the two phases so the resets happen after the modules restart. The first
		/// exception stops the remaining steps and returns false.
		/// </summary>
		public bool RebootModules()
		{
			try
			{
				ModuleController.PowerMiscModule.Reboot((byte)BlueJayModuleID.PowerMisc);
				ModuleController.Barcode.QuickReboot((byte)BlueJayModuleID.BarcodeScanner);
				ModuleController.Pipette.QuickReboot(BlueJayFirmwareConstants.PipettorMotor);
				ModuleController.Chiller.QuickReboot((byte)BlueJayModuleID.Chiller);
				ModuleController.GantryXYZ.QuickReboot((byte)BlueJayModuleID.GantryX);
				ModuleController.GantryXYZ.QuickReboot((byte)BlueJayModuleID.GantryY);
				ModuleController.GantryXYZ.QuickReboot((byte)BlueJayModuleID.GantryZ);
				ModuleController.HSM.QuickReboot((byte)BlueJayModuleID.Heater);
				ModuleController.ThermalCycler.QuickReboot((byte)BlueJayModuleID.PCR);
				System.Threading.Thread.Sleep(REBOOT_TIMEOUT_MSEC);
				ModuleController.PowerMiscModule.ResetCommunication();
				ModuleController.Barcode.ResetCommunication();
				ModuleController.Pipette.ResetCommunication();
				ModuleController.Chiller.ResetCommunication();
				ModuleController.GantryXYZ.ResetCommunication();
				ModuleController.HSM.ResetCommunication();
				ModuleController.ThermalCycler.ResetCommunication();
				return true;
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration() - RebootModules");
				return false;
			}
		}

		// method to trigger a error dialog, used by remote interface test code
		public string SimulateErrorDialog(string simulationString)
		{
			DebugLogger.Instance.AddDebug("CoreIntergration", "SimulateErrorDialog", string.Format("Simulation string: {0}", simulationString));

			// Expects "symbol-moduleId-code", for example "E-4-3": three parts, a decimal module
			// byte that must exist in ModuleDictionary, and a code. Any other part count is
			// rejected before parsing.
			string[] inputs = simulationString.Split('-');

			if (inputs.Length == 3)
			{
				try
				{
					ErrorSymbol errorSymbol = (ErrorSymbol)Enum.Parse(typeof(ErrorSymbol), inputs[0], true);
					string errorModule = ModuleDictionary[Convert.ToByte(inputs[1])];
					string code = inputs[2];

					List<ErrorLogging> list = null;

					switch (errorSymbol)
					{
						case ErrorSymbol.E:

							byte errorCode = Convert.ToByte(code);

							// there are 64 firmware error codes (1~64)
							if ((errorCode >= 1) && (errorCode <= 64))
							{
								UInt64 value = 0x0000000000000001;
								for (int j = 1; j < errorCode; j++)
								{
									value <<= 1;
								}

								FirmwareErrorException exception = new FirmwareErrorException(errorModule, null,
													new System.Collections.BitArray(BitConverter.GetBytes(value)),
													null);

								list = LogError(exception, errorModule);
							}
							else
							{
								DebugLogger.Instance.AddDebug("CoreIntergration", "SimulateErrorDialog", "Invalid firmware error");
								return string.Empty;
							}
							break;

						case ErrorSymbol.S:

							// For system errors the code string is passed through unparsed, and
							// the module name is set on the exception afterwards.
							SystemErrorException se_exception = new SystemErrorException(null, 0, code);
							se_exception.ModuleName = errorModule;

							list = LogError(se_exception, errorModule);
							break;

						case ErrorSymbol.W:

							// For warnings the code is parsed as one byte and its bits form the
							// BitArray directly; for example 81 sets bits 0, 4 and 6.
							FirmwareWarningException fw_exception = new FirmwareWarningException(errorModule, null,
												new System.Collections.BitArray(new byte[] { Convert.ToByte(code) }),
												null);

							list = LogError(fw_exception, errorModule);
							break;
					}

					if (list != null && list.Count > 0)
					{
						// Replies with the first logged entry as
						// "\n=ErrorID=ModuleName=ErrorMessage=ErrorType=\r". An empty or null list
						// gives an empty reply.
						return string.Format("\n={0}={1}={2}={3}=\r", list[0].ErrorID, list[0].ModuleName, list[0].ErrorMessage, list[0].ErrorType.ToString());
					}
					else
					{
						DebugLogger.Instance.AddDebug("CoreIntergration", "SimulateErrorDialog", "No error information");
						return string.Empty;
					}
				}
				catch (Exception e)
				{
					HandleException.Process("CoreIntergration|SimulateErrorDialog", e);
					return string.Empty;
				}
			}
			else
			{
				DebugLogger.Instance.AddDebug("CoreIntergration", "SimulateErrorDialog", "Incorrect format of simulation inputs [3 simulation inputs separated by '-' are expected]");
				return string.Empty;
			}
		}

		// method to change XML value, used by remote interface test code
		public string ChangeXmlValue(string[] xmlStrArr)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, external entities and DTDs referenced by the loaded file are
				// not fetched.
				doc.XmlResolver = null;

				string xmlPath = GetXmlPath(xmlStrArr[0]);

				// check whether file extension is xml
				if (Path.GetExtension(xmlPath).ToLower() != ".xml")
				{
					DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "Not an XML file");
					return "\nACK|ERROR\r";
				}

				// load xml file
				if (System.IO.File.Exists(xmlPath))
				{
					doc.Load(xmlPath);
				}
				else
				{
					DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "XML file not existing");
					return "\nACK|ERROR\r";
				}

				// get to-be-changed node by conditional attribute
				XmlNode toBeChangedNode = null;

				XmlNodeList xmlNodeList = doc.SelectNodes(xmlStrArr[1]);

				if (xmlStrArr[4].Length == 0)
				{
					// no conditional attribute
					if (xmlNodeList.Count > 0)
					{
						// no more than 1 XML node should be returned
						toBeChangedNode = xmlNodeList[0];
					}
				}
				else
				{
					// with conditional attribute
					foreach (XmlNode xmlNode in xmlNodeList)
					{
						// Every node returned by the XPath must carry the conditional attribute; a
						// node without it throws here, and the catch turns that into ACK|ERROR.
						if (xmlNode.Attributes[xmlStrArr[4]].Value == xmlStrArr[5])
						{
							// found
							toBeChangedNode = xmlNode;
							break;
						}
					}
				}

				if (toBeChangedNode == null)
				{
					// A missing node is created only when there is no condition. When a condition
					// was given and nothing matched, the file is left unchanged.
					if (xmlStrArr[4].Length > 0)
					{
						DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "No matching XML node found");
						return "\nACK|ERROR\r";
					}
					else
					{
						// create new XML node due to path not found
						string[] xmlPathArr = xmlStrArr[1].Split('/');

						// The first path segment must already select the root element. The loop
						// then walks the deeper segments, reusing nodes that exist and appending
						// elements that don't; for "Root/A/B", Root/A and then Root/A/B are
						// selected or created in turn.
						XmlNode xmlNode = doc.SelectSingleNode(xmlPathArr[0]); // XML root

						if (xmlNode == null)
						{
							DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "Incorrect XML root");
							return "\nACK|ERROR\r";
						}
						else
						{
							StringBuilder path = new StringBuilder();
							path.Append(xmlPathArr[0]);

							for (Int32 i = 1; i < xmlPathArr.Length; i++)
							{
								path.Append("/").Append(xmlPathArr[i]);
								xmlNode = doc.SelectSingleNode(path.ToString()) ??
											xmlNode.AppendChild(doc.CreateElement(xmlPathArr[i]));
							}

							toBeChangedNode = xmlNode;
							DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "New XML node created");
						}
					}
				}

				// An unchanged value returns early without saving, so the file's timestamp and
				// attributes stay untouched.
				if (xmlStrArr[2].Length == 0)
				{
					// no attribute specified
					if (toBeChangedNode.InnerText != xmlStrArr[3])
					{
						toBeChangedNode.InnerText = xmlStrArr[3];
					}
					else
					{
						DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "No XML value change");
						return "\nNo XML value change.\r";
					}
				}
				else
				{
					// with attribute
					if (toBeChangedNode.Attributes[xmlStrArr[2]] == null)
					{
						// A missing target attribute is created empty, and the comparison below
						// then sets its value.
						toBeChangedNode.Attributes.Append(doc.CreateAttribute(xmlStrArr[2]));
						DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "New XML attribute created");
					}

					if (toBeChangedNode.Attributes[xmlStrArr[2]].Value != xmlStrArr[3])
					{
						toBeChangedNode.Attributes[xmlStrArr[2]].Value = xmlStrArr[3];
					}
					else
					{
						DebugLogger.Instance.AddDebug("CoreIntergration", "ChangeXmlValue", "No XML value change");
						return "\nNo XML value change.\r";
					}
				}

				// need to set the file to be writable in order to save
				Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(xmlPath, FileAttributes.ReadOnly);

				// save back the change back to XML
				doc.Save(xmlPath);

				EventLogger.Instance.AddEvent("FSE", "CoreIntergration", "ChangeXmlValue", string.Format("Successfully change XML value: XML filename = {0}, XML node = {1}, XML attribute = {2}, XML value = {3}, conditional attribute = {4}, conditional value = {5}", xmlStrArr[0], xmlStrArr[1], xmlStrArr[2], xmlStrArr[3], xmlStrArr[4], xmlStrArr[5]));

				return "\nSuccessfully change XML value.\r";
			}
			catch (Exception e)
			{
				HandleException.Process("CoreIntergration|ChangeXmlValue", e);
			}

			return "\nACK|ERROR\r";
		}

		/// <summary>
		/// Known short names, matched case-insensitively, map to fixed settings files; any other
		/// string is returned as given and treated as a full path.
		/// </summary>
		private string GetXmlPath(string xmlFilename)
		{
			switch (xmlFilename.ToLower())
			{
				case "appsetting":
					return string.Format(@"{0}/Settings/AppSetting.xml", BluejaySettings.PathCollection.CurrentAppPath);
				case "controlsettings":
					return BluejaySettings.PathCollection.ControlSettingsFileFullPath;
				case "labwarelist":
					return string.Format(@"{0}/Settings/LabwareList.xml", BluejaySettings.PathCollection.CurrentAppPath);
				case "selftestlist":
					return string.Format(@"{0}/Settings/SelfTestList.xml", BluejaySettings.PathCollection.CurrentAppPath);
				case "userpreference":
					return BluejaySettings.PathCollection.UserPreferenceStoragePath;
				default:
					return xmlFilename;
			}
		}

		/// <summary>
		/// waitTime must parse as a UInt16 (0 to 65535); non-numeric or out-of-range text throws
		/// and returns false.
		/// </summary>
		public bool PowerReboot(string waitTime)
		{
			try
			{
				ModuleController.PowerMiscModule.PowerReboot(Convert.ToUInt16(waitTime));
				return true;
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.PowerReboot()");
				return false;
			}
		}

		/// <summary>
		/// Reports only whether the RTC write succeeded; the flag saying whether the RTC is
		/// supported is discarded.
		/// </summary>
		public bool SetExternalRTC(DateTime dateTime)
		{
			bool isValidRTC;
			return ExternalRTCManager.SetExternalRTCDateTime(dateTime, out isValidRTC);
		}

		public string SimulateExternalRTCError(string statusCode)
		{
			try
			{
				// The status code must parse as a UInt32; it is handed to the RTC manager as the
				// error to simulate on later calls.
				ExternalRTCManager.SetSimulationError(Convert.ToUInt32(statusCode));
				return "\nSUCCESS\r";
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.SimulateExternalRTCError()");
				return "\nACK|ERROR\r";
			}
		}

		public string SetExternalRTCRemoteCommand(string dateTime)
		{
			try
			{
				// Unlike SetDateTime, this format has no AM/PM designator, so H is read as a
				// 24-hour value.
				DateTime dt = DateTime.ParseExact(dateTime, "M/d/yyyy H:m:s", CultureInfo.InvariantCulture);

				if (!ExternalRTCManager.ValidateSetExternalRTCInput(dt))
				{
					return "\nDATE_TIME_OUT_OF_RANGE\r";
				}

				bool isValidRTC;
				bool isSuccess = ExternalRTCManager.SetExternalRTCDateTime(dt, out isValidRTC);

				// A failed write is reported as ACK|ERROR before the support flag is checked, so
				// an unsupported RTC whose write also fails gets ACK|ERROR, not RTC_NOT_SUPPORTED.
				if (!isSuccess)
				{
					return "\nACK|ERROR\r";
				}

				if (!isValidRTC)
				{
					return "\nRTC_NOT_SUPPORTED\r";
				}

				return "\nSUCCESS\r";
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.SetExternalRTCRemoteCommand()");
				return "\nACK|ERROR\r";
			}
		}

		public string GetExternalRTCRemoteCommand()
		{
			try
			{
				DateTime dateTime = DateTime.MinValue;
				bool isValidRTC;

				if (ExternalRTCManager.GetExternalRTCDateTime(ref dateTime, out isValidRTC))
				{
					// Success reply carries dash-separated, unpadded fields, such as
					// SUCCESS-yyyy-M-d-H-m-s.
					return string.Format("\nSUCCESS-{0}\r", dateTime.ToString("yyyy-M-d-H-m-s"));
				}
				else
				{
					// On failure, an RTC flagged as unsupported is reported separately from a
					// general read error.
					if (!isValidRTC)
					{
						return "\nRTC_NOT_SUPPORTED\r";
					}

					return "\nACK|ERROR\r";
				}
			}
			catch (Exception e)
			{
				LogError(e, "CoreIntergration.GetExternalRTCRemoteCommand()");
				return "\nACK|ERROR\r";
			}
		}

		/// <summary>
		/// Returns the PCR cycle count of the first labware in the current run that is a bait
		/// probe; no run data, no labware or no bait probe all yield "No Data".
		/// </summary>
		public string GetPCRCyclesFromProbe()
		{
			if (m_runDataModel != null && m_runDataModel.LabwareInfos != null && m_runDataModel.LabwareInfos.Count > 0)
			{
				foreach (LabwareInfo item in m_runDataModel.LabwareInfos)
				{
					if (item.IsBaitProbe())
					{
						return string.Format("\nPost-Capture PCR Cycles = {0}\r", item.PCRCycle);
					}
				}

				return "\nNo Data\r";
			}
			else
			{
				return "\nNo Data\r";
			}
		}

		/// <summary>
		/// A copy of the guide in the selected protocol folder overrides the default one in the
		/// settings folder. The loaded guide is returned only if it passes
		/// ValidatePostCaptureOptions for the given capture-size requirement; otherwise, or on any
		/// exception (including a null protocol folder path in Path.Combine), the result is null.
		/// </summary>
		public PostCaptureSelectionGuide LoadPostCaptureSelectionGuide(bool isCaptureSizeRequired)
		{
			PostCaptureSelectionGuide postCaptureSelectionGuide = null;

			try
			{
				string xmlFileName = "PostCaptureSelectionGuide.xml";
				string loadedFilePath = string.Empty;

				//Check if PostCaptureSelectionGuide.xml exists in current selected protocol folder path
				string overriddenFilePath = System.IO.Path.Combine(m_selectedProtocolFolderPath, xmlFileName);
				string defaultFilePath = System.IO.Path.Combine(BluejaySettings.PathCollection.AppPathSettingsFolderPath, xmlFileName);

				loadedFilePath = System.IO.File.Exists(overriddenFilePath)
									? overriddenFilePath
									: defaultFilePath;

				DebugLogger.Instance.AddDebug(this.GetType().Name, methodName: "LoadPostCaptureSelectionGuide", message: string.Format("Loaded file path = {0}", loadedFilePath));

				postCaptureSelectionGuide = XMLSerialization.Deserialize<PostCaptureSelectionGuide>(loadedFilePath);

				if (postCaptureSelectionGuide != null)
				{
					bool isValid = postCaptureSelectionGuide.ValidatePostCaptureOptions(isCaptureSizeRequired);
					postCaptureSelectionGuide = isValid ? postCaptureSelectionGuide : null;
				}
				else
				{
					DebugLogger.Instance.AddDebug(this.GetType().Name, methodName: "LoadPostCaptureSelectionGuide", message: "There is no Post-Capture Selection Guide.");
				}
			}
			catch (Exception e)
			{
				HandleException.Process(string.Format("{0}|LoadPostCaptureSelectionGuide|{1}:{2}", this.GetType().Name, e.GetType(), e.Message));
				postCaptureSelectionGuide = null;
			}

			return postCaptureSelectionGuide;
		}
	}

	/// <summary>
	/// Event arguments carrying the name of the user who logged in; the name is fixed at
	/// construction.
	/// </summary>
	public class LoginInfo : EventArgs
	{
		private string strUserName = string.Empty;

		public LoginInfo(string UserName)
		{
			strUserName = UserName;
		}

		public string UserName
		{
			get
			{
				return strUserName;
			}
		}

	}

	/// <summary>
	/// Attribute that attaches a fixed string to a member, read back through Value.
	/// </summary>
	public class EnumValue : Attribute
	{
		private string _value;
		public EnumValue(string value)
		{
			_value = value;
		}

		public string Value
		{
			get
			{
				return _value;
			}
		}
	}

	/// <summary>
	/// Event arguments reporting a module's name and its current temperature, both fixed at
	/// construction.
	/// </summary>
	public class ModuleTemperatureEvent : EventArgs
	{
		private string m_moduleName;
		private float m_currentTemperature;

		public string ModuleName
		{
			get { return m_moduleName; }
		}

		public float CurrentTemperature
		{
			get { return m_currentTemperature; }
		}

		public ModuleTemperatureEvent(string moduleName, float temperature)
		{
			m_moduleName = moduleName;
			m_currentTemperature = temperature;
		}
	}


}
