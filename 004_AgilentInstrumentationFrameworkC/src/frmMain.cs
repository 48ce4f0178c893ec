/*
 * Hosts the full-screen main window that carries one usrPanel per configured container and
 * switches those containers in and out of view. The constructor builds the panels from
 * ContainerLoader.Container, registers the form with the drag-and-drop controller, and hooks
 * hibernate, unhandled-exception and closing events for logging. OnLoad wires three delegates and
 * starts a background startup thread. That thread uses Invoke to have the UI thread load each
 * startup container's default form, and waits on the shared PicLoaded flag between loads. The
 * show, slide and scroll methods share a first-use step: a container whose StartUpLoad is false
 * gets its default form or the loading dialog once. It is then marked loaded, its visibility or
 * position is changed, and it becomes the focused container.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Microsoft.WindowsCE.Forms;
using System.Diagnostics;
using System.ComponentModel;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Instrumentation.Framework.Core
{
	using usrPanel = Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel;
	public class frmMain : Form
	{
		/// <summary>
		/// These delegate types let the startup thread run UI work on the form's thread through
		/// Control.Invoke; the fields are assigned in OnLoad.
		/// </summary>
		public delegate void delLoadForm(string Container, string Form);
		public frmMain.delLoadForm myLoadForm = null;
		
		public delegate void delScrollPicture();
		public frmMain.delScrollPicture StartScrollPicture = null;

		public delegate void delDisposePicture();
		public frmMain.delDisposePicture disposePicture = null;

		public DragDropController controller;    
    
		private usrPic LoadingPic = null;
		/// <summary>
		/// Handshake flag between threads: ShowLoadingPic and the picture delegates set it on the
		/// UI thread, and thr_Startup polls it and resets it after each container.
		/// </summary>
		public bool PicLoaded = false;
        	private Thread thrLoadMain = null;
		private Thread thrDisposePic = null;
		private Thread thrStartup = null;

		private bool Scroll = true;
        /// <summary>
        /// Set by ShowLoadingPic and cleared by Delegate_Startup before a startup form is loaded.
        /// </summary>
        private bool blnDialogShow = false;

		private System.ComponentModel.IContainer components = null;

		public frmMain()
		{
			InitializeComponent();

            BackColor = Color.FromArgb(255, 255, 255);

            // Panels are built after InitializeComponent so they are parented onto a form that
            // already has its full-screen size.
            InitializeContainer();

            DragDropController.Instance.Init(this); 

			MobileDevice.Hibernate += new EventHandler(MobileDevice_Hibernate);

			AppDomain currentDomain = AppDomain.CurrentDomain;
			// The handler is registered on the whole AppDomain, so exceptions from any thread
			// reach it; it only logs and does not change whether the process terminates.
			currentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);

			Closed += new EventHandler(frmMain_Closed);
			Closing += new CancelEventHandler(frmMain_Closing);
			
		}

		private void frmMain_Closing(object sender, CancelEventArgs e)
		{
			Exceptions.Logger.LogDebug("Form Closing");
		}

		private void frmMain_Closed(object sender, EventArgs e)
		{
			Exceptions.Logger.LogDebug("Form Closed");
		}

		/// <summary>
		/// Builds one log line from the exception message, sender, exception type and stack trace.
		/// If ExceptionObject is not an Exception, the as-cast yields null and reading Message
		/// throws. That is caught and reported separately, the message and stack trace stay empty,
		/// and the combined line is still logged.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			object obj = e.ExceptionObject;
			String sType = obj.GetType().FullName;
			string sMessage = "";
			string sStackTrace = "";
			string sIsTerminating = e.IsTerminating.ToString();
			try
			{
				
				sMessage = (e.ExceptionObject as Exception).Message;
				sStackTrace = (e.ExceptionObject as Exception).StackTrace;
			}
			catch (Exception ex)
			{
				HandleException.Process("Core.formMain.CurrentDomain_UnhandledException", ex);
			}

			string sMsg = string.Format("frmMain.cs - CurrentDomain_UnhandledException: {0}, sender: {1}, objectType: {2}, StackTrace: {3} ", sMessage, sender.ToString(), sType, sStackTrace);
            HandleException.Process(sMsg);

		}

		private void MobileDevice_Hibernate(object sender, EventArgs e)
		{
			Exceptions.Logger.LogDebug("Hibernate Signal Received from OS");
		}

		#region Generate Container from Container.XML

		/// <summary>
		/// Creates one panel per configured container, in configuration order, and links it back
		/// through AssociatedPanel so later show and slide calls can reach the control. An
		/// exception stops the loop and is logged, so containers after the failing one get no
		/// panel.
		/// </summary>
		private void InitializeContainer()
		{
			try
			{
				foreach (ContainerBase cBase in ContainerLoader.Container)
				{
					usrPanel p = new usrPanel(cBase);

					p.Name = cBase.ContainerName;
					p.Bounds = new System.Drawing.Rectangle(cBase.X, cBase.Y,
															cBase.Width, cBase.Height);

					p.AutoScroll = false;
					p.Parent = this;

					// Any docked container, meaning any dock type other than None, is raised to
					// the top of the z-order above undocked panels created earlier.
					if (!(cBase.ContainerDockType == ContainerDock.None))
						p.BringToFront();

					cBase.AssociatedPanel = p;

					// The internal dialog container and containers with a Hidden entrance start
					// invisible; the others keep whatever visibility their configuration gives
					// them.
					if (cBase.ContainerName == "DefaultInternalDialogContainer" || cBase.ContainerEntranceType == EntranceType.Hidden)
						cBase.Visible = false;
				}                
			}

			catch (Exception ex)
			{
				HandleException.Process("frmMain.cs - InitializeContainer() : " + ex.Message);
			}
		}

		#endregion

		/// <summary>
		/// Moves the loading picture into view in steps that double each time. maxStep comes from
		/// the active container's dock type: None uses the distance |Top| and Bottom uses |Left|;
		/// every other type leaves it 0, so no movement happens. With maxStep 20, moves of 2, 4 and
		/// 8 bring cnt to 14. The next step of 16 would overshoot to 30, so only remain = 16 - (30
		/// - 20) = 6 is applied, for a total of exactly 20.
		/// </summary>
		public void ScrollLoadingPic()
		{
			int cnt = 0;
			double step = 1;
			int maxStep = 0;
			int absTop = Math.Abs(LoadingPic.Top);
			int absLeft = Math.Abs(LoadingPic.Left);

			// The dock type is read twice: the first switch chooses the distance, and the second
			// chooses the axis.
			switch (ContainerLoader.Container[CoreForm.CoreForm.CurrentActiveContainer].ContainerDockType)
			{
				case ContainerDock.None:
					maxStep = absTop;
					break;

				case ContainerDock.Bottom:
					maxStep = absLeft;
					break;
			}

			switch (ContainerLoader.Container[CoreForm.CoreForm.CurrentActiveContainer].ContainerDockType)
			{
				case ContainerDock.None:
				case ContainerDock.Left:
				case ContainerDock.Right:
					// None, Left and Right move the picture downward (direction 0); Top and Bottom
					// move it right (direction 2).
					for (int i = 0; i < maxStep; i++)
					{
						step *= 2;
						cnt += Convert.ToInt32(Math.Round(step));

						if (cnt < maxStep)
						{
							ScrollItems(0, Convert.ToInt32(Math.Round(step)));
						}
						else
						{
							int remain = Convert.ToInt32(Math.Round(step)) - (cnt - maxStep);
							ScrollItems(0, remain);

							break;
						}

						// Each step sleeps 20 ms and pumps messages so the move is painted before
						// the next, larger step.
						Thread.Sleep(20);
						Application.DoEvents();
					}

					Thread.Sleep(20);
					Application.DoEvents();
					break;

				case ContainerDock.Top:
				case ContainerDock.Bottom:
					for (int i = 0; i < maxStep; i++)
					{
						step *= 2;
						cnt += Convert.ToInt32(Math.Round(step));

						if (cnt < maxStep)
						{
							ScrollItems(2, Convert.ToInt32(Math.Round(step)));
						}
						else
						{
							int remain = Convert.ToInt32(Math.Round(step)) - (cnt - maxStep);
							ScrollItems(2, remain);

							break;
						}

						Thread.Sleep(20);
						Application.DoEvents();
					}

					Thread.Sleep(20);
					Application.DoEvents();
					break;
			}
		}

		/// <summary>
		/// backNext selects the direction: 0 moves down, 1 up, 2 right, and any other value left. A
		/// zero offset returns before layout is suspended. Layout is suspended during the move and
		/// then resumed with an immediate layout pass.
		/// </summary>
		private void ScrollItems(int backNext, int offset)
		{
			if (offset == 0) return;

			SuspendLayout();

			if (backNext == 0)
				LoadingPic.Top += offset;

			else if (backNext == 1)
				LoadingPic.Top -= offset;

			else if (backNext == 2)
				LoadingPic.Left += offset;

			else
				LoadingPic.Left -= offset;


			ResumeLayout(true);
		}

        #region Event_ShowContainer

        /// <summary>
        /// Starts a drag of a container. The first-use step runs, then the container's BeginScroll
        /// gets the current and absolute points. The container becomes focused only if BeginScroll
        /// reports a change of state, and that flag is returned to the caller.
        /// </summary>
        public bool BeginScrollContainer(string ContainerName, Point ptCurrent, Point ptAbsolute)
        {
            // get a reference to the container
            ContainerBase container = ContainerLoader.Container[ContainerName];
            if (container.StartUpLoad == false)
            {
                // The first-use step only runs when the default form is a registered app;
                // otherwise StartUpLoad stays false and the check repeats on the next call.
                if (AppLoader.Apps[container.DefaultForm] != null)
                {                    
                    // Check if default startup form should be loaded, default is Default Startup Form
                    // Check if Loading Dialog should be show if nothing, default is nothing
                    if (container.LoadDefaultFormIfNull == true)
                    {
                        //loading Default App
                        CoreForm.CoreForm.LoadForm(ContainerName, container.DefaultForm, false);
                    }
                    else
                    {
                        //if loading dialog is set, show loading dialog
                        if (CoreSetting.loadingDialog.name != "")
                        {
                            CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
                        }
                    }

                    // Marking the container loaded keeps this block from running again for the
                    // same container, whichever of these methods reaches it first.
                    container.StartUpLoad = true;
                }
            }

            // do the actual scroll
            bool changedStates = container.BeginScroll(ptCurrent, ptAbsolute);

            if (changedStates)
            {
                // set current focused container
                CoreForm.CoreForm.CurrentFocusedContainer = ContainerName;
            }
            Application.DoEvents();
            return changedStates;       // return true iff state of container Visible changed
        }

        /// <summary>
        /// Finishes a drag started by BeginScrollContainer. It has the same first-use step, but
        /// calls EndScroll and focuses the container only when the state changed.
        /// </summary>
        public bool EndScrollContainer(string ContainerName)
        {
            // get a reference to the container
            ContainerBase container = ContainerLoader.Container[ContainerName];
            if (container.StartUpLoad == false)
            {
                if (AppLoader.Apps[container.DefaultForm] != null)
                {
                    // Check if default startup form should be loaded, default is Default Startup Form
                    // Check if Loading Dialog should be show if nothing, default is nothing
                    if (container.LoadDefaultFormIfNull == true)
                    {
                        //loading Default App
                        CoreForm.CoreForm.LoadForm(ContainerName, container.DefaultForm, false);
                    }
                    else
                    {
                        //if loading dialog is set, show loading dialog
                        if (CoreSetting.loadingDialog.name != "")
                        {
                            CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
                        }
                    }

                    container.StartUpLoad = true;
                }
            }

            // do the actual scroll
            bool changedStates = container.EndScroll();

            if (changedStates)
            {
                // set current focused container
                CoreForm.CoreForm.CurrentFocusedContainer = ContainerName;
            }
            Application.DoEvents();
            return changedStates;       // return true iff state of container Visible changed
        }

        /// <summary>
        /// Changes UIVisible rather than Visible, and makes the container focused whether it is
        /// being shown or hidden.
        /// </summary>
        public void SlideContainer(string ContainerName, bool show)
        {
            // get a reference to the container
            ContainerBase container = ContainerLoader.Container[ContainerName];
            if (container.StartUpLoad == false)
            {
                if (AppLoader.Apps[container.DefaultForm] != null)
                {
                    // Check if default startup form should be loaded, default is Default Startup Form
                    // Check if Loading Dialog should be show if nothing, default is nothing
                    if (container.LoadDefaultFormIfNull == true)
                    {
                        //loading Default App
                        CoreForm.CoreForm.LoadForm(ContainerName, container.DefaultForm, false);
                    }
                    else
                    {
                        //if loading dialog is set, show loading dialog
                        if (CoreSetting.loadingDialog.name != "")
                        {
                            CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
                        }
                    }

                    container.StartUpLoad = true;
                }
            }

            container.UIVisible = show;

            CoreForm.CoreForm.CurrentFocusedContainer = ContainerName;
            Application.DoEvents();
        }

        /// <summary>
        /// Position and entrance type are assigned before UIVisible, so they are already in place
        /// when the visibility change is applied.
        /// </summary>
        public void SlideContainer(string ContainerName, bool show, Point initialLocation, EntranceType dockLocation)
        {
            // get a reference to the container
            ContainerBase container = ContainerLoader.Container[ContainerName];
            if (container.StartUpLoad == false)
            {
                if (AppLoader.Apps[container.DefaultForm] != null)
                {
                    // Check if default startup form should be loaded, default is Default Startup Form
                    // Check if Loading Dialog should be show if nothing, default is nothing
                    if (container.LoadDefaultFormIfNull == true)
                    {
                        //loading Default App
                        CoreForm.CoreForm.LoadForm(ContainerName, container.DefaultForm, false);
                    }
                    else
                    {
                        //if loading dialog is set, show loading dialog
                        if (CoreSetting.loadingDialog.name != "")
                        {
                            CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
                        }
                    }

                    container.StartUpLoad = true;
                }
            }

            container.X = initialLocation.X;
            container.Y = initialLocation.Y;
            container.ContainerEntranceType = dockLocation;
            container.UIVisible = show;

            CoreForm.CoreForm.CurrentFocusedContainer = ContainerName;
            Application.DoEvents();
        }

        /// <summary>
        /// Also sets HideOnLostFocus and the height before the visibility change. The loading
        /// dialog test here uses Length &gt; 0, which gives the same result as the != "" test used
        /// elsewhere for a non-null name.
        /// </summary>
        public void SlideContainer(string containerName, bool show, Point initialLocation, EntranceType dockLocation, 
                                    bool HideOnLostFocus, int height)
        {
            // get a reference to the container
            ContainerBase container = ContainerLoader.Container[containerName];
            if (container.StartUpLoad == false)
            {
                if (AppLoader.Apps[container.DefaultForm] != null)
                {
                    // Check if default startup form should be loaded, default is Default Startup Form
                    // Check if Loading Dialog should be show if nothing, default is nothing
                    if (container.LoadDefaultFormIfNull == true)
                    {
                        //loading Default App
                        CoreForm.CoreForm.LoadForm(containerName, container.DefaultForm, false);
                    }
                    else
                    {
                        //if loading dialog is set, show loading dialog
                        if (CoreSetting.loadingDialog.name.Length > 0)
                        {
                            CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
                        }
                    }

                    container.StartUpLoad = true;
                }
            }

            container.X = initialLocation.X;
            container.Y = initialLocation.Y;
            container.ContainerEntranceType = dockLocation;
            container.HideOnLostFocus = HideOnLostFocus;
            container.Height = height;

            container.UIVisible = show;            

            CoreForm.CoreForm.CurrentFocusedContainer = containerName;

            Application.DoEvents();
        }

        /// <summary>
        /// The same as the height overload, except that the container's height is left unchanged.
        /// </summary>
        public void SlideContainer(string ContainerName, bool show, Point initialLocation, EntranceType dockLocation, bool HideOnLostFocus)
        {
            // get a reference to the container
            ContainerBase container = ContainerLoader.Container[ContainerName];
            if (container.StartUpLoad == false)
            {
                if (AppLoader.Apps[container.DefaultForm] != null)
                {
                    // Check if default startup form should be loaded, default is Default Startup Form
                    // Check if Loading Dialog should be show if nothing, default is nothing
                    if (container.LoadDefaultFormIfNull == true)
                    {
                        //loading Default App
                        CoreForm.CoreForm.LoadForm(ContainerName, container.DefaultForm, false);
                    }
                    else
                    {
                        //if loading dialog is set, show loading dialog
                        if (CoreSetting.loadingDialog.name != "")
                        {
                            CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
                        }
                    }

                    container.StartUpLoad = true;
                }
            }

            container.X = initialLocation.X;
            container.Y = initialLocation.Y;
            container.ContainerEntranceType = dockLocation;
            container.HideOnLostFocus = HideOnLostFocus;
            container.UIVisible = show;

            CoreForm.CoreForm.CurrentFocusedContainer = ContainerName;
            Application.DoEvents();
        }
        #endregion	
	
		#region Event_ShowContainer

		/// <summary>
		/// Sets Visible directly and focuses the container. When showing, DrawActual is switched
		/// off while pending messages are pumped, then switched back on before FinalizePaint. The
		/// panel's visibility is then toggled off and on so it repaints.
		/// </summary>
		public void ShowContainer(string ContainerName, bool show)
		{
			// get a reference to the container
			ContainerBase container = ContainerLoader.Container[ContainerName];
			if (container.StartUpLoad == false)
			{
				if (AppLoader.Apps[container.DefaultForm] != null)
				{
					// Check if default startup form should be loaded, default is Default Startup Form
					// Check if Loading Dialog should be show if nothing, default is nothing
					if (container.LoadDefaultFormIfNull == true)
					{
						//loading Default App
						CoreForm.CoreForm.LoadForm(ContainerName, container.DefaultForm, false);
					}
					else
					{
						//if loading dialog is set, show loading dialog
						if (CoreSetting.loadingDialog.name != "")
						{
							CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
						}
					}

					container.StartUpLoad = true;
				}
			}

			container.Visible = show;

			CoreForm.CoreForm.CurrentFocusedContainer = ContainerName;

            if (show == true)
            {
                ControlBitMap.DrawActual = false;
                Application.DoEvents();
                ControlBitMap.DrawActual = true;
                CoreForm.CoreForm.FinalizePaint();
                container.AssociatedPanel.Visible = false;
                container.AssociatedPanel.Visible = true;
            }
            Application.DoEvents();
		}

		#endregion	
	
		#region Event_ShowContainer

		/// <summary>
		/// Moves the container to ptLocation and brings its panel to the front before the focus
		/// change and the repaint sequence used by the two-argument overload.
		/// </summary>
		public void ShowContainer(string ContainerName, bool show, Point ptLocation)
		{
			// get a reference to the container
			ContainerBase container = ContainerLoader.Container[ContainerName];
			if (container.StartUpLoad == false)
			{
				if (AppLoader.Apps[container.DefaultForm] != null)
				{
					// Check if default startup form should be loaded, default is Default Startup Form
					// Check if Loading Dialog should be show if nothing, default is nothing
					if (container.LoadDefaultFormIfNull == true)
					{
						//loading Default App
						CoreForm.CoreForm.LoadForm(ContainerName, container.DefaultForm, false);
					}
					else
					{
						//if loading dialog is set, show loading dialog
						if (CoreSetting.loadingDialog.name != "")
						{
							CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, false);
						}
					}

					container.StartUpLoad = true;
				}
			}

			container.ContainerLocation = ptLocation;
			container.Visible = show;

			container.AssociatedPanel.BringToFront();

			CoreForm.CoreForm.CurrentFocusedContainer = ContainerName;

            if (show == true)
            {
                ControlBitMap.DrawActual = false;
                Application.DoEvents();
                ControlBitMap.DrawActual = true;
                CoreForm.CoreForm.FinalizePaint();
                container.AssociatedPanel.Visible = false;
                container.AssociatedPanel.Visible = true;
            }
            Application.DoEvents();
		}

		#endregion

		#region Event_ShowLoadingPic

		/// <summary>
		/// Forces the named container's panel to repaint, then restores its earlier visibility.
		/// Setting PicLoaded releases thr_Startup from its wait. An unknown container name or any
		/// other error is logged, and in that case PicLoaded may stay false.
		/// </summary>
		public void ShowLoadingPic(string ContainerName)
		{
			try
			{
                bool pnlVisible = ContainerLoader.Container[ContainerName].AssociatedPanel.Visible;
                
                blnDialogShow = true;

                ControlBitMap.DrawActual = false;
				Application.DoEvents();
                ControlBitMap.DrawActual = true;

				ContainerLoader.Container[ContainerName].AssociatedPanel.Visible = false;
				ContainerLoader.Container[ContainerName].AssociatedPanel.Visible = true;

				PicLoaded = true;

				CoreForm.CoreForm.FinalizePaint();

                ContainerLoader.Container[ContainerName].AssociatedPanel.Visible = pnlVisible;
				Application.DoEvents();
			}
			catch (Exception ex)
			{
				HandleException.Process("frmMain.cs - ShowLoadingPic() : " + ex.Message);
			}
		}

		#endregion

        /// <summary>
        /// Searches only the form's direct children for a control of exactly the usrPanel type with
        /// the given name. It returns the first match, or null when there is none.
        /// </summary>
        public System.Windows.Forms.Control GetContainer(string ContainerName)
        {
            foreach (System.Windows.Forms.Control fc in Controls)
            {
                if(fc.GetType().FullName == typeof(usrPanel).FullName
                    && fc.Name == ContainerName)
                {
                    return (usrPanel)fc;
                }
            }

            return null;
        }

        #region AttachedObj

        /// <summary>
        /// Reparents obj into every matching panel in turn, so with duplicate names it ends up in
        /// the last one. If nothing matches, obj keeps its current parent.
        /// </summary>
        public void AttachedObj(string ContainerName, System.Windows.Forms.Control obj)
        {
            try
            {
                foreach (System.Windows.Forms.Control fc in Controls)
                {
                    if (fc.GetType().FullName == typeof(usrPanel).FullName
                        && fc.Name == ContainerName)
                    {
                        obj.Parent = fc;
                    }
                }
            }

            catch (Exception ex)
            {
                HandleException.Process("frmMain.cs - AttachedObj() : " + ex.Message);
            }
        }
        #endregion	
        
        #region Overrides

        protected override void OnLoad(EventArgs e)
		{
			try
			{
                // The delegates must exist before the startup thread starts, because that thread
                // passes them to Invoke.
                myLoadForm = new delLoadForm(Delegate_Startup);
                StartScrollPicture = new delScrollPicture(Delegate_StartScrollPicture);
                disposePicture = new delDisposePicture(Delegate_DisposePicture);

				// Startup runs on its own thread so OnLoad can return and the form can show while
				// the startup forms load through Invoke.
				thrStartup = new Thread(new ThreadStart(thr_Startup)); 
                thrStartup.Start();
			}

			catch (Exception ex)
			{
				HandleException.Process("frmMain.cs - OnLoad() : " + ex.Message);
			}

			base.OnLoad(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{            
			base.OnPaintBackground(e);
		}

		#endregion

		#region Thread_IsStopped

		/// <summary>
		/// Waits 50 ms, then runs StartScrollPicture on the UI thread and clears its own thread
		/// reference.
		/// </summary>
		private void thr_LoadMain()
		{
			Thread.Sleep(50);
			Invoke(StartScrollPicture);
            thrLoadMain = null;
		}

        /// <summary>
        /// Runs off the UI thread. For each container except the internal dialog container that has
        /// StartUpLoad set, it has the UI thread load the default form. It then polls PicLoaded
        /// every 100 ms until a UI-side call sets it, and resets the flag for the next container.
        /// Afterwards the default container becomes both the active and the saved container. Errors
        /// are logged, and the thread reference is cleared in either case.
        /// </summary>
        private void thr_Startup()
        {
            try
            {
                Application.DoEvents();
                Thread.Sleep(50);

                foreach (ContainerBase myCont in ContainerLoader.Container)
                {
                    if (myCont.ContainerName != "DefaultInternalDialogContainer")
                    {
                        if (myCont.StartUpLoad == true)
                        {
                            // load the startup appropriately
                            Invoke(myLoadForm, myCont.ContainerName, myCont.DefaultForm);
                            while (!PicLoaded)
                                Thread.Sleep(100);

                            PicLoaded = false;
                        }
                    }
                }

                //set the active container
                CoreForm.CoreForm.CurrentActiveContainer = ContainerLoader.Container.DefaultContainer;

                //set save container
                CoreForm.CoreForm.SaveContainerName = ContainerLoader.Container.DefaultContainer;
            }

            catch (Exception ex)
            {
                HandleException.Process("frmMain.cs - thr_Startup() : " + ex.Message);
            }

            thrStartup = null;
        }

        /// <summary>
        /// Waits 50 ms, then runs disposePicture on the UI thread and clears its own thread
        /// reference.
        /// </summary>
        private void thr_DisposePic()
        {
            Application.DoEvents();
            Thread.Sleep(50);
            Invoke(disposePicture);
            thrDisposePic = null;
        }

        /// <summary>
        /// Runs on the UI thread through myLoadForm; it clears blnDialogShow before loading the
        /// form into the container.
        /// </summary>
        public void Delegate_Startup(string Container, string Form)
        {
            blnDialogShow = false;
            CoreForm.CoreForm.LoadForm(Container, Form, false);
        }

        /// <summary>
        /// Disposes the loading picture if there is one, marks PicLoaded so a waiting startup loop
        /// can go on, drops the reference and finishes the paint.
        /// </summary>
        public void Delegate_StartScrollPicture()
        {
            ControlBitMap.DrawActual = true;
            Application.DoEvents();

            if (LoadingPic != null)
                LoadingPic.Dispose();

            ControlBitMap.DrawActual = true;

            PicLoaded = true;
            LoadingPic = null;
            CoreForm.CoreForm.FinalizePaint();
            Application.DoEvents();
        }

        /// <summary>
        /// Does the same work as Delegate_StartScrollPicture without first pumping messages with
        /// DrawActual set.
        /// </summary>
        public void Delegate_DisposePicture()
        {
            if (LoadingPic != null)
                LoadingPic.Dispose();

            ControlBitMap.DrawActual = true;

            PicLoaded = true;
            LoadingPic = null;
            CoreForm.CoreForm.FinalizePaint();
            Application.DoEvents();
        }

		#endregion
 

		/// <summary>
		/// The container panels are children of the form, so they are disposed through base.Dispose
		/// rather than here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			// Full screen from the top left corner, where a form starts on the device.
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Location = new System.Drawing.Point(0, 0);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMain";
			this.Text = "frmMain";
			this.KeyPreview = true;
			
			this.ResumeLayout(false);

		}
		#endregion
		
	}
}
