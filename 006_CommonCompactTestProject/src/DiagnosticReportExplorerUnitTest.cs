using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using CoreForms = Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The diagnostic report explorer (Diagnostics -> Browse Report) over two reports the program
    /// saved for diagnostic runs the user aborted: a report viewed, the latest one refused for
    /// deletion, the older one deleted. The device storage is a temporary folder.
    /// </summary>
    [TestClass]
    public class DiagnosticReportExplorerUnitTest
    {
        private string m_previousRoot;
        private Timer m_answers;

        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.Open();
            m_previousRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), "DiagnosticReportExplorerUnitTest");
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
        }

        [TestCleanup]
        public void Cleanup()
        {
            if (m_answers != null)
            {
                m_answers.Dispose();
            }
            UserManagement.Instance.Logout();
            UserManagement.Instance.Initialize();
            AppSetting.AppRootFolder = m_previousRoot;
            ProgramWindow.Close();
        }

        /// <summary>
        /// A diagnostic run of the shipped test list that the user aborted; the program saves its
        /// report. Returns the latest report's file.
        /// </summary>
        private static string RunAbortedDiagnostic()
        {
            SelfTestList list = new SelfTestList().Deserializer(PathCollection.CurrentAppPath + "/Settings/SelfTestList.xml");
            list.Reset();
            list.Initialize(false);
            new SelfTest().PerformInstrumentHealthCheck(false, list, true, false);
            return Directory.GetFiles(PathCollection.DiagResultsPath, "*.res").Max();
        }

        /// <summary>
        /// Answers each message box that shows with the next of these captions and adds its text
        /// to messages; a box without that button (or once none is left) is closed unanswered,
        /// so a wrong box fails the test instead of waiting for ever.
        /// </summary>
        private static Timer Answer(List<string> messages, params string[] captions)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                if (!CoreForms.MsgBoxShowed)
                {
                    return;
                }
                SmoothListbox box = ProgramWindow.Page(CoreForms.DEFAULT_MSGBOX_CONTAINER);
                string caption = (messages.Count < captions.Length) ? captions[messages.Count] : null;
                messages.Add(box.CurrentLoadedControls["Text"].MainText);
                foreach (string button in new string[] { "LeftButton", "MiddleButton", "RightButton" })
                {
                    if (box.CurrentLoadedControls[button].MainText == caption)
                    {
                        ProgramWindow.Click(box, button);
                        return;
                    }
                }
                CoreForms.CloseDialog(DialogResult.Cancel);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// The explorer with the file of this index selected, as a touch on it selects it.
        /// </summary>
        private static SmoothListbox Select(int index)
        {
            SmoothListbox explorer = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("DiagnosticReportExplorer", explorer.FormName);
            ((UIScrollListBox)explorer.CurrentLoadedControls["PanelFileExplorer"]).SelectedIndex = index;
            return explorer;
        }

        /// <summary>
        /// The older report opens in the report page with its time; back in the explorer, the
        /// latest report's delete is refused and it stays; the older one's (confirmed) is done and
        /// the list holds the latest only.
        /// </summary>
        [TestMethod]
        public void TestViewAndDeleteReports()
        {
            string older = RunAbortedDiagnostic();
            System.Threading.Thread.Sleep(1100);
            string latest = RunAbortedDiagnostic();
            Assert.AreNotEqual(older, latest);

            List<string> messages = new List<string>();
            m_answers = Answer(messages, "OK", "Yes", "OK");
            ProgramWindow.Click(ProgramWindow.Show("MainPanel", "DiagnosticForm"), "btnBrowseReport");
            ProgramWindow.Click(Select(1), "btnView");
            SmoothListbox report = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("DiagnosticTestReport", report.FormName, string.Join(" ", messages));
            Assert.AreEqual("Diagnostic Test Report", report.CurrentLoadedControls["DiagnosticTestReportTitle"].MainText);
            Assert.IsTrue(older.EndsWith(report.CurrentLoadedControls["lblTime"].MainText.Replace(':', '-') + ".res"), older);

            ProgramWindow.Click(report, "btnClose");
            ProgramWindow.Click(Select(0), "btnDelete");
            Assert.IsTrue(File.Exists(latest));
            SmoothListbox explorer = Select(1);
            Assert.IsTrue(explorer.CurrentLoadedControls["btnDelete"].UIEnabled);
            ProgramWindow.Click(explorer, "btnDelete");
            CollectionAssert.AreEqual(new string[]
            {
                string.Format("Latest report file, {0} is not allowed to delete.", Path.GetFileName(latest)),
                string.Format("Are you sure you want to delete file {0}?", Path.GetFileName(older)),
                string.Format("Successfully deleted file {0}.", Path.GetFileName(older))
            }, messages);
            Assert.IsFalse(File.Exists(older));
            Assert.IsTrue(File.Exists(latest));
            Assert.AreEqual(1, ((UIScrollListBox)explorer.CurrentLoadedControls["PanelFileExplorer"]).ItemCount);
        }

        /// <summary>
        /// More than five report folders are all listed as sources.
        /// </summary>
        [TestMethod]
        public void TestManyReportFolders()
        {
            for (int i = 1; i <= 5; i++)
            {
                Directory.CreateDirectory(PathCollection.DiagnosticPath + "/Diagnostic" + i);
            }
            Directory.CreateDirectory(PathCollection.DiagResultsPath);

            List<string> messages = new List<string>();
            m_answers = Answer(messages);
            ProgramWindow.Click(ProgramWindow.Show("MainPanel", "DiagnosticForm"), "btnBrowseReport");
            SmoothListbox explorer = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("DiagnosticReportExplorer", explorer.FormName, string.Join(" ", messages));
            Assert.AreEqual(6, ((UIScrollListBox)explorer.CurrentLoadedControls["PanelSourceExplorer"]).ItemCount, string.Join(" ", messages));
        }
    }
}
