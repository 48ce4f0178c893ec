/*
 * Each test gets a fresh temp folder, its own System_Info.txt and any missing registry keys. It
 * then drives the system settings screens and their screen classes directly, often through
 * reflection into private members, and checks the files, registry values and zip archives they
 * leave. Setup runs before every test: it recreates the temp folder, points the info file path at
 * a file with a known name and serial, loads the shipped settings, blanks the loading dialog name
 * and creates the shell folders key when absent. Cleanup undoes these in reverse. Tests that
 * change shared singletons (CoreIntergration fields, the LAN flag, the clock) put the old values
 * back in their own finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Comm.Connection;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.DateAndTime;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Ionic.Zip;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.Win32;
using Calibration = Agilent.Exquisitor.Compact.BlueJay.Calibration;
using Configuration = Agilent.Exquisitor.Compact.BlueJay.Configuration;
using UserPreference = Agilent.Exquisitor.Compact.BlueJay.UserPreference;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The system settings jobs: the instrument name saved to System_Info.txt, the LAN page's
    /// Apply and the export of log folders to the USB drive; the pages built from their
    /// dialog files: the date and time set, the LAN page while the status bar checks the link, a
    /// new folder on the USB drive, and the layout version behind the gantry range check.
    /// </summary>
    [TestClass]
    public class SystemSettingsUnitTest
    {
        /// <summary>
        /// Shared by Click and the reflective calls on private instance members; the static
        /// m_adapterKey field is read with its own static flags instead.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// The per-test temp folder; Cleanup deletes it recursively, so nothing a test writes under
        /// it reaches the next test.
        /// </summary>
        private string m_root;
        private string m_savedInfoPath;
        private string m_savedLoadingDialog;
        private string m_savedAppRootFolder;
        /// <summary>
        /// Holds the top-most registry path CreateDeviceKey had to create for each call; deleting
        /// that one subtree removes every key and value made below it.
        /// </summary>
        private List<string> m_createdKeys = new List<string>();

        [TestInitialize]
        public void Setup()
        {
            m_root = Path.Combine(Path.GetTempPath(), "SystemSettingsUnitTest");
            // Clears what a run that stopped before Cleanup left behind, so each test starts from
            // an empty folder.
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
            Directory.CreateDirectory(m_root);

            // Saved before redirecting, so Cleanup can point the helper back at the file it used
            // before.
            m_savedInfoPath = InstrumentSettingsHelper.SystemInfoTextPath;
            InstrumentSettingsHelper.SystemInfoTextPath = Path.Combine(m_root, "System_Info.txt");
            // Known contents for the tests: the serial becomes the prefix of the export zip name,
            // and InstrumentName is the line the name test overwrites.
            File.WriteAllLines(InstrumentSettingsHelper.SystemInfoTextPath, new string[] {
                "InstrumentName=Instrument", "InstrumentSerialNumber=SN0000001", "LastLoginUser=Admin", "DeviceVersion=RUO" });

            // The pages run outside the program's window, which has no loading dialog container.
            new SettingLoader();
            // Read after SettingLoader has run, so Cleanup restores the loaded name rather than an
            // earlier one.
            m_savedLoadingDialog = CoreSetting.loadingDialog.name;
            CoreSetting.loadingDialog.name = string.Empty;
            // Two tests point the root at m_root; this saved value undoes that at Cleanup.
            m_savedAppRootFolder = AppSetting.AppRootFolder;
            // The device's shell folders key, as start.sh creates it: Core.FileIO.Directory reads it.
            CreateDeviceKey(@"System\Explorer\Shell Folders", "My Documents", @"\My Documents");
        }

        [TestCleanup]
        public void Cleanup()
        {
            // Only keys this class created are deleted; keys that already existed on the machine
            // are left alone.
            foreach (string key in m_createdKeys)
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
            CoreSetting.loadingDialog.name = m_savedLoadingDialog;
            AppSetting.AppRootFolder = m_savedAppRootFolder;
            InstrumentSettingsHelper.SystemInfoTextPath = m_savedInfoPath;
            // Runs last, after the info path no longer points into the folder.
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// A registry key the device has, created with the given name/value pairs when this
        /// machine's registry lacks it; what was created is deleted again at cleanup.
        /// </summary>
        private void CreateDeviceKey(string path, params object[] namesAndValues)
        {
            // Prefixes are tried from shortest to longest. Example: for System\Explorer\Shell
            // Folders with System present but System\Explorer absent, depth 1 passes, depth 2
            // records System\Explorer and breaks. CreateSubKey then makes both missing levels, and
            // Cleanup removes the System\Explorer tree.
            string[] parts = path.Split('\\');
            for (int depth = 1; depth <= parts.Length; depth++)
            {
                using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(string.Join("\\", parts, 0, depth)))
                {
                    if (existing == null)
                    {
                        m_createdKeys.Add(string.Join("\\", parts, 0, depth));
                        break;
                    }
                }
                // Reached only when this full path already exists; its values are then left as
                // they are and none of the given pairs are written.
                if (depth == parts.Length)
                {
                    return;
                }
            }
            // CreateSubKey makes every missing level in one call and opens the key writable for
            // the values.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                // Pairs are read as name at even index, value at the following odd index; with no
                // pairs the key is only created.
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        private static void Click(Control control)
        {
            // Raises the control's Click handlers as a tap would, without needing a window or
            // mouse message.
            typeof(Control).GetMethod("OnClick", Private).Invoke(control, new object[] { EventArgs.Empty });
        }

        [TestMethod]
        public void TestInstrumentNameSavedToSystemInfo()
        {
            // As the page does: the name shown comes from the file, a new one is written back.
            InstrumentSettings page = new InstrumentSettings();
            // The page is pointed at the test's info file, so WriteToTxt edits that file.
            page.SystemInfoTextPath = InstrumentSettingsHelper.SystemInfoTextPath;
            page.InstrumentName = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName);
            // WriteToTxt is private, so it is invoked through reflection with the new name as its
            // only argument.
            typeof(InstrumentSettings).GetMethod("WriteToTxt", Private).Invoke(page, new object[] { "Bench-01" });

            Assert.AreEqual("Bench-01", InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName));
            Assert.AreEqual("SN0000001", InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber));
            // Exactly one InstrumentName line shows the write replaced the existing line instead
            // of appending; the unchanged serial shows other lines survive.
            Assert.AreEqual(1, File.ReadAllLines(page.SystemInfoTextPath).Count(l => l.StartsWith("InstrumentName=")));
        }

        /// <summary>
        /// The four boxes of an address on the LAN page, as the user types them.
        /// </summary>
        private static void Type(SmoothListbox page, string boxes, string address)
        {
            // The address needs at least four dot-separated parts; box names are the prefix plus 1
            // to 4, so txtIPAddr gets txtIPAddr1 to txtIPAddr4, and any extra parts are ignored.
            string[] parts = address.Split('.');
            for (int i = 0; i < 4; i++)
            {
                page.CurrentLoadedControls[boxes + (i + 1)].MainText = parts[i];
            }
        }

        /// <summary>
        /// Apply on the LAN page, in the program's window, over the adapter's TcpIp key: an address
        /// of 300 is refused with the page's message and nothing is written; a valid static address
        /// is written to the key (DHCP off) and the adapter rebound.
        /// </summary>
        [TestMethod]
        public void TestLANSettingApply()
        {
            // The adapter lookup is asserted to succeed before the static m_adapterKey is read on
            // the next line.
            Assert.IsTrue((bool)typeof(LANSetting).GetMethod("GetAdapterName", Private).Invoke(new LANSetting(), null));
            string adapterKey = (string)typeof(LANSetting).GetField("m_adapterKey", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Dictionary<string, object> saved = new Dictionary<string, object>();
            // Snapshot of the adapter key's values, written back in finally; a missing key gives
            // an empty snapshot.
            using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(adapterKey))
            {
                foreach (string name in existing == null ? new string[0] : existing.GetValueNames())
                {
                    saved[name] = existing.GetValue(name);
                }
            }
            // With no pairs this only records the key for deletion when it is missing; the
            // starting values are set next.
            CreateDeviceKey(adapterKey);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(adapterKey))
            {
                key.SetValue("EnableDHCP", 0);
                // The refused Apply must leave this value in place, which is checked after the
                // first click.
                key.SetValue("IpAddress", "192.0.2.50");
            }
            // Paired with Close in finally, so the window goes even when an assertion fails.
            ProgramWindow.Open();
            try
            {
                SmoothListbox page = ProgramWindow.Show("MainPanel", "LANSetting");
                Assert.AreEqual("LANSetting", page.FormName);
                List<string> messages = new List<string>();
                // The fourth box gets 300, outside 0 to 255, so Apply must refuse the whole
                // address.
                Type(page, "txtIPAddr", "192.0.2.300");
                Type(page, "txtSubnet", "255.255.255.0");
                Type(page, "txtGateway", "192.0.2.1");
                // The messages list is handed over before Apply; after the click it must hold only
                // the page's refusal text.
                ProgramWindow.Answer("OK", messages);
                ProgramWindow.Click(page, "Apply");
                CollectionAssert.AreEqual(new string[] { "Invalid IP address." }, messages);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(adapterKey))
                {
                    Assert.AreEqual("192.0.2.50", key.GetValue("IpAddress"));
                }

                Type(page, "txtIPAddr", "192.0.2.60");
                Type(page, "txtSubnet", "255.255.0.0");
                Type(page, "txtGateway", "192.0.2.254");
                // A valid static address this time; the registry is then expected to hold DHCP off
                // and all three typed values.
                ProgramWindow.Click(page, "Apply");
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(adapterKey))
                {
                    Assert.AreEqual(0, key.GetValue("EnableDHCP"));
                    Assert.AreEqual("192.0.2.60", key.GetValue("IpAddress"));
                    Assert.AreEqual("255.255.0.0", key.GetValue("Subnetmask"));
                    Assert.AreEqual("192.0.2.254", key.GetValue("DefaultGateway"));
                }
                // Still one message: the valid Apply added nothing to the list.
                Assert.AreEqual(1, messages.Count, string.Join(" ", messages));
            }
            finally
            {
                ProgramWindow.Close();
                // CreateSubKey opens the adapter key writable, so the snapshot values can be put
                // back.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(adapterKey))
                {
                    foreach (KeyValuePair<string, object> value in saved)
                    {
                        key.SetValue(value.Key, value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Apply on the Date and Time page sets the device clock, and the page then shows the time
        /// that was set.
        /// </summary>
        [TestMethod]
        public void TestDateTimeApplyShowsSetTime()
        {
            // Paths the page builds from the app root then point into the temp folder that Cleanup
            // removes.
            AppSetting.AppRootFolder = m_root;
            SmoothListbox form = StartUnitTest.LoadPage("TimeDateSetting");
            TimeDateSetting page = (TimeDateSetting)form.PluginClass;
            // OnLoad and then OnDataFromPreviousForm, the order CoreForm uses when it shows a
            // page, so the boxes are filled before the year is changed.
            page.OnLoad();
            page.OnDataFromPreviousForm();
            try
            {
                form.CurrentLoadedControls["Year"].MainText = "2031";
                page.Apply_OnClick(null, EventArgs.Empty);

                // Both the clock and the page's box must show the year that was applied.
                Assert.AreEqual(2031, DateTimeHelper.LocalTime.Year);
                Assert.AreEqual("2031", form.CurrentLoadedControls["Year"].MainText);
            }
            finally
            {
                // Puts the helper's local time and the external clock back to the host's current
                // time before the page is disposed.
                DateTimeHelper.LocalTime = DateTime.Now;
                CoreIntergration.Instance.SetExternalRTC(DateTime.Now);
                page.OnDispose();
            }
        }

        /// <summary>
        /// The status bar publishes the link state on every check: what the user typed on the LAN
        /// page stays, and only a change of connection reloads the boxes.
        /// </summary>
        [TestMethod]
        public void TestLANSettingKeepsTypedAddressUntilConnectionChanges()
        {
            SmoothListbox form = StartUnitTest.LoadPage("LANSetting");
            LANSetting page = (LANSetting)form.PluginClass;
            page.OnLoad();
            Assert.IsTrue((bool)typeof(LANSetting).GetMethod("GetAdapterName", Private).Invoke(page, null));
            // The values are written only if the adapter key is missing; an existing key keeps its
            // own values.
            CreateDeviceKey((string)typeof(LANSetting).GetField("m_adapterKey", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null),
                "EnableDHCP", 0, "IpAddress", "192.0.2.50", "Subnetmask", "255.255.255.0", "DefaultGateway", "192.0.2.1", "DhcpServer", "192.0.2.1");
            bool savedConnected = CoreIntergration.Instance.IsLANConnected;
            CoreIntergration.Instance.IsLANConnected = true;
            try
            {
                // Fills the boxes from the key while the link is marked connected; the user's
                // typing follows.
                page.OnDataFromPreviousForm();
                form.CurrentLoadedControls["txtIPAddr4"].MainText = "77";

                // Same connection state as when the boxes were filled, so the typed value must
                // survive the event.
                page.LANStatusConnection_Event(null, EventArgs.Empty);
                Assert.AreEqual("77", form.CurrentLoadedControls["txtIPAddr4"].MainText);

                CoreIntergration.Instance.IsLANConnected = false;
                // The state changed, so the event must reload the boxes and replace the typed
                // value.
                page.LANStatusConnection_Event(null, EventArgs.Empty);
                Assert.AreNotEqual("77", form.CurrentLoadedControls["txtIPAddr4"].MainText);
            }
            finally
            {
                CoreIntergration.Instance.IsLANConnected = savedConnected;
                page.OnDispose();
            }
        }

        /// <summary>
        /// New Folder on the Export to USB dialog shows Create, which makes the named folder in the
        /// selected USB folder.
        /// </summary>
        [TestMethod]
        public void TestExportNewFolderCreatesFolder()
        {
            string usb = Path.Combine(m_root, "USB Disk");
            Directory.CreateDirectory(usb);
            SmoothListbox form = StartUnitTest.LoadPage("ExportToUSB");
            ExportToUSB dialog = (ExportToUSB)form.PluginClass;
            dialog.OnLoad();
            LoadedCollection colControls = form.CurrentLoadedControls;
            ((UIFileExplorer)colControls["PanelFolderExplorer"]).AddRoot(usb);
            ((UIFileExplorer)colControls["PanelFolderExplorer"]).SelectedIndex = 0;
            try
            {
                Click(colControls["btnNewFolder"]);
                // Walks from Create up through each parent that is a UIBase, so an assertion
                // failure names the hidden parent.
                for (Control shown = colControls["btnCreate"]; shown is UIBase; shown = shown.Parent)
                {
                    Assert.IsTrue(((UIBase)shown).UIVisible, shown.Name + " hides Create");
                }

                colControls["txtBoxNewFolder"].MainText = "Logs";
                // Create must make the folder under the selected root, using the text typed into
                // the new folder box.
                Click(colControls["btnCreate"]);
                Assert.IsTrue(Directory.Exists(Path.Combine(usb, "Logs")));
            }
            finally
            {
                dialog.OnDispose();
            }
        }

        /// <summary>
        /// The module controller reads the instrument's layout version when the program starts it,
        /// so the gantry range check passes without the auto verify of the health check.
        /// </summary>
        [TestMethod]
        public void TestXYLimitCheckedWithoutAutoVerify()
        {
            BlueJayModulesController controller = CoreIntergration.Instance.ModuleController;
            // The CAN bus is opened before its connection is read from ConnectionLoader and set on
            // the core.
            DeviceUnitTest.OpenCANBus();
            Calibration calibration = controller.Calibration;
            Configuration configuration = controller.Configuration;
            ConnectionBase conn = CoreIntergration.Instance.m_conn;
            Action<LogData> savedLogData = Logger.Instance.LogData;
            // The instrument's calibration, deck configuration and preferences, as Initialize loads them.
            string[] fields = { "m_instrumentCalibration", "m_currentProtocolConfiguration", "m_userPreference" };
            object[] loaded = { ProtocolConfigurationUtility.LoadCalibration(PathCollection.DefaultCalibrationFileFullPath),
                ProtocolConfigurationUtility.LoadConfiguration(PathCollection.CanConfigurationFileFullPath), new UserPreference() };
            object[] saved = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                saved[i] = typeof(CoreIntergration).GetField(fields[i], Private).GetValue(CoreIntergration.Instance);
                typeof(CoreIntergration).GetField(fields[i], Private).SetValue(CoreIntergration.Instance, loaded[i]);
            }
            CoreIntergration.Instance.m_conn = ConnectionLoader.Connection["CANBus"];
            try
            {
                // Passing true to InitModulesController and then getting true from CheckXYLimit is
                // what the test requires.
                Assert.IsTrue(CoreIntergration.Instance.InitModulesController(true));
                Assert.IsTrue(CoreIntergration.Instance.CheckXYLimit());
            }
            finally
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    typeof(CoreIntergration).GetField(fields[i], Private).SetValue(CoreIntergration.Instance, saved[i]);
                }
                CoreIntergration.Instance.m_conn = conn;
                // The controller's calibration and configuration and the logger's delegate are
                // captured before the run and restored, so later tests see them unchanged.
                controller.Calibration = calibration;
                controller.Configuration = configuration;
                Logger.Instance.LogData = savedLogData;
            }
        }

        /// <summary>
        /// Export All takes the diagnostic reports through a temporary copy made with
        /// Core.FileIO.Directory, which works on the device's registry.
        /// </summary>
        [TestMethod]
        public void TestExportAllZipsDiagnosticReport()
        {
            AppSetting.AppRootFolder = m_root;
            // The report folder sits one level below Diagnostic, which is the folder handed to the
            // dialog.
            string ihcResults = Path.Combine(m_root, "Files", "Diagnostic", "IHCResults");
            Directory.CreateDirectory(ihcResults);
            File.WriteAllText(Path.Combine(ihcResults, "IHC.res"), "passed");

            ExportToUSB dialog = new ExportToUSB();
            // The dictionary maps the diagnostic report name to the Diagnostic folder, as the
            // chosen folders reach the dialog.
            typeof(ExportToUSB).GetField("m_folderDictionary", Private).SetValue(dialog,
                new Dictionary<string, string> { { CoreIntergration.DIAGNOSTIC_REPORT, Path.GetDirectoryName(ihcResults) } });
            // The archive is written straight into the temp root, so no USB folder is needed for
            // this test.
            string zipPath = CoreIntergration.Instance.GenerateZipPath(m_root, "All");
            typeof(ExportToUSB).GetMethod("ZipFolder", Private).Invoke(dialog, new object[] { zipPath });

            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                // The entry keeps the exported folder's own name as its prefix: Diagnostic, then
                // IHCResults, then the file.
                Assert.AreEqual("passed", new StreamReader(zip["Diagnostic/IHCResults/IHC.res"].OpenReader()).ReadToEnd());
            }
        }

        [TestMethod]
        public void TestExportZipsChosenLogFolders()
        {
            string eventLog = Path.Combine(m_root, "EventLog");
            string errorLog = Path.Combine(m_root, "ErrorLog");
            string usb = Path.Combine(m_root, "USB Disk");
            Directory.CreateDirectory(eventLog);
            Directory.CreateDirectory(errorLog);
            Directory.CreateDirectory(usb);
            File.WriteAllText(Path.Combine(eventLog, "AppEventLogger.txt"), "event");
            File.WriteAllText(Path.Combine(errorLog, "AppErrorLogger.txt"), "error");

            // The folders chosen on ExportFileExplorer reach the dialog as name -> path.
            ExportToUSB dialog = new ExportToUSB();
            typeof(ExportToUSB).GetField("m_folderDictionary", Private).SetValue(dialog,
                new Dictionary<string, string> { { "System Log", eventLog }, { "Error Log", errorLog } });
            // The name starts with the serial read from the test's System_Info.txt, then the given
            // kind, hence the prefix checked below.
            string zipPath = CoreIntergration.Instance.GenerateZipPath(usb, "All");
            typeof(ExportToUSB).GetMethod("ZipFolder", Private).Invoke(dialog, new object[] { zipPath });

            // An empty error message means ZipFolder recorded no failure for either folder.
            Assert.AreEqual(string.Empty, typeof(ExportToUSB).GetField("m_errorMessage", Private).GetValue(dialog));
            StringAssert.StartsWith(Path.GetFileName(zipPath), "SN0000001_All_");
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                // Each folder appears under its own directory name, so the two log files land in
                // separate entries.
                Assert.AreEqual("event", new StreamReader(zip["EventLog/AppEventLogger.txt"].OpenReader()).ReadToEnd());
                Assert.AreEqual("error", new StreamReader(zip["ErrorLog/AppErrorLogger.txt"].OpenReader()).ReadToEnd());
            }
        }
    }
}
