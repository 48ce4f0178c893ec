/*
 * A form that starts a RemoteCAN server when it is built, shows the server's status text in a list
 * box, and acts on the text commands the server raises. A "startlogpcr" command starts a
 * background thread that reads thermal cycler values over the server's CAN communicator about once
 * a second and passes each sample as one delimited line to RuntimeInfoLogger. "stoplogpcr" ends
 * that thread through two shared fields: the m_isDownloadLog flag and the m_getPCRLogThread
 * reference. The export button copies the raw data logs to a removable drive and joins the runtime
 * info files into one compiled file. Closing the form stops the server, launches the main
 * instrument program and kills this process.
 */
namespace Agilent.Exquisitor.Compact.RemoteCAN
{
    using System;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Net;
using System.Globalization;
using System.Threading;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Core.Settings;
using System.Linq;
using System.IO;

public partial class RemoteCANForm : Form
    {
        /// <summary>
        /// The switch in remoteCANServer_TriggerCommand compares these exactly and
        /// case-sensitively; any other command text is ignored.
        /// </summary>
        private const string COMMAND_EXIT = "exit";
        private const string COMMAND_START_LOG_PCR = "startlogpcr";
        private const string COMMAND_STOP_LOG_PCR = "stoplogpcr";

        // Parameter for ShowWindow()
        public const int SW_HIDE = 0;
        /// <summary>
        /// Passed to ShowWindow in the constructor to make the task bar visible.
        /// </summary>
        public const int SW_SHOW = 1;

        /// <summary>
        /// ================================== Windows API Section ================================
        /// </summary>
        // Find Handle Window by it classname and window name
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        // Activate window
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern bool ShowWindow(int hwnd, int nCmdShow);
        // Enable or disable user input to the window
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern bool EnableWindow(int hwnd, bool enabled);

        /// <summary>
        /// Created along with the form. StartEngine runs in the constructor and StopEngine in the
        /// closing handler, and the logging thread reuses its CANCommunicator.
        /// </summary>
        private RemoteCAN m_remoteCANServer = new RemoteCAN();
        delegate void delegateAddItem(string message);
        /// <summary>
        /// Assigned in StartTCPServer; remoteCANServer_UpdateStatus passes it to Invoke so AddItem
        /// runs on the thread that owns listBox1.
        /// </summary>
        private delegateAddItem m_AddItemEvent;
        /// <summary>
        /// The logging thread checks this flag at the top of every loop; clearing it, or starting
        /// a newer logging thread, ends that loop.
        /// </summary>
        private bool m_isDownloadLog = false;

        /// <summary>
        /// Null means no logging thread is running. The loop in GetPCRTemperature compares this
        /// field with its own thread, so clearing it or replacing it ends that loop.
        /// </summary>
        private Thread m_getPCRLogThread = null;

        /// <summary>
        /// InitializeComponent must run first, because StartTCPServer and AddItem use btnShowStatus
        /// and listBox1, which it creates.
        /// </summary>
        public RemoteCANForm()
        {
            InitializeComponent();

            // Exceptions that no code catches, on any thread, are reported through
            // HandleException.Process.
            System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            RawDataLogger.Instance.AddLog("Start logging.");
            DebugLogger.Instance.AddDebug("Start logging.");

            StartTCPServer();
            listBox1.Refresh();

            AddItem("Show task bar");
            // The task bar is looked up by its window class name alone and is then both shown and
            // enabled for input.
            int taskBarHandler = FindWindow("HHTaskBar", string.Empty);
            ShowWindow(taskBarHandler, SW_SHOW);
            EnableWindow(taskBarHandler, true);

            this.Height -= 30;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The cast expects ExceptionObject to be an Exception. The "hh" in the timestamp is a
            // 12-hour clock with no AM/PM, so 14:05:09.1234 is written as "02.05.09.1234".
            Exception ex = (Exception)e.ExceptionObject;

            HandleException.Process(string.Format("{0} - UnhandledException : {1}", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff"), ex.ToString()));
        }

        /// <summary>
        /// The status button starts disabled because UpdateStatus is already subscribed here;
        /// btnShowStatus_Click and btnStopStatus_Click switch the subscription later.
        /// </summary>
        private void StartTCPServer()
        {
            m_remoteCANServer.StartEngine();
            m_remoteCANServer.UpdateStatus += new Action<string>(remoteCANServer_UpdateStatus);
            m_remoteCANServer.TriggerCommand += new Action<string>(remoteCANServer_TriggerCommand);

            m_AddItemEvent = new delegateAddItem(AddItem);
            btnShowStatus.Enabled = false;
        }

        /// <summary>
        /// Called from the server's thread, from the logging thread and from the UI thread. Invoke
        /// blocks the caller until AddItem has run on the UI thread, and any failure is swallowed,
        /// so a status line can be lost without notice.
        /// </summary>
        private void remoteCANServer_UpdateStatus(string message)
        {
            try
            {
                listBox1.Invoke(m_AddItemEvent, message);
            }
            catch (Exception)
            {
                // Just in case....
            }
        }

        void remoteCANServer_TriggerCommand(string command)
        {
            // Runs on the server's thread, so the form is touched through Invoke.
            switch (command)
            {
                case COMMAND_EXIT:
                    DebugLogger.Instance.AddDebug(string.Format("{0} - Exit application by command", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff")));
                    // This action is used from TCP/IP thread
                    // Can not close the form from from TCP/IP thread because the thread is belong to the form (cross-thread) 
                    Action closeAction = () => { this.Close(); };
                    // Close raises Closing, and Form1_Closing kills this process, so this server
                    // thread does not carry on as normal after the call.
                    this.Invoke(closeAction);
                    break;

                case COMMAND_START_LOG_PCR:
        
                        // Allows only one logging thread; a start while a reference is held only
                        // reports that the thread is still running.
                        if (m_getPCRLogThread == null)
                        {
                            m_getPCRLogThread = new Thread(GetPCRTemperature); 
                            // The flag and the thread reference are both set before Start, so the
                            // loop condition in GetPCRTemperature holds on its first check.
                            m_isDownloadLog = true;
                            m_remoteCANServer.IsLogPCR = true;
                            m_getPCRLogThread.Start();
                        }
                        else
                        {
                            AddItem(String.Format("{0} PCR Thread still running, unable to start again", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff")));
                        }
                    break;

                case COMMAND_STOP_LOG_PCR:
                    {
                        if (m_getPCRLogThread != null)
                        {
                            AddItem(String.Format("{0} PCR Thread stop.", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff")));
                            // The thread is not joined. An iteration already under way finishes
                            // its reads, its sleep and its export before the loop check ends it. A
                            // start sent straight after this creates a new thread, and the old
                            // thread still stops because the reference no longer matches it.
                            m_isDownloadLog = false;
                            m_remoteCANServer.IsLogPCR = false;
                            m_getPCRLogThread = null;
                 
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Body of the logging thread. Each pass reads eight values from the module, waits out the
        /// rest of a one-second period, then writes one line through ExportToExcel.
        /// </summary>
        private void GetPCRTemperature()
        {
            var updateStatus = string.Format("{0} - Get PCR Temperature", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff"));
            remoteCANServer_UpdateStatus(updateStatus);

            // The module is built on the same CANCommunicator that the server holds; the second
            // argument is passed as null.
            var thermla = new ThermalCyclerModule(m_remoteCANServer.CANCommunicator, null);
            while (m_isDownloadLog && m_getPCRLogThread == Thread.CurrentThread)
            {

                var requestTime = Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now;
                var runtimeInfo1 = thermla.GetCurrentlyRunningInfo();
                var runtimeInfo2 = thermla.GetPeltierInfo();
                var runtimeInfo3 = thermla.GetPeltierHotTopHeatSinkInfo();
                var fanPwm = thermla.ReadFanPWM();
                var ZoneAVmon = thermla.ReadZoneAPeltierVoltage();
                var ZoneBVmon = thermla.ReadZoneBPeltierHotTopHeatSinkVoltage();
                var ZoneAImon = thermla.ReadZoneAPeltierCurrent();
                var ZoneBImon = thermla.ReadZoneBPeltierHotTopHeatSinkCurrent();

                // Request time end
                var requestEndTime = Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now;
                // Example: if the eight reads take 350 ms, the thread sleeps 650 ms, so each pass
                // lasts about one second. If the reads take 1200 ms, sleepTime is -200 and the
                // next pass starts at once. The cast truncates fractional milliseconds.
                int sleepTime = 1000 - (int)requestEndTime.Subtract(requestTime).TotalMilliseconds;
                if (sleepTime > 0)
                    Thread.Sleep(sleepTime);
                // The line is written after the sleep, so its timestamp from ExportToExcel is
                // later than requestTime by up to about a second.
                ExportToExcel(runtimeInfo1, runtimeInfo2, runtimeInfo3, fanPwm, ZoneAVmon, ZoneBVmon, ZoneAImon, ZoneBImon);
            }
        }

        /// <summary>
        /// Builds one line of 33 fields. In order: a timestamp, seven run-status fields, four
        /// Peltier and four hot-top/heat-sink thermistor readings, the fan PWM, then four groups of
        /// four for zone A voltage, zone B voltage, zone A current and zone B current.
        /// </summary>
        private void ExportToExcel(PCRCurrentlyRunningInfo runTimeInfo1,
                                                      PCRPeltierThermistorReading runtimeInfo2,
                                                      PCRPeltierHotTopHeatSinkThermistorReading runTimeInfo3,
                                                      int fanPwm,
                                                   PCRPeltierThermistorReading zoneAVmon,
                                                   PCRPeltierHotTopHeatSinkThermistorReading zoneBVmon,
                                                   PCRPeltierThermistorReading zoneAImon,
                                                   PCRPeltierHotTopHeatSinkThermistorReading zoneBImon)
        {
            // Fields are joined with the current culture's list separator, such as "," under en-US
            // and ";" under many European cultures. Argument index 33 in the format string is this
            // separator.
            string listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            // This timestamp uses System.DateTime.Now with a 24-hour "HH", unlike the
            // SystemDateTime timestamps used for list box messages. "N2" and "N" format numbers by
            // culture, so a fan PWM of 75 becomes "75.00" under en-US.
            string dataLine = string.Format(@"{0}{33}{1}{33}{2}{33}{3}{33}{4}{33}{5}{33}{6}{33}{7}{33}{8}{33}{9}{33}{10}{33}{11}{33}{12}{33}{13}{33}{14}{33}{15}{33}{16}{33}{17}{33}{18}{33}{19}{33}{20}{33}{21}{33}{22}{33}{23}{33}{24}{33}{25}{33}{26}{33}{27}{33}{28}{33}{29}{33}{30}{33}{31}{33}{32}",
                                                                     System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"),
                                                                     runTimeInfo1.SegmentNumber,
                                                                     runTimeInfo1.PlateauNumber,
                                                                     runTimeInfo1.Zone,
                                                                     runTimeInfo1.CycleNumber,
                                                                     runTimeInfo1.Temperature.ToString("N2"),
                                                                     runTimeInfo1.ThermalCyclerStatus,
                                                                     runTimeInfo1.RampStatus,
                                                                     runtimeInfo2.Thermistor1.ToString("N2"),
                                                                     runtimeInfo2.Thermistor2.ToString("N2"),
                                                                     runtimeInfo2.Thermistor3.ToString("N2"),
                                                                     runtimeInfo2.Thermistor4.ToString("N2"),
                                                                     runTimeInfo3.Thermistor5.ToString("N2"),
                                                                     runTimeInfo3.Thermistor6.ToString("N2"),
                                                                     runTimeInfo3.HotTopThermistor.ToString("N2"),
                                                                     runTimeInfo3.HeatSinkThermistor.ToString("N2"),
                                                                     fanPwm.ToString("N"),
                                                                     zoneAVmon.Thermistor1.ToString("N2"),
                                                                     zoneAVmon.Thermistor2.ToString("N2"),
                                                                     zoneAVmon.Thermistor3.ToString("N2"),
                                                                     zoneAVmon.Thermistor4.ToString("N2"),
                                                                     zoneBVmon.Thermistor5.ToString("N2"),
                                                                     zoneBVmon.Thermistor6.ToString("N2"),
                                                                     zoneBVmon.HotTopThermistor.ToString("N2"),
                                                                     zoneBVmon.HeatSinkThermistor.ToString("N2"),
                                                                     zoneAImon.Thermistor1.ToString("N2"),
                                                                     zoneAImon.Thermistor2.ToString("N2"),
                                                                     zoneAImon.Thermistor3.ToString("N2"),
                                                                     zoneAImon.Thermistor4.ToString("N2"),
                                                                     zoneBImon.Thermistor5.ToString("N2"),
                                                                     zoneBImon.Thermistor6.ToString("N2"),
                                                                     zoneBImon.HotTopThermistor.ToString("N2"),
                                                                     zoneBImon.HeatSinkThermistor.ToString("N2"),
                                                                     listSeparator);

            RuntimeInfoLogger.Instance.AddRuntimeInfoLog(dataLine);
        }

        /// <summary>
        /// Caps the list: when it holds more than 200 items, the oldest is removed before the new
        /// one is added, so 201 items stay 201. Selecting the last item scrolls it into view, and
        /// DoEvents lets the list repaint while the caller is busy. All errors are swallowed.
        /// </summary>
        private void AddItem(string item)
        {
            try
            {
                if (listBox1.Items.Count > 200)
                {
                    listBox1.Items.RemoveAt(0);

                }
                listBox1.Items.Add(item);
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                Application.DoEvents();
            }
            catch (Exception)
            {
                // Just in case....
            }

        }

        private void btnStopStatus_Click(object sender, EventArgs e)
        {
            btnStopStatus.Enabled = false;
            // Removing a new delegate with the same target and method takes off one existing
            // subscription, so status text stops reaching the list while the server keeps running.
            m_remoteCANServer.UpdateStatus-= new Action<string>(remoteCANServer_UpdateStatus); ;
            btnShowStatus.Enabled = true;
            // Export is offered only while status updates are stopped.
            btnExportData.Enabled = true;
        }

        private void btnShowStatus_Click(object sender, EventArgs e)
        {
            btnShowStatus.Enabled = false;
            // Each call adds one subscription; disabling this button first keeps handlers from
            // piling up and lines from showing twice.
            m_remoteCANServer.UpdateStatus += new Action<string>(remoteCANServer_UpdateStatus);
            btnStopStatus.Enabled = true;
            btnExportData.Enabled = false;
        }

        /// <summary>
        /// Reached from the Exit button and from the "exit" command. The process is killed after
        /// the main program starts, so the rest of the form's shutdown never runs and the cancel
        /// flag is never examined.
        /// </summary>
        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_remoteCANServer.StopEngine();

            // Start main software
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = "/Storage Card/Agilent.Instrumentation.Framework.Core/Agilent.Instrumentation.Framework.Core.exe";
            process.StartInfo.Arguments = string.Empty;
            process.Start();

            // Exit from service
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void btnExitApp_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // Please keep the RemoteCAN functionality that can print the IP Address.
        // Due to customer request to use the roboics network
        private void btnPrintIPAddress_Click(object sender, EventArgs e)
        {
            try
            {
                // Get a list of devices on the local machine  
                // -- note: this technique is superseded in .NET by the  
                //    System.Net.NetworkInformation.NetworkInterface class. 
                string hostName = Dns.GetHostName();
                // Takes the second address when the host has more than one and the first
                // otherwise. With an empty list the index is out of range, and the catch reports
                // "No network", as it does for a DNS failure.
                IPHostEntry hostIP = Dns.GetHostEntry(hostName);

                // Capture the IP Address 
                string strIPAddress = hostIP.AddressList[hostIP.AddressList.Length > 1 ? 1 : 0].ToString();
                string updateStatus = string.Format("{0} - IP Address : {1}", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff"), strIPAddress);
                // Passing through the status handler means the text is dropped while status
                // updates are stopped.
                remoteCANServer_UpdateStatus(updateStatus);
            }
            catch
            {
                remoteCANServer_UpdateStatus("No network");
            }
        }

        private void btnExportData_Click(object sender, EventArgs e)
        {


            string hardDisk = String.Format(@"/Hard Disk/");
            // A new destination folder is named with a 14-digit timestamp to the second, so
            // repeated exports do not mix their files.
            string hardDiskFolderDestination = String.Format(@"/Hard Disk/RemoteCANLogs/{0}/", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("yyyyMMddHHmmss"));
            string sourceFolder = System.IO.Path.Combine(AppSetting.AppRootFolder, "RawDataLog");
            string compileSourceFolder = String.Format(@"/Storage Card/RemoteCAN/RuntimeInfoLog");

            try
            {
                // A missing "/Hard Disk/" root is treated as a missing pendrive, and the export
                // stops there.
                if (!Directory.Exists(hardDisk))
                {
                    AddItem(String.Format("{0} No pendrive detected", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff")));
                    return;
                }

                if (!Directory.Exists(hardDiskFolderDestination))
                {
                    Directory.CreateDirectory(hardDiskFolderDestination);
                    AddItem(String.Format("{0} created folder {1}", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff"), hardDiskFolderDestination));
                }

                // Only the top level of RawDataLog is copied; subfolders are not included.
                string[] INFfiles = System.IO.Directory.GetFiles(sourceFolder);
                foreach (string destinationFilePath in INFfiles)
                {
                    // Swaps the source folder text for the destination folder and keeps the file
                    // name. Copy overwrites any file of the same name.
                    string destFile = destinationFilePath.Replace(sourceFolder, hardDiskFolderDestination);
                    System.IO.File.Copy(destinationFilePath, destFile, true);
                }

                AddItem(String.Format("{0} successfully export to {1}", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff"), hardDiskFolderDestination));


                // Files are taken oldest write first, so their contents are joined in that order.
                var files = new DirectoryInfo(compileSourceFolder).GetFiles().OrderBy(f => f.LastWriteTime).ToList();
                string destinationFilePath2 = @"/Storage Card/RemoteCAN/PCR_Result/PCR_compiled.txt";
                string compileFinalFolder = @"/Storage Card/RemoteCAN/PCR_Result";
                System.IO.Directory.CreateDirectory(compileFinalFolder);
                // Opened with append false, so each export rewrites the compiled file from the
                // start.
                TextWriter w = new StreamWriter(destinationFilePath2, false);
                foreach (var file in files)
                {
                    TextReader reader = new StreamReader(System.IO.Path.Combine(compileSourceFolder, file.Name));
                    w.Write(reader.ReadToEnd());
                    reader.Close();
                } 
                w.Close();
                // Puts PCR_compiled.txt into this export's timestamped folder next to the raw
                // logs.
                string destFile2 = destinationFilePath2.Replace(compileFinalFolder, hardDiskFolderDestination);
                System.IO.File.Copy(destinationFilePath2, destFile2, true);

                AddItem(String.Format("{0} successfully export to {1}", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff"), hardDiskFolderDestination));
            }
            catch (Exception ex)
            {
                // Any failure skips every later step. If the raw copy worked but the compile
                // failed, the list shows the first success line and then this message.
                AddItem(String.Format("{0} Failed to export pendrive {1}", Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh.mm.ss.ffff"), ex.ToString()));
            }
        }

    }
}
