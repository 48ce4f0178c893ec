/*
 * Shows help pages in the single web browser control held by StaticControl. OnLoad attaches that
 * browser, hidden, to this form. OnDataFromPreviousForm takes the page path from the first
 * parameter and starts a below-normal-priority thread, which marshals the navigation back to the
 * UI thread through the Back control. OnDispose detaches the browser and aborts a load that has
 * not yet run. Back closes the dialog only while the browser is not busy.
 */
#region Class and namespaces usage

using System;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

#endregion Class and namespaces usage

namespace Agilent.Instrumentation.Framework.Bluejay
{
	/// <summary>
	/// Loads the web browser portal to show the help pages. 
	/// </summary>
	class HelpPage : AppBase
	{
		public HelpPage() { }
		
		#region Member Functions

		#region Override Implementations

		public override void OnLoad()
		{
            ComponentLock = true;

            // The browser instance is shared with other forms, so it is re-parented to this form
            // each time the page loads.
            StaticControl.Instance.webBrowser.Parent = this.Form;
            
            StaticControl.Instance.webBrowser.Visible = false;
			
			base.OnLoad();
		}

		public override void OnDispose()
		{
			//Hide it as it's sharing the same one as test results.
            StaticControl.Instance.webBrowser.Parent = null;

            // A load that has not yet reached the UI thread is aborted and its reference cleared
            // before the base dispose.
            if (thrLoadWebPage != null)
            {
                thrLoadWebPage.Abort();
                thrLoadWebPage = null;
            }

			base.OnDispose();

            GC.Collect();
        }

		public override void OnDataFromPreviousForm(params object[] objParams)
		{
			if (objParams != null)
			{
                // String.Concat turns the first parameter into a string, giving an empty string
                // for null.
                string strPath = String.Concat(objParams[0]);
                System.Threading.ThreadStart ths = new System.Threading.ThreadStart(delegate { LoadWebPage(strPath); });
                thrLoadWebPage = new System.Threading.Thread(ths);
                thrLoadWebPage.Priority = System.Threading.ThreadPriority.BelowNormal;
                thrLoadWebPage.Start();
            }
            // The progress dialog is closed whether or not a path was given, without waiting for
            // navigation.
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
		}

		#endregion // Override Implementations

        private System.Threading.Thread thrLoadWebPage = null;

        public delegate void delLoadWebPage(string strPath);

        private void LoadWebPage(string strPath)
        {
            // Runs on the worker thread. Invoke on the Back control blocks until OnLoadWebPage has
            // run on the UI thread, which is where the browser is touched.
            colControls["Back"].Invoke(new delLoadWebPage(OnLoadWebPage), new object[] { strPath });
        }

        private void OnLoadWebPage(string strPath)
        {
            StaticControl.Instance.webBrowser.Navigate(new Uri(strPath));
            // Clearing the reference tells OnDispose there is no pending load left to abort.
            thrLoadWebPage = null;
        }

        /// <summary>
        /// Event Handler to attend to the use clicking "Back"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("HelpPage.Back.Click", typeof(UserInterface))]
        public void Back_Event(Object sender, EventArgs e)
        {
            try
            {
                // A Back press during navigation is ignored, and the dialog stays open until
                // loading ends.
                if (!StaticControl.Instance.webBrowser.IsBusy)
                {
                    ComponentLock = true;
                    this.CloseDialog(System.Windows.Forms.DialogResult.Cancel);
                }
            }
            catch (Exception ex)
            {
                String errMsg = "HelpPage.cs - Back_Event() : " + ex.Message;
                HandleException.Process(errMsg);
				
				// Unlocks the components so the user can press Back again after a failure.
				ComponentLock = false;
            }

        }
		#endregion // Member Functions
	}
}
