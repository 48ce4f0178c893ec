/*
 * Defines a page that shows a file explorer set to list files only, with a button panel and an
 * Open button that starts disabled. OnLoad runs the base load, caches the button panel layer and
 * configures the explorer. OnDataFromPreviousForm then focuses the explorer, shows the panel, sets
 * the title and closes the progress dialog before passing the parameters to the base. Saving the
 * page and pressing Cancel both reset the explorer root, disable Open and show the panel. Cancel
 * then asks for the previous page.
 */
using System;

using System.Windows.Forms;

using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    class Template : AppBase
    {

        /// <summary>
        /// The button panel layer is cached by OnLoad from colControls["ButtonPanel"].
        /// OnDataFromPreviousForm, SavePage and RevertDefault all read it, so they depend on OnLoad
        /// having run first.
        /// </summary>
        private UILayer pnlButtons = null;

        public override void OnRecall_FromHistory(params object[] args)
        {
            try
            { 
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnRecall_FromHistory : " + e.Message);
            }
        }

        public override void OnLoad()
        {
            try
            {
                // The base load runs before any control here is adjusted, so the settings below
                // are applied on top of whatever it sets up.
                base.OnLoad();
                // Open starts disabled. SavePage and RevertDefault disable it again, and no code
                // in this class enables it.
                colControls["Open"].UIEnabled = false;
                pnlButtons = (UILayer)colControls["ButtonPanel"];
                UIFileExplorer fileExplorerPanel = ((UIFileExplorer)colControls["PanelFileExplorer"]);
                fileExplorerPanel.ShowFileOnly = true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnLoad : " + e.Message);
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // The focus call and the panel update sit outside the try block, so an exception from
            // either goes to the caller instead of a message box.
            colControls["PanelFileExplorer"].Focus();
            pnlButtons.UIVisible = true;

            try
            {
                (colControls["Title"] as UILayer).MainText = "Template";
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnRecall_FromHistory : " + e.Message);
            }

            // The progress dialog is closed after the title is set and before the base class
            // handles the incoming parameters.
            Bar.StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnSavePage()
        {
            // The page is reset before the base save runs.
            SavePage();
            base.OnSavePage();
        }


        private void SavePage()
        {
            UIFileExplorer fileExplorerPanel = ((UIFileExplorer)colControls["PanelFileExplorer"]);
            // Emptying the root, disabling Open and showing the panel return the explorer and
            // buttons to the state OnLoad leaves them in.
            fileExplorerPanel.Root = "";
            colControls["Open"].UIEnabled = false;
            pnlButtons.UIVisible = true;
        }

        public override void OnDispose()
        {
            try
            {
                base.OnDispose();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnDispose : " + e.Message);
            }
        }

        /// <summary>
        /// RevertDefault performs the same three steps as SavePage.
        /// </summary>
        private void RevertDefault()
        {
            UIFileExplorer fileExplorerPanel = ((UIFileExplorer)colControls["PanelFileExplorer"]);
            fileExplorerPanel.Root = "";
            colControls["Open"].UIEnabled = false;
            pnlButtons.UIVisible = true;
        }

        /// <summary>
        /// The event broker calls this handler for the topic "Template.Cancel.Click" through an
        /// asynchronous UI handler. It resets the page and then asks for the previous page.
        /// </summary>
        [EventSubscription("Template.Cancel.Click", typeof(Handlers.UserInterfaceAsync))]
        public void Cancel_OnClick(Object sender, EventArgs e)
        {
            try
            {
                SavePage();
                RequestPreviousPage();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.Cancel : " + ex.Message);
                // ComponentLock is cleared only when the reset or the page request throws.
                ComponentLock = false;
            }
        }

        [EventSubscription(("Template.Open.Click"), typeof(Handlers.UserInterfaceAsync))]
        public void Open_OnClick(Object sender, EventArgs e)
        {
        }

        [EventSubscription("Template.Import.Click", typeof(Handlers.UserInterfaceAsync))]
        public void Import_OnClick(Object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Delete is subscribed with the synchronous UserInterface handler, while Cancel, Open and
        /// Import use UserInterfaceAsync.
        /// </summary>
        [EventSubscription("Template.Delete.Click", typeof(Handlers.UserInterface))]
        public void Delete_OnClick(Object sender, EventArgs e)
        {

        }
    }
}
