using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay.Operations.HSM;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Logging (011) as the program joins it: a module writes its entries through Logger, and the
    /// core's module log, hooked as the error dialog's Retrieve System CAN Log hooks it, writes
    /// them to the instrument's debug log, in CANLog/SystemCANLog while that log is retrieved.
    /// </summary>
    [TestClass]
    public class LoggingUnitTest
    {
        private Action<LogData> m_previousLogData;
        private ICANCommunication m_previousBus;

        [TestInitialize]
        public void Setup()
        {
            m_previousLogData = Logger.Instance.LogData;
            m_previousBus = CoreIntergration.Instance.ModuleController.CANCommunication;
            CoreIntergration.Instance.ModuleController.CANCommunication = DeviceUnitTest.OpenCANBus();
        }

        [TestCleanup]
        public void Cleanup()
        {
            // The system initialisation that follows a retrieval sends the module log back to the
            // modules' folders.
            typeof(CoreIntergration).GetField("m_isSystemCANLog", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CoreIntergration.Instance, false);
            Logger.Instance.LogData = m_previousLogData;
            CoreIntergration.Instance.ModuleController.CANCommunication = m_previousBus;
        }

        /// <summary>
        /// The lines of the log that end with this entry.
        /// </summary>
        private static int Count(string log, string entry)
        {
            if (!File.Exists(log))
            {
                return 0;
            }
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return Regex.Matches(reader.ReadToEnd(), Regex.Escape("|" + entry) + "\r?\n").Count;
            }
        }

        /// <summary>
        /// The heater switched off by the protocol's OffHeat step is logged by the HSM module; with
        /// the system CAN log retrieved, its entry is written to the system CAN log.
        /// </summary>
        [TestMethod]
        public void TestModuleEntryWrittenToSystemCANLog()
        {
            const string ENTRY = "Successfully turn off heater";
            string log = DebugLogger.LOG_DIRECTORY + "/CANLog/SystemCANLog/AppDebugLogger.txt";
            if (File.Exists(log))
            {
                File.Delete(log);
            }
            CoreIntergration.Instance.SubscribeForSystemCANLog();

            CoreIntergration.Instance.ModuleController.HSM.ExecuteCommand(new OffHeat());

            for (DateTime end = DateTime.Now.AddSeconds(5); Count(log, ENTRY) == 0 && DateTime.Now < end; )
            {
                Thread.Sleep(50);
            }
            Assert.AreEqual(1, Count(log, ENTRY), log);
        }
    }
}
