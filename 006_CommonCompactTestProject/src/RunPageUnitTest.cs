using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The run page's record of a run (the protocol run itself is ProtocolRunUnitTest's). When a run
    /// ends the run page saves the run data model; the run data viewer lists the files under the
    /// user's folder and reads the one opened back as a RunDataModel.
    /// </summary>
    [TestClass]
    public class RunPageUnitTest
    {
        /// <summary>
        /// The record lands at &lt;root&gt;/RunData/&lt;user&gt;/&lt;yyyy&gt;/&lt;M&gt;/&lt;Experiment&gt;.xml and reads
        /// back as the viewer reads it, with the run's fields and its audit trail ("date time|text").
        /// </summary>
        [TestMethod]
        public void RunRecordWrittenAndReadBackTest()
        {
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), "RunPageUnitTest");
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            Directory.CreateDirectory(AppSetting.AppRootFolder);
            // A new model takes its run mode from the control settings CoreIntergration.Initialize loads.
            FieldInfo controlSettings = typeof(CoreIntergration).GetField("m_controlSettings", BindingFlags.NonPublic | BindingFlags.Instance);
            if (controlSettings.GetValue(CoreIntergration.Instance) == null)
            {
                controlSettings.SetValue(CoreIntergration.Instance, new ControlSettings());
            }

            RunDataModel model = new RunDataModel();
            model.ExperimentName = "Run_1";
            model.User = "Admin";
            model.ProtocolName = "Basic Incubation";
            model.RunStatus = "Completed";
            model.WriteLogToAuditTrail("Run is complete!");
            DateTime today = DateTime.Now;
            model.SavePostRunInfo();

            string record = Path.Combine(AppSetting.AppRootFolder, "RunData", "Admin", today.ToString("yyyy"), today.Month.ToString(), "Run_1.xml");
            Assert.IsTrue(File.Exists(record), "no run record at " + record);
            RunDataModel read;
            using (StreamReader reader = new StreamReader(record))
            {
                read = (RunDataModel)new XmlSerializer(typeof(RunDataModel)).Deserialize(reader);
            }
            Assert.AreEqual("Basic Incubation", read.ProtocolName);
            Assert.AreEqual("Admin", read.User);
            Assert.AreEqual("Completed", read.RunStatus);
            Assert.AreEqual(1, read.AuditTrails.Count);
            StringAssert.EndsWith(read.AuditTrails[0], "|Run is complete!");
        }
    }
}
