using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using ProtocolDetails = Agilent.Instrumentation.Framework.Bluejay.Model.ProtocolDetails;
using ProtocolVersion = Agilent.Instrumentation.Framework.Bluejay.Model.ProtocolVersion;
using Agilent.Instrumentation.Framework.Core.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Xml.Serialization;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The shipped protocol package and its run. The package is installed from the app's Template
    /// folder by ProtocolFileManager. The run is as the run page starts it: 008's ProtocolHandler
    /// dispatching to 001's module controller on the CAN bus as the program opens it (the shipped
    /// CANBus connection, CANBase, the device stand-in in stubs/native). The protocol is the one in the
    /// installed package (set the thermal cycler to 37, the chiller to 4, dwell 15 s, stop the
    /// thermal cycler).
    /// </summary>
    [TestClass]
    public class ProtocolRunUnitTest
    {
        private const string PROTOCOL_NAME = "Basic Incubation";
        private const int DWELL_ID = 3;
        private const int STOP_THERMAL_ID = 4;

        private static BlueJayModulesController s_controller;
        private static string s_previousRoot;
        private ProtocolHandler m_handler;
        private ConcurrentQueue<int> m_startedOperations = new ConcurrentQueue<int>();
        private BlockingCollection<RunCompletedEventArgs> m_runCompleted = new BlockingCollection<RunCompletedEventArgs>();

        /// <summary>
        /// The program builds the module controller once on the CAN bus it opened; so does this class.
        /// The device storage is a temporary folder, restored at the end.
        /// </summary>
        [ClassInitialize]
        public static void OpenModulesController(TestContext context)
        {
            Logger.Instance.LogData = data => { };
            s_controller = new BlueJayModulesController(DeviceUnitTest.OpenCANBus(), null, new Configuration(), new Calibration());
            s_previousRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), "ProtocolPackageUnitTest");
        }

        [ClassCleanup]
        public static void CloseModulesController()
        {
            s_controller.CANCommunication = null;
            AppSetting.AppRootFolder = s_previousRoot;
        }

        /// <summary>
        /// Installs the Template folder's packages as the app does at start, on a device whose
        /// protocol list is seeded from the shipped Settings/SupportedProtocolsList.xml.
        /// </summary>
        private static ProtocolFileManager InstallShippedPackages()
        {
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            ProtocolFileManager manager = new ProtocolFileManager();
            // The constructor checks the list on its own thread; let that end before installing.
            System.Threading.Thread.Sleep(500);
            for (int i = 0; i < 50 && manager.IsChecking; i++)
                System.Threading.Thread.Sleep(100);
            manager.LoadDefaultProtocol();
            return manager;
        }

        /// <summary>
        /// The selected version's package unpacked as the run set-up does it (CoreIntergration's
        /// DecrypteProtocol); returns its folder.
        /// </summary>
        private static string UnpackSelected(ProtocolFileManager manager)
        {
            ProtocolVersion version = manager.GetSelectedProtocolVersion(PROTOCOL_NAME);
            string unpacked = Path.Combine(PathCollection.ProtocolUnzipPath, PROTOCOL_NAME, version.Version);
            Directory.CreateDirectory(unpacked);
            manager.DecryptProtocolFile("/" + AppSetting.AppRootFolder + version.Path, unpacked);
            return unpacked;
        }

        [TestInitialize]
        public void OpenProtocolHandler()
        {
            Logger.Instance.LogData = data => { };
            m_handler = new ProtocolHandler();
            m_handler.AddModulesController(s_controller);
            m_handler.ProtocolMode = ProtocolMode.Protocol;
            m_handler.OperationStarted += (sender, e) => m_startedOperations.Enqueue(e.OperationID);
            m_handler.RunCompleted += (sender, e) => m_runCompleted.Add(e);

            // The protocol file the installed package's FileInfo names, read as the app's
            // ProtocolConfigurationUtility reads it: the host operations and the controller's
            // supported operations are the serializer's extra types.
            string unpacked = UnpackSelected(InstallShippedPackages());
            Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo fileInfo =
                Agilent.Instrumentation.Framework.Core.XMLSerialization.Deserialize<Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo>(Path.Combine(unpacked, "FileInfo.xml"));
            string protocolFile = fileInfo.PackagedProtocolFileSets.SelectMany(set => set.PackagedFiles).First(f => f.Type == FileType.Protocol).FileName;
            List<Type> operationTypes = new List<Type>(Util.SupportedHostOperationsType);
            operationTypes.AddRange(s_controller.GetSupportedOperationsType());
            using (StreamReader reader = new StreamReader(Path.Combine(unpacked, protocolFile)))
            {
                m_handler.Protocol = (Protocol)new XmlSerializer(typeof(Protocol), operationTypes.ToArray()).Deserialize(reader);
            }
        }

        /// <summary>
        /// The template package verifies and is installed under its name and version (package kept,
        /// files unpacked, version selected in the shipped protocol list); a file in the Template
        /// folder that is not a signed package is refused and the rest still install.
        /// </summary>
        [TestMethod]
        public void ProtocolPackageInstallTest()
        {
            string notAPackage = Path.Combine(PathCollection.TemplateFolderPath, "Not a package_v1.0.bjp");
            File.WriteAllText(notAPackage, "<FileInfo Version=\"2.0\" ProtocolName=\"" + PROTOCOL_NAME + "\" />");
            try
            {
                ProtocolFileManager manager = InstallShippedPackages();

                ProtocolVersion installed = manager.GetSelectedProtocolVersion(PROTOCOL_NAME);
                Assert.IsNotNull(installed);
                Assert.AreEqual("1.0", installed.Version);
                Assert.AreEqual("/Files/Protocols/Basic Incubation/Basic Incubation_v1.0.bjp", installed.Path);
                Assert.AreEqual(1, new ProtocolDetails().Deserializer(PathCollection.SupportedProtocolListFilePath).Protocols[0].Version.Count);
                CollectionAssert.AreEqual(new string[] { "Basic Incubation_v1.0.bjp" },
                    Directory.GetFiles(Path.Combine(PathCollection.ProtocolFilesPath, PROTOCOL_NAME)).Select(Path.GetFileName).ToArray());
                string unpacked = UnpackSelected(manager);
                Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo fileInfo =
                    Agilent.Instrumentation.Framework.Core.XMLSerialization.Deserialize<Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo>(Path.Combine(unpacked, "FileInfo.xml"));
                Assert.AreEqual(string.Empty, fileInfo.CheckFileExists(unpacked));
                CollectionAssert.AreEqual(new string[] { "Sample Preparation" }, manager.GetApplicationList());
            }
            finally
            {
                File.Delete(notAPackage);
            }
        }

        /// <summary>
        /// Every step runs in order and reaches the instrument (the thermal cycler's hold segment
        /// reads back 37), and the run completes as passed with the handler idle again.
        /// </summary>
        [TestMethod]
        public void ProtocolRunCompletedTest()
        {
            // The simulator connection makes every dwell last 1 s.
            m_handler.SimulatorProtocolState(ConnectionType.Simulator);
            m_handler.Run();

            RunCompletedEventArgs completed;
            Assert.IsTrue(m_runCompleted.TryTake(out completed, 20000), "the run did not complete");
            Assert.AreEqual(Result.Passed, completed.Result);
            CollectionAssert.AreEqual(new int[] { 1, 2, DWELL_ID, STOP_THERMAL_ID }, m_startedOperations.ToArray());
            Assert.AreEqual(RunningState.Idle, m_handler.IsRunning);
            Assert.AreEqual(37.0, s_controller.ThermalCycler.ReadProfileTemperaturePlateauDuration(1, 0).Temperature, 0.001);
        }

        /// <summary>
        /// A loop of 3 inside a loop of 2 around the dwell runs the dwell 6 times: the inner loop
        /// repeats in full on the outer loop's second pass.
        /// </summary>
        [TestMethod]
        public void ProtocolNestedLoopTest()
        {
            List<Agilent.Exquisitor.Compact.Infrastructure.Operations.Operation> operations = m_handler.Protocol.MainProgram.First(process => process.Operations.Exists(operation => operation.ID == DWELL_ID)).Operations;
            int dwell = operations.FindIndex(operation => operation.ID == DWELL_ID);
            operations.Insert(dwell + 1, new Agilent.Exquisitor.Compact.Infrastructure.Operations.EndLoop { ID = 13, IsEnabled = true });
            operations.Insert(dwell + 1, new Agilent.Exquisitor.Compact.Infrastructure.Operations.EndLoop { ID = 12, IsEnabled = true });
            operations.Insert(dwell, new Agilent.Exquisitor.Compact.Infrastructure.Operations.StartLoop { ID = 11, Loop = 3, IsEnabled = true });
            operations.Insert(dwell, new Agilent.Exquisitor.Compact.Infrastructure.Operations.StartLoop { ID = 10, Loop = 2, IsEnabled = true });
            m_handler.SimulatorProtocolState(ConnectionType.Simulator);
            m_handler.Run();

            RunCompletedEventArgs completed;
            Assert.IsTrue(m_runCompleted.TryTake(out completed, 30000), "the run did not complete");
            Assert.AreEqual(Result.Passed, completed.Result);
            Assert.AreEqual(6, m_startedOperations.Count(id => id == DWELL_ID));
        }

        /// <summary>
        /// A user abort during the 15 s dwell ends the run at once as aborted by the user: the steps
        /// after the dwell never start and every module is told to abort.
        /// </summary>
        [TestMethod]
        public void ProtocolAbortTest()
        {
            m_handler.Run();
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!m_startedOperations.Contains(DWELL_ID) && DateTime.Now < deadline)
            {
                System.Threading.Thread.Sleep(50);
            }
            Assert.IsTrue(m_startedOperations.Contains(DWELL_ID), "the dwell did not start");

            m_handler.AbortProtocol(Result.AbortedByUser);

            RunCompletedEventArgs completed;
            Assert.IsTrue(m_runCompleted.TryTake(out completed, 10000), "the run did not end within the dwell");
            Assert.AreEqual(Result.AbortedByUser, completed.Result);
            CollectionAssert.DoesNotContain(m_startedOperations.ToArray(), STOP_THERMAL_ID);
            Assert.AreEqual(RunningState.Idle, m_handler.IsRunning);
            Assert.AreEqual(s_controller.GetModules().Count, m_handler.AbortModuleTable.Count);
            CollectionAssert.DoesNotContain(new List<bool>(m_handler.AbortModuleTable.Values), false);
        }
    }
}
