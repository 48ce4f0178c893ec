/*
 * Backs an experiment explorer page whose six file buttons and three panels are set by the AppBase
 * page lifecycle overrides. OnLoad enables the buttons and caches the input, button and save
 * panels, and the later calls depend on those fields. Each entry from another form shows only the
 * button panel. Leaving the page or pressing Cancel calls SavePage, which returns the page to an
 * idle state. Click handlers are bound to topic strings through EventSubscription attributes.
 */
using System;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UITextBox;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    class Program : AppBase
    {
        /// <summary>
        /// These are null until OnLoad caches them, so OnDataFromPreviousForm and SavePage need
        /// OnLoad to have run first.
        /// </summary>
        UILayer pnlInput = null;
        UILayer pnlButtons = null;
        UILayer pnlSaveExp = null;

        object objPassBack = null;

        public override void OnRecall_FromHistory(params object[] args)
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnRecall_FromHistory : " + ex.Message);
            }
        }
        
        public override void OnLoad()
        {
            try
            {
                // The buttons are enabled and the panels cached by name. A failed lookup or cast
                // here is only shown in a message box, which leaves any panel field not yet
                // reached null.
                base.OnLoad();

                ((UIButton)this.colControls["Paste"]).UIEnabled = true;
                ((UIButton)this.colControls["Copy"]).UIEnabled = true;
                ((UIButton)this.colControls["Open"]).UIEnabled = true;
                ((UIButton)this.colControls["Delete"]).UIEnabled = true;
                ((UIButton)this.colControls["Rename"]).UIEnabled = true;
                ((UIButton)this.colControls["NewFolder"]).UIEnabled = true;

                pnlInput = (UILayer)this.colControls["InputPanel"];
                pnlButtons = (UILayer)this.colControls["ButtonPanel"];
                pnlSaveExp = (UILayer)this.colControls["SavePanel"];
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnLoad : " + ex.Message);
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                objPassBack = null;

                // Each entry starts with only the button panel showing, an empty program name, the
                // shared progress dialog closed and focus on the file explorer.
                pnlButtons.UIVisible = true;
                pnlInput.UIVisible = false;
                pnlSaveExp.UIVisible = false;

                ((UILayer)this.colControls["Title"]).MainText = "Experiment Explorer";

                ((UITextBox)this.colControls["SaveProgramName"]).MainText = "";
                
                Bar.StaticControl.Instance.CloseProgressDialog();

                this.colControls["PanelFileExplorer"].Focus();
                   
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnRecall_FromHistory : " + ex.Message);
            }

            // This runs outside the try, so the base class receives the parameters even when the
            // page setup above failed.
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnLeavePage()
        {
            // SavePage has no try of its own, so a failure there stops base.OnLeavePage from
            // running.
            SavePage();
            base.OnLeavePage();
        }

        /// <summary>
        /// Stores nothing. It clears the explorer's Root, disables the six buttons that OnLoad
        /// enables and hides all three panels, which leaves the page idle.
        /// </summary>
        private void SavePage()
        {
            ((UIFileExplorer)this.colControls["PanelFileExplorer"]).Root = "";
            ((UIButton)this.colControls["Paste"]).UIEnabled = false;
            ((UIButton)this.colControls["Copy"]).UIEnabled = false;
            ((UIButton)this.colControls["Open"]).UIEnabled = false;
            ((UIButton)this.colControls["Delete"]).UIEnabled = false;
            ((UIButton)this.colControls["Rename"]).UIEnabled = false;
            ((UIButton)this.colControls["NewFolder"]).UIEnabled = false;

            pnlButtons.UIVisible = false;
            pnlInput.UIVisible = false;
            pnlSaveExp.UIVisible = false;
        }

        /// <summary>
        /// A failure during base disposal is shown in a message box instead of being thrown.
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                base.OnDispose();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.OnDispose : " + ex.Message);
            }
        }

        #region Events

        /// <summary>
        /// Each handler is bound by the topic string and the handler type given in its attribute.
        /// </summary>
        [EventSubscription("Program.SaveExperiment.Click", typeof(Handlers.UserInterface))]
        public void SaveExperiment_OnClick(object sender, EventArgs e)
        {
        }

        [EventSubscription("Program.CreateNewFolder.Click", typeof(Handlers.UserInterface))]
        public void CreateNewFolder_OnClick(object sender, EventArgs e)
        {
        }

        [EventSubscription("Program.CancelSave.Click", typeof(Handlers.UserInterface))]
        public void CancelSave_OnClick(object sender, EventArgs e)
        {
        }

        [EventSubscription("Program.NewFolder.Click", typeof(Handlers.UserInterface))]
        public void NewFolder_OnClick(object sender, EventArgs e)
        {
        }

        [EventSubscription("Program.CreateFolder.Click", typeof(Handlers.UserInterface))]
        public void CreateFolder_OnClick(object sender, EventArgs e)
        {             
        }

        [EventSubscription("Program.CancelCreate.Click", typeof(Handlers.UserInterface))]
        public void CancelCreate_OnClick(object sender, EventArgs e)
        {            
        }

        [EventSubscription("Program.Rename.Click", typeof(Handlers.UserInterface))]
        public void Rename_OnClick(object sender, EventArgs e)
        {
        }

        [EventSubscription("Program.Delete.Click", typeof(Handlers.UserInterface))]
        public void Delete_OnClick(object sender, EventArgs e)
        {
        }

        [EventSubscription("Program.Copy.Click", typeof(Handlers.UserInterface))]
        public void Copy_OnClick(object sender, EventArgs e)
        {            
        }

        [EventSubscription("Program.Paste.Click", typeof(Handlers.UserInterface))]
        public void Paste_OnClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resets the page with SavePage before requesting the previous page. ComponentLock is set
        /// to false only on the failure path; the success path does not touch it.
        /// </summary>
        [EventSubscription("Program.Cancel.Click", typeof(Handlers.UserInterfaceAsync))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                SavePage();
                RequestPreviousPage();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Program.Cancel : " + ex.Message);
                ComponentLock = false;
            }
        }

        [EventSubscription("Program.Open.Click", typeof(Handlers.UserInterfaceAsync))]
        public void Open_OnClick(object sender, EventArgs e)
        {
        }
        #endregion

    }
}
