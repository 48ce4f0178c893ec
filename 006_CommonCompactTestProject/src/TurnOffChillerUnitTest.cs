using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Common.Compact.Logging;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.EventBroker;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The doors as the program watches them: the core reads the power board's door inputs on the
    /// device stand-in (whose open doors are listed in the file CE_DOORS names) and raises the door
    /// events the screens wait on.
    /// </summary>
    [TestClass]
    public class TurnOffChillerUnitTest
    {
        /// <summary>
        /// The chiller countdown shown at the end of a run, built from its shipped dialog file,
        /// stops once the instrument door is opened.
        /// </summary>
        [TestMethod]
        public void ChillerCountdownEndsWhenDoorOpened()
        {
            string doors = Path.Combine(Path.GetTempPath(), "TurnOffChillerUnitTest.doors");
            File.WriteAllText(doors, string.Empty);
            Environment.SetEnvironmentVariable("CE_DOORS", doors);
            new SettingLoader();
            string savedLoadingDialog = CoreSetting.loadingDialog.name;
            CoreSetting.loadingDialog.name = string.Empty;
            Logger.Instance.LogData = data => { };
            CoreIntergration core = CoreIntergration.Instance;
            core.ModuleController.CANCommunication = DeviceUnitTest.OpenCANBus();
            FieldInfo controlSettings = typeof(CoreIntergration).GetField("m_controlSettings", BindingFlags.NonPublic | BindingFlags.Instance);
            if (controlSettings.GetValue(core) == null)
            {
                controlSettings.SetValue(core, new ControlSettings());
            }
            // The publication CoreIntergration.Initialize adds at start.
            CEventBroker.getInstance().AddPublication("Instrument.InstrumentDoorStatusChanged", core, ref core.InstrumentDoorStatusChanged);
            AppBase dialog = (AppBase)StartUnitTest.LoadPage("TurnOffChillerDialog").PluginClass;
            try
            {
                dialog.OnLoad();
                dialog.OnDataFromPreviousForm();
                Timer countdown = (Timer)dialog.GetType().GetField("m_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                core.StartGetDoorStatusThread();

                File.WriteAllText(doors, "door");
                for (DateTime end = DateTime.Now.AddSeconds(10); countdown.Enabled && DateTime.Now < end; )
                {
                    Application.DoEvents();
                }

                Assert.IsFalse(countdown.Enabled, "the countdown still runs with the door open");
            }
            finally
            {
                core.StopGetDoorStatusThread();
                FieldInfo thread = typeof(CoreIntergration).GetField("m_getDoorStatusThread", BindingFlags.NonPublic | BindingFlags.Instance);
                for (DateTime end = DateTime.Now.AddSeconds(5); thread.GetValue(core) != null && DateTime.Now < end; )
                {
                    Application.DoEvents();
                }
                CEventBroker.getInstance().RemovePublication("Instrument.InstrumentDoorStatusChanged", core, ref core.InstrumentDoorStatusChanged);
                dialog.OnDispose();
                CEventBroker.getInstance().Unregister(dialog);
                Environment.SetEnvironmentVariable("CE_DOORS", null);
                File.Delete(doors);
                CoreSetting.loadingDialog.name = savedLoadingDialog;
            }
        }
    }
}
