/*
 * Lists each protocol with its default version in a scroll table and lets permitted users change
 * that default. On each entry the double-click handler is rewired and a separate thread waits
 * while the protocol file manager is checking, showing a progress dialog. That thread then fills
 * the table on the control's own thread. Double-clicking a three-cell row opens the
 * SelectProtocolDefaultVersion dialog and rebuilds the list afterwards. Closing drops the details
 * and unhooks the handler before loading Settings.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;

using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay.ProtocolUpdate
{
    class Protocols : AppBase
    {
        private const string PROTOCOL_SCROLL_TABLE = "stProtocolsTable";
        /// <summary>
        /// This marker is added as a third cell when a protocol has more than one version and the
        /// user may change the default. A three-cell row is what lets a double-click open the
        /// version dialog.
        /// </summary>
        private const string NEXT_PROTOCOL_VERSION_BUTTON = ">";

        private string m_path = BluejaySettings.PathCollection.CurrentAppPath + AppSetting.AppFolder;
        private int m_selectedIndex = -1;
        private string m_selectedProtocolName;
        private UIScrollTable stProtocolsTable;
        private ProtocolDetails m_protocolDetails;  

        #region [Override Event]  
        public override void OnLoad()
        {
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm(objParams);

            // The table is looked up again on each entry, before the handler below and the
            // background fill use it.
            this.stProtocolsTable = (UIScrollTable)this.colControls[PROTOCOL_SCROLL_TABLE];
            // The handler is added on every entry; one left from an earlier entry is dropped first,
            // so a double-click opens the version dialog once.
            this.stProtocolsTable.DoubleClick -= new EventHandler(this.scrollTable_onDoubleClick);
            this.stProtocolsTable.DoubleClick += new EventHandler(this.scrollTable_onDoubleClick);

            // The wait for the protocol file manager runs on its own thread, and the table is
            // filled afterwards through Invoke.
            System.Threading.Thread thread = new System.Threading.Thread(CheckProtocolList);
            thread.Start();

            // This is set right after the thread starts, so the button's visibility may change
            // before the list is filled.
            base.colControls["btnUpdateProtocol"].UIVisible = UserManagement.Instance.GetPermission(UserPermission.ProtocolUpdate);
        }

        private void CheckProtocolList()
        {
            try
            {
                try
                {
                    // The progress dialog is shown only when a check is already running. The loop
                    // then polls IsChecking every 500 ms until it clears.
                    if (CoreIntergration.Instance.ProtocolFileManager.IsChecking)
                    {
                        StaticControl.Instance.ShowProgressDialog("Restoring the default protocol...");

                        while (true)
                        {
                            if (CoreIntergration.Instance.ProtocolFileManager.IsChecking)
                                Thread.Sleep(500);
                            else
                            {
                                break;
                            }
                        }
                    }

                    // The list is rebuilt through the control's Invoke, so the table is changed on
                    // the thread that owns it and not on this worker.
                    base.colControls[PROTOCOL_SCROLL_TABLE].Invoke(new Action(() =>
                    {
                        this.InitializeProtocolsList();
                        this.stProtocolsTable.Refresh();
                    }));
                }
                catch (Exception ex)
                {
                    HandleException.Process("Protocols.CheckProtocolList", ex);
                }
            }
            finally
            {
                // Closes the dialog on every path, including when it was never shown or the
                // rebuild failed.
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Rebuilds every row from the manager's current ProtocolDetails as "name,version" or
        /// "name,version,&gt;". For example, a protocol A with versions 1.0 (selected) and 2.0
        /// gives "A,1.0,&gt;" for a permitted user and "A,1.0" otherwise.
        /// </summary>
        private void InitializeProtocolsList()
        {
            m_protocolDetails = CoreIntergration.Instance.ProtocolFileManager.ProtocolDetails; 

            if (this.stProtocolsTable != null)
                this.stProtocolsTable.ClearList();            
           
            ProtocolVersion defaultVersion =null;
            StringBuilder str = new StringBuilder();
            // The permission is read once per rebuild, so a change to it shows only on the next
            // rebuild.
            bool permit = UserManagement.Instance.GetPermission(UserPermission.ChangeDefaultProtocolVersion);
            foreach (Protocol protocol in m_protocolDetails.Protocols)
            {
                // A protocol with no version marked Selected is listed with an empty version, so
                // it and the protocols after it still appear.
                defaultVersion = protocol.Version.FirstOrDefault(x => x.Selected);

                str.Append(protocol.ProtocolName);
                str.Append(",");
                if (defaultVersion != null)
                    str.Append(defaultVersion.Version);

                if (protocol.Version.Count() > 1 && permit)
                {
                    str.Append(",");
                    str.Append(NEXT_PROTOCOL_VERSION_BUTTON);
                }
                this.stProtocolsTable.AddItem(str.ToString());

                // Empties the builder so each row starts fresh.
                str.Length = 0;
            }
        }

        private void LoadSelectProtocolDefaultVersion()
        {
            try
            {
                // The list is rebuilt after the dialog closes, whatever its result, so the table
                // shows any default chosen in it.
                DialogResult result = this.LoadDialog("SelectProtocolDefaultVersion", new object[] { this.m_selectedProtocolName });
               
                this.InitializeProtocolsList();
            }
            catch (Exception ex)
            {
                HandleException.Process("\n Protocols \n Double Click Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// scrollTable onDoubleClick event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollTable_onDoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Mono raises DoubleClick before it releases the mouse capture: the modal version
                // dialog would otherwise send every later click back to the table.
                this.stProtocolsTable.Capture = false;
                this.DoubleClickScrollTableMethod(sender, e);
            }
            catch (Exception ex)
            {
                HandleException.Process(this.GetType().Name + ".cs - scrollTable_onDoubleClick : " + ex.Message);
            }
        }
        #endregion

        #region Event handlers

        [EventSubscription("Protocols.btnUpdateProtocol.Click", typeof(Handlers.UserInterface))]
        public void UpdateProtocol_OnClick(object sender, EventArgs e)
        {
            try
            {
                base.SlideContainer("PopupPanel", false);

                base.LoadForm("ProtocolUpdate");
            }
            catch (Exception ex)
            {
                HandleException.Process(this.GetType().Name + ".cs - UpdateProtocol_OnClick() : " + ex.Message);
            }
        }

        [EventSubscription("Protocols.btnCloseProtocols.Click", typeof(Handlers.UserInterface))]
        public void CloseProtocols_OnClick(object sender, EventArgs e)
        {
            // Unhooks the double-click handler before leaving, so no handler from this visit stays
            // on the table.
            if (m_protocolDetails != null)
                m_protocolDetails = null;

            this.stProtocolsTable.DoubleClick -= new EventHandler(this.scrollTable_onDoubleClick);

            base.LoadForm("Settings");
        }
        #endregion 

        /// <summary>
        /// evScrollTable DoubleClick Method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DashboardBar.DoubleClickScrollTableMethod", typeof(Handlers.UserInterface))]
        public void DoubleClickScrollTableMethod(object sender, EventArgs e)
        {
            // This runs from the table's double-click and also through its broker topic. The table
            // is disabled while a row is handled and re-enabled in finally, even when the lookup
            // or the dialog throws.
            try
            {
                this.stProtocolsTable.Enabled = false;

                if (((UIScrollTable)this.colControls[PROTOCOL_SCROLL_TABLE]).SelectedIndex > -1)
                {
                    m_selectedIndex = ((UIScrollTable)this.colControls[PROTOCOL_SCROLL_TABLE]).SelectedIndex;                     

                    string[] str = this.stProtocolsTable.Items[m_selectedIndex]; 

                    // Only three-cell rows, which carry the ">" marker, open the dialog: "A,1.0,>"
                    // opens it and "A,1.0" does nothing. A protocol with no selected version still
                    // gives "A,,>" and opens it.
                    if (str.Count() == 3)
                    {
                        m_selectedProtocolName = str[0];   
                        LoadSelectProtocolDefaultVersion();
                    }                   
                } 
            }
            catch (Exception ex)
            {
                HandleException.Process(this.GetType().Name + ".cs - DoubleClickScrollTableMethod : " + ex.Message);
            }
            finally
            {
                this.stProtocolsTable.Enabled = true;
            }
        }
    }
}
