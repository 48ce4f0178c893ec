using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Menu;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification;
using Agilent.Instrumentation.Framework.Core.Internals;
using Agilent.Instrumentation.Framework.Core.DateAndTime;
using System.IO;
using System.Reflection;
using Agilent.Instrumentation.Framework.Core.Internals.CoreTimer;
using System.Windows;


namespace Agilent.Instrumentation.Framework.Core
{
    public static class PerformanceMonitoring
    {
        public static int StartTick = 0;
        public static int EndTick = 0;
        public static int Taken = 0;
    }

    static class Program
    {
        /// <summary>
        /// The .NET Compact Framework supports only the MTA model.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Created first, because the splash settings, startup routine list, delay and timer
            // list below all come from it.
            SettingLoader _sLoader = new SettingLoader();
            // The folder of the executable. Relative folders are appended to it directly, so they
            // must begin with a slash.
            string startupPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (CoreSetting.SetSystemMemory.Enable)
                SystemMemory.ProgramStoragePerc = CoreSetting.SetSystemMemory.ProgramStoragePerc;

            // Always created, even when hidden, because every later step sets its label and the
            // loaders take it as a parameter.
            frmSplash f1 = new frmSplash(_sLoader.StartupInit.SplashScreen);

            if (_sLoader.StartupInit.SplashScreen.Show)
            {

                f1.Show();
                // Lets the splash paint before the blocking work below. The same call follows
                // every label change.
                Application.DoEvents();
            }

            //Start of loading system clock
            SetSystemClock();
            
            //End of loading system clock

            // Initialize COMM Class
            f1.LoadingLabel = "Loading Commnunication Layer";
            Application.DoEvents();

            CommLayer.CommLoader.getInstance().CreateCommClass();

            // Initialize Remote Access Class
            f1.LoadingLabel = "Loading Remote Access Control";
            Application.DoEvents();

            Remote.RemoteAccessLoader.getInstance().CreateRemoteAccessClass();

            // Load Author Init Class
            f1.LoadingLabel = "Loading Startup Routine Class...";
            Application.DoEvents();

            AssemblyName An = new AssemblyName();

            An.CodeBase = startupPath + "/" + AppDll.Name;

            Assembly FA = System.Reflection.Assembly.Load(An);

            // Each name is matched against the simple class names in AppDll. A name with no match
            // is skipped, and every class sharing that name is created and registered.
            foreach (string className in _sLoader.StartupInit.StartupRoutine)
            {

                foreach (Type t in FA.GetTypes())
                {
                    if (t.IsClass && t.Name == className)
                    {
                        // Each listed class needs a public parameterless constructor. Otherwise
                        // ctor is null, Invoke throws, and startup stops.
                        System.Reflection.ConstructorInfo ctor = t.GetConstructor(new Type[] { });

                        Object newObj = ctor.Invoke(new Object[] { });

                        CEventBroker.getInstance().Register(newObj);

                    }
                }
            }

            // Load User Interface
            f1.LoadingLabel = "Loading XML Configuration Files...";
            Application.DoEvents();

            Loader.Instance.LoadUI(startupPath + AppSetting.AppFolder, f1);

            Loader.Instance.LoadSoftKeyboard(startupPath + CoreSetting.SoftKeyboard.SoftKeyboardFolder, f1);

            // Add messagebox loader preload, so that the enhanced messagebox could be loaded before all layers are load,
            // and graphic object required can be display on the splash screen.
            Loader.Instance.LoadMessageBox(String.Format("{0}{1}", startupPath, CoreSetting.MessageBox.MessageBoxFolder));

            // Initialize USB Host
            f1.LoadingLabel = "Initializing USB Host...";
            Application.DoEvents();

            CustomDeviceNotification.Instance.CreateInstance();

            

            if (CoreSetting.KeyboardDetection.Enable)
            {
                // Open a new thread to notify USB keyboard plug-unplug,
                // instead of using messagepump
                KeyboardNotification.StartNotification();
            }

            if (CoreSetting.StorageDetection.Enable)
            {
                StorageNotification.StartNotification();
            }

            // Initialize Hardware
            f1.LoadingLabel = "Initializing hardware...";
            Application.DoEvents();
            // Sleep takes milliseconds. The splash stays on this label for the whole delay, with
            // no messages pumped.
            Thread.Sleep(_sLoader.StartupInit.DelayStartup);

            // Load Core Timer
            f1.LoadingLabel = "Initializing timer(s)...";
            Application.DoEvents();
            TimerLoader.LoadTimers(_sLoader.CoreSetting.CoreTimer.List);

            // Load Logger
            f1.LoadingLabel = "Initializing Event & Error Logger...";
            Application.DoEvents();
            // Touching Instance creates the loggers now. ErrorLogger's constructor registers
            // "ErrorLogger.Error.Occured" with the event broker before the main screen opens.
            int intErrCount = ErrorLogger.Instance.ErrorCount;
            EventLogger elog = EventLogger.Instance;
            DebugLogger dlog = DebugLogger.Instance;


          
            // Run Application
            f1.LoadingLabel = "Starting Up Application...";
            Application.DoEvents();

            Form mainScreen = CoreForm.CoreForm.getMainApp();
            // Shown before the splash closes, so the screen is never blank between the two.
            mainScreen.Visible = true;
            f1.Close();

            Application.DoEvents();

            // Blocks until the main form closes.
            Application.Run(mainScreen);
        }

        /// <summary>
        /// This method sets the system time
        /// </summary>
        private static void SetSystemClock()
        {
            // The clock is left unchanged if the RTC read fails or still holds the default date.
            // Only year, month and day are compared, so any time on that date counts as unset.
            // Exceptions are handled so startup continues.
            try
            {
                ExternalRTCManager.GetTSHardwareVersion();
                DateTime dtm = new DateTime();
                bool hasRTCModule;
                if (ExternalRTCManager.GetExternalRTCDateTime(ref dtm, out hasRTCModule) == false)
                {
                    //ERROR
                    return;
                }

                if (dtm.Year == ExternalRTCManager.DefaultExternalRTCDateTime.Year &&
                    dtm.Month == ExternalRTCManager.DefaultExternalRTCDateTime.Month &&
                    dtm.Day == ExternalRTCManager.DefaultExternalRTCDateTime.Day)
                {
                    //Cannot set just return.  User will need to set later via Maintanance
                    return;
                }

                DateTimeHelper.LocalTime = dtm;

                // Reset after each change of local time, here and after the second read.
                Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Reset();

                EventLogger.Instance.AddEvent("Guest", "0", "System clock initialized", string.Empty);

                //Just in case, after the call to SetLocalTime, read from RTC to make sure everything is stable
                if (ExternalRTCManager.GetExternalRTCDateTime(ref dtm, out hasRTCModule) == true)
                {
                    // The RTC is read again after the first set. If that read succeeds, its value
                    // is applied a second time.
                    DateTimeHelper.LocalTime = dtm;

                    Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Reset();

                    EventLogger.Instance.AddEvent("Guest", "0", "System clock reinitialized", string.Empty);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("Program.SetSystemClock", ex);
            }
        }
    }
}
