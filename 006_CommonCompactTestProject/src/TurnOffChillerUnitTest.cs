using System;
using System.IO;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using CoreForms = Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The doors as the program watches them: the instrument, started as Main starts it, reads the
    /// power board's door inputs on the device stand-in (whose open doors are listed in the file
    /// CE_DOORS names) and raises the door events the screens wait on.
    /// </summary>
    [TestClass]
    public class TurnOffChillerUnitTest
    {
        /// <summary>
        /// The chiller countdown the run page opens at the end of a run (a minute here) closes
        /// once the instrument door is opened, well before its time.
        /// </summary>
        [TestMethod]
        public void ChillerCountdownEndsWhenDoorOpened()
        {
            string doors = Path.Combine(Path.GetTempPath(), "TurnOffChillerUnitTest.doors");
            File.WriteAllText(doors, string.Empty);
            Environment.SetEnvironmentVariable("CE_DOORS", doors);
            ProgramWindow.StartInstrument("TurnOffChillerUnitTest", "ChillerOnTimeout=60");
            Timer open = new Timer();
            try
            {
                open.Interval = 1500;
                open.Tick += delegate
                {
                    open.Stop();
                    File.WriteAllText(doors, "door");
                };
                open.Start();
                DateTime start = DateTime.Now;
                Assert.AreEqual(DialogResult.Ignore, CoreForms.LoadDialog("TurnOffChillerDialog"));
                Assert.IsTrue(DateTime.Now - start < TimeSpan.FromSeconds(15), "the countdown ran to its end with the door open");
            }
            finally
            {
                open.Dispose();
                ProgramWindow.StopInstrument();
                Environment.SetEnvironmentVariable("CE_DOORS", null);
                File.Delete(doors);
            }
        }
    }
}
