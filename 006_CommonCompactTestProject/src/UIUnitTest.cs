using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.UI.UITextBox;

namespace CommonCompactTestProject
{
    /// <summary>
    /// A screen built from a dialog file the way the core builds one: the loader reads the file,
    /// each control is made by its properties class found by name in the UI assembly, and the
    /// form's controls are looked up by name.
    /// </summary>
    [TestClass]
    public class UIUnitTest
    {
        private const string Dialog =
            "<form><body name=\"UIUnitTest\" type=\"UIMainLayer\" control.location=\"0,0\" control.size=\"320,240\" scroll.type=\"none\">" +
            "<layer name=\"btnOK\" type=\"UIButton\" control.location=\"10,10\" control.size=\"100,40\"><text caption=\"OK\"/></layer>" +
            "<layer name=\"txtName\" type=\"UITextBox\" control.location=\"10,60\" control.size=\"200,30\"/>" +
            "<layer name=\"lstItems\" type=\"UIScrollListBox\" control.location=\"10,100\" control.size=\"200,100\"/>" +
            "</body></form>";

        private class Screen
        {
            public int Clicks = 0;

            [EventSubscription("UIUnitTest.btnOK.Click", typeof(Publisher))]
            private void OK_Click(object sender, EventArgs e)
            {
                Clicks++;
            }
        }

        /// <summary>
        /// Loads the dialog through Loader.LoadUIProperties into the form's ControlLoader and
        /// returns the controls LoadBegin attaches (AppBase.colControls of a screen).
        /// </summary>
        private static LoadedCollection LoadForm(string formName)
        {
            string file = Path.Combine(Path.GetTempPath(), formName + ".dlg.xml");
            File.WriteAllText(file, Dialog);
            Assembly core = typeof(Loader).Assembly;
            Type appLoader = core.GetType("Agilent.Instrumentation.Framework.Core.App.AppLoader");
            appLoader.GetMethod("CreateApp").Invoke(null, new object[] { formName });
            Loader.Instance.LoadUIProperties(file);

            object apps = appLoader.GetProperty("Apps").GetValue(null, null);
            object controlLoader = apps.GetType().GetProperty("Item", new Type[] { typeof(string) }).GetValue(apps, new object[] { formName });
            object controls = controlLoader.GetType().GetProperty("Controls").GetValue(controlLoader, null);
            SmoothListbox form = (SmoothListbox)controls.GetType().GetMethod("LoadBegin", Type.EmptyTypes).Invoke(controls, null);
            return form.CurrentLoadedControls;
        }

        private static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        [TestMethod]
        public void TestDialogControlsFoundByNameAndClickPublished()
        {
            Screen screen = new Screen();
            CEventBroker.getInstance().Register(screen);
            // Read from the settings file before any form is built.
            CoreSetting.LongPressInterval = 1000;

            LoadedCollection colControls = LoadForm("UIUnitTest");

            Assert.IsInstanceOfType(colControls["btnOK"], typeof(UIButton));
            Assert.IsInstanceOfType(colControls["txtName"], typeof(UITextBox));
            Assert.IsInstanceOfType(colControls["lstItems"], typeof(UIScrollListBox));
            Assert.AreEqual("OK", colControls["btnOK"].MainText);

            Click(colControls["btnOK"]);
            Assert.AreEqual(1, screen.Clicks);

            // A disabled button publishes nothing.
            colControls["btnOK"].UIEnabled = false;
            Click(colControls["btnOK"]);
            Assert.AreEqual(1, screen.Clicks);
        }

        /// <summary>
        /// A dialog starts tall enough for its button row (55), one message block (48) and the
        /// title with the panel gaps (3 * 3 + 30) on the 1024x600 screen the tests run on.
        /// </summary>
        [TestMethod]
        public void TestDialogFormStartsTallEnoughForButtonsMessageAndTitle()
        {
            using (frmDialog dialog = new frmDialog("Hello", "Title", string.Empty, true, DialogType.Normal, ButtonType.None, false))
            {
                Assert.AreEqual(55 + 48 + 3 * 3 + 30, dialog.Height);
            }
        }
    }
}
