/*
 * Controls the main window through static methods. It loads page controls into named containers
 * and keeps a limited history of pages for going back. It shows, hides, slides and scrolls
 * containers, and it animates a soft keyboard and keypad into view. It runs dialogs and message
 * boxes modally by pumping messages until a close call sets a wait event. Every method shares the
 * static fields, chiefly strCurrentActiveContainer, which LoadForm, ShowContainer, the keyboard
 * methods and CloseDialogBox each read or rewrite. Each page is a SmoothListbox whose first
 * child's first child is a UIMainLayer and whose PluginClass is an AppBase that receives lifecycle
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Agilent.Instrumentation.Framework.Core.Settings;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Singleton;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;
using System.Diagnostics;
using System.Drawing;
using Agilent.Instrumentation.Framework.Core.HistoryStack;
using System.Threading;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using System.Reflection;
using Agilent.Instrumentation.Framework.Core.Remote.RemoteController;
using Agilent.Instrumentation.Framework.Core.Remote;
using Microsoft.Win32;

namespace Agilent.Instrumentation.Framework.Core.CoreForm
{
    using Control = System.Windows.Forms.Control;
    /// <summary>
    /// Every member is static, so all pages, dialogs and the soft keyboard share one set of
    /// container, history and lock state.
    /// </summary>
    public class CoreForm
    {                
        /// <summary>
        /// Container key for the soft keyboard page; ShowKeyboard loads its form here, and
        /// ModalDialogSetting skips this container while KeyboardShowed is false.
        /// </summary>
        public static string KEYBOARD_CONTAINER = "KeyboardContainer";
        /// <summary>
        /// Container key for the keypad page; ShowKeypad loads its form here, and
        /// ModalDialogSetting skips it while KeypadShowed is false.
        /// </summary>
        public static string KEYPAD_CONTAINER = "KeypadContainer";
        
        //To provide access to the main application's form
        private static frmMain _frmMain = null;
        private static string strCurrentLoadedForm = string.Empty;
        private static string strCurrentLoadedDialog = string.Empty;
        /// <summary>
        /// Name of the container LoadForm treats as current. It starts empty, and LoadForm adopts
        /// the requested container while it is still empty. ShowContainer can switch it. The
        /// dialog, message box and keyboard paths save it before taking it over and put it back
        /// afterwards.
        /// </summary>
        private static string strCurrentActiveContainer = string.Empty;
        private static string strCurrentFocusedContainer = string.Empty;
        private static string strNextFocusedContainer = string.Empty;
        /// <summary>
        /// Set when a container with IsSave is left. OnBack shows this container again, instead of
        /// popping history, whenever it differs from the default container.
        /// </summary>
        private static string saveContainerName = string.Empty;
        /// <summary>
        /// Active container saved by LoadDialog, LoadMessageBox and ShowKeyboard respectively;
        /// CloseDialogBox and HideKeyboard make the saved name active again.
        /// </summary>
        private static string ContainerBeforeDialogPop = string.Empty;
        private static string ContainerBeforeKeyboardPop = string.Empty;
        private static string ContainerBeforeMsgBoxPop = string.Empty;
        private static ControlType _controlType = ControlType.Form;
        /// <summary>
        /// Set when a new page instance has been built and still needs LoadFinalize. Cleared when a
        /// cached singleton or a history page is reattached, because those were finalized when
        /// first created.
        /// </summary>
        private static bool blnRequireFinalizePaint = false;
        /// <summary>
        /// Form name that FinalizePaint will finalize; FinalizePaint empties it on each call, so
        /// the finalize runs once per load.
        /// </summary>
        private static string strWaitFinalizeForm;
        /// <summary>
        /// Singleton pages kept alive by form name; LoadForm adds a page here on its first load and
        /// reattaches the same instance on later loads.
        /// </summary>
        private static SingletonCollection _SingletonCols = new SingletonCollection();
        /// <summary>
        /// Pages saved from the default container by LoadForm, newest on top, with capacity from
        /// CoreSetting.HistoryStack.StackSize; OnBack pops one and reattaches it.
        /// </summary>
        private static LimitedStack m_HistoryStack = new LimitedStack(CoreSetting.HistoryStack.StackSize);
        /// <summary>
        /// Value last written through LockBaseComponent. Methods that raise BaseComponentLock for
        /// their own work lower it at the end only while this is false, so a lock set from outside
        /// survives them.
        /// </summary>
        private static bool _mbaseComponentLock = false;
        private static bool BaseComponentLock = false;
        private static bool DialogComponentLock = false;
        public static bool TemporalyRelease = false;
        /// <summary>
        /// True only when the last assignment to CurrentFocusedContainer changed the name;
        /// assigning the same name again sets it false.
        /// </summary>
        private static bool m_ContainerChangeFocus = false;
        /// <summary>
        /// Manual-reset event. ShowKeyboard sets it before sliding and resets it when done or on
        /// error. HideKeyboard waits up to 100 ms on it and gives up while it is set.
        /// </summary>
        private static ManualResetEvent KeyboardShowEvent = new ManualResetEvent(false);
        private static AutoResetEvent KeyboardHideEvent = new AutoResetEvent(false);
        public static bool KeyboardShowed = false;
        /// <summary>
        /// True while a keyboard slide runs. Each of the four show and hide methods returns at once
        /// while this or KeypadSliding is set, so only one slide animation runs at a time.
        /// </summary>
        public static bool KeyboardSliding = false;
        private static ManualResetEvent KeypadShowEvent = new ManualResetEvent(false);
        private static AutoResetEvent KeypadHideEvent = new AutoResetEvent(false);
        public static bool KeypadShowed = false;
        public static bool KeypadSliding = false;
        /// <summary>
        /// Gap in pixels kept between the bottom or right edge of the focused control and the
        /// keyboard or keypad panel.
        /// </summary>
        private static int KeyboardPadding = 20;
        /// <summary>
        /// Step in pixels per animation frame. Each slide loop moves a panel this far and pumps
        /// messages. It stops within one step of its target and then snaps to it.
        /// </summary>
        private static int RenderPixel = 32;
        /// <summary>
        /// Message window from LoadMessage; while it is non-null LoadMessage opens nothing new, and
        /// CloseMessage closes it and sets it back to null.
        /// </summary>
        private static frmMessage _msg;
        private static frmDialog _frmDialog = null;
        private static Agilent.Instrumentation.Framework.Core.Forms.usrRemoteNotification RemoteNotification = null;
        /// <summary>
        /// Auto-reset events that CloseDialog sets to end the wait loops in LoadMessageBox and
        /// LoadDialog; each Set releases one waiting loop.
        /// </summary>
        private static AutoResetEvent m_msgBoxWaitEvent = new AutoResetEvent(false);
        private static AutoResetEvent m_dialogBoxWaitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Counts message boxes cancelled because a newer one replaced them; a waiting
        /// LoadMessageBox returns as soon as this differs from the value it read at its start.
        /// </summary>
        private static int m_msgBoxCancelCount = 0;
        /// <summary>
        /// Top of the moved container before ShowKeyboard shifted it; HideKeyboard puts the
        /// container back at this value in one step.
        /// </summary>
        private static int m_previousContainerTop = 0;
        /// <summary>
        /// Container of the control that asked for the keyboard or keypad, or the default container
        /// when no control was given; the hide methods move this container back.
        /// </summary>
        private static string ctrlContainerName = string.Empty;

        /// <summary>
        /// Read by ModalDialogSetting to skip the dialog container while no dialog shows. Also read
        /// by CloseDialog to decide whether closing a message box re-enables the other containers.
        /// </summary>
        private static bool m_dialogBoxShowed = false;
        public static bool DialogBoxShowed
        {
            get { return m_dialogBoxShowed; }
            set
            {
                if (m_dialogBoxShowed != value)
                    m_dialogBoxShowed = value;
            }
        }
        /// <summary>
        /// True between LoadMessageBox showing its container and CloseDialog hiding it;
        /// ModalDialogSetting skips the message box container while it is false.
        /// </summary>
        private static bool m_msgBoxShowed = false;
        public static bool MsgBoxShowed
        {
            get { return m_msgBoxShowed; }
            set
            {
                if (m_msgBoxShowed != value)
                    m_msgBoxShowed = value;
            }
        }
        /// <summary>
        /// Reserved container names that LoadDialog and LoadMessageBox load into; CloseDialog picks
        /// its close path by matching the active container against them.
        /// </summary>
        public const string DEFAULT_DIALOG_CONTAINER = "DefaultInternalDialogContainer";
        public const string DEFAULT_MSGBOX_CONTAINER = "DefaultInternalMsgBoxContainer";

        //to determine which container is current active and active
        public static string CurrentActiveContainer
        {
            get { return strCurrentActiveContainer; }
            set { strCurrentActiveContainer = value; }
        }
        public static string SaveContainerName
        {
            get { return saveContainerName; }
            set { saveContainerName = value; }
        }
        /// <summary>
        /// A changed name goes into NextFocusedContainer first, so slide callbacks can already read
        /// where focus is going. The old container is then slid out when its HideOnLostFocus is
        /// set. The empty check skips the container lookup on the first assignment, when nothing
        /// had focus yet.
        /// </summary>
        public static string CurrentFocusedContainer
        {
            get { return strCurrentFocusedContainer; }
            set
            {
                if (strCurrentFocusedContainer != value)
                {
                    strNextFocusedContainer = value;

                    if (!string.IsNullOrEmpty(strCurrentFocusedContainer))
                    {
                        if (ContainerLoader.Container[strCurrentFocusedContainer].HideOnLostFocus)
                        {
                            SlideContainer(strCurrentFocusedContainer, false);
                        }
                    }

                    m_ContainerChangeFocus = true;
                    strCurrentFocusedContainer = value;
                }
                else
                {
                    m_ContainerChangeFocus = false;
                }
            }
        }
        public static string NextFocusedContainer
        {
            get { return strNextFocusedContainer; }
        }
        public static bool ContainerChangeFocus
        {
            get { return m_ContainerChangeFocus; }
        }
        //to determine which is the current loaded form
        public static string CurrentLoadedControl
        {
            get { return strCurrentLoadedForm; }
            set { strCurrentLoadedForm = value; }
        }
        public static string CurrentLoadedDialog
        {
            get { return strCurrentLoadedDialog; }
            set { strCurrentLoadedDialog = value; }
        }
        public static ControlType CurrentControlType
        {
            get { return _controlType; }
            set { _controlType = value; }
        }
        #region HistoryStack
        public static int HistoryCount
        {
            get { return m_HistoryStack.Count; }
        }
        /// <summary>
        /// Name of the page OnBack would restore, or null when Peek yields null.
        /// </summary>
        public static string PreviousPageName
        {
            get
            {
                if (m_HistoryStack.Peek() != null)
                {
                    return m_HistoryStack.Peek().Name;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        #region Apply time-consuming lock
        /// <summary>
        /// Reads true while either the base or the dialog lock is set. Writing sets both the
        /// remembered outside lock and the base lock, so writing false also releases a lock another
        /// method raised.
        /// </summary>
        public static bool LockBaseComponent
        {
            get
            {
                return (BaseComponentLock | DialogComponentLock) ? true : false;
            }
            set
            {
                _mbaseComponentLock = value;
                BaseComponentLock = value;
            }
        }

        /// <summary>
        /// Writing sets only the dialog lock; reading reports the same combined value as
        /// LockBaseComponent.
        /// </summary>
        public static bool LockDialogComponent
        {
            get
            {
                return (BaseComponentLock | DialogComponentLock) ? true : false;
            }
            set
            {
                DialogComponentLock = value;
            }
        }
        #endregion
       
        //get a main application object
        public static Form getMainApp()
        {
            // Creates the single frmMain on first call and returns the same object afterwards;
            // callers cast the result to frmMain to reach its container methods.
            if (_frmMain == null)
            {
                _frmMain = new frmMain();
            }
            return _frmMain;
        }

        #region Remote Functions
        public static void ShowRemoteNotification(bool isRemoting)
        {
        }
        public static void ShowRemoteNotification(bool isRemoting, bool isComponentLock, bool CreateRemoteClass, string NotificationMessage)
        {
        }
        /// <summary>
        /// Tears down the page attached to the notification through DeleteInstances before
        /// unparenting and disposing the notification itself. It then pumps messages so the screen
        /// repaints; the pump runs even when no notification exists.
        /// </summary>
        public static void HideRemoteNotification()
        {
            if (RemoteNotification != null)
            {
                if (RemoteNotification.AssociatedControl != null)
                {
                    DeleteInstances(RemoteNotification.AssociatedControl);
                }

                RemoteNotification.Parent = null;
                RemoteNotification.Dispose();
                RemoteNotification = null;
            }
            Application.DoEvents();
        }
        #endregion

        /* The OnBack function will restore the previous page back to the container */
        public static void OnBack(params object[] args)
        {
            // Returns to the previous view in one of two ways. When saveContainerName differs from
            // the default container, that container is shown again. Otherwise the default
            // container's page is torn down and the top history page is reattached. Keyboard and
            // keypad are hidden first because either may have moved a container.
            try
            {
                HideKeyboard();
                HideKeypad();

                // The default container is hidden and the saved one shown through the two-argument
                // ShowContainer, which makes it active when its IsActiveContainer is set. Every
                // child of the active container is then cast to SmoothListbox to raise
                // OnRecall_FromHistory.
                if (saveContainerName != ContainerLoader.Container.DefaultContainer)
                {
                    //the current active container must be default container.
                    ShowContainer(ContainerLoader.Container.DefaultContainer, false);
                    ShowContainer(saveContainerName, true);

                    //raise OnRecall_FromHistory() event
                    foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
                    {
                        SmoothListbox _li = (SmoothListbox)c;
                        ((AppBase)_li.PluginClass).OnRecall_FromHistory(args);
                    }
                }
                else
                {
                    // With an empty history only the lock release below runs, so the current page
                    // stays as it is.
                    if (m_HistoryStack.Count > 0)
                    {
                        #region to dispose all the current controls
                        // Held for the whole swap; released after the block unless an outside lock
                        // is remembered in _mbaseComponentLock.
                        BaseComponentLock = true;

                        strCurrentActiveContainer = ContainerLoader.Container.DefaultContainer;
                        CurrentControlType = ControlType.Form;

                        ControlBitMap.DrawActual = false;

                        foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
                        {
                            // Matching the full type name finds only controls whose exact type is
                            // SmoothListbox, so a subclass instance would not match. Only the
                            // first such page is detached.
                            if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                            {
                                ((SmoothListbox)c).Detach();
                                break;
                            }
                        }

                        // un-initialize the control and let it know which control held by the drag drop
                        if (strCurrentActiveContainer == ContainerLoader.Container.DefaultContainer)
                            DragDropController.Instance.UnInitialize();

                        foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
                        {
                            if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                            {
                                 SmoothListbox _li = (SmoothListbox)c;
                                // Singleton pages stay alive for _SingletonCols and lose only
                                // their mouse handler. Other pages, and every page while a
                                // remoting form runs, are fully disposed. OnDispose is skipped
                                // under remoting because LoadForm creates no plugin class there.
                                if (!AppLoader.Apps[_li.Name].SingletonForm || RemoteControllerLoader.IsRemotingForm)
                                {
                                    _li.RemoveItem((UIMainLayer)c.Controls[0].Controls[0]);

                                    if (!RemoteControllerLoader.IsRemotingForm)
                                        ((AppBase)((SmoothListbox)c).PluginClass).OnDispose();

                                    ((SmoothListbox)c).CurrentLoadedControls.DisposeControls();
                                    ((SmoothListbox)c).CurrentLoadedControls.ClearControls();

                                    ((UIMainLayer)c.Controls[0].Controls[0]).DisposeBase();

                                    _li.Parent = null;
                                    
                                    _li.Dispose();
                                }
                                else
                                {
                                    _li.RemoveMouseHandler((UIMainLayer)c.Controls[0].Controls[0]);
                                }

                                break;
                            }
                        }
                        ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls.Clear();
                        // Both the panel's child list and the container's LoadedControl record are
                        // emptied; a singleton left undisposed above is only unparented and can be
                        // attached again later.
                        ContainerLoader.Container[strCurrentActiveContainer].LoadedControl.ClearControls();
                        #endregion

                        // The popped page was kept alive when it was pushed, so it only needs its
                        // mouse handler, position and size back. It is sized to its own
                        // UIMainLayer rather than to the panel.
                        Control pc = m_HistoryStack.Pop();

                        // The popped page was finalized when first loaded, so no LoadFinalize is
                        // due for it.
                        blnRequireFinalizePaint = false;

                        ((SmoothListbox)pc).AddMouseHandler((UIMainLayer)pc.Controls[0].Controls[0]);

                        ((SmoothListbox)pc).Location = new Point(0, 0);
                        ((SmoothListbox)pc).Size = ((UIMainLayer)pc.Controls[0].Controls[0]).Size;

                        ((SmoothListbox)pc).Attach();

                        //to show border, if need.
                        if (ContainerLoader.Container[strCurrentActiveContainer].ShowBorder)
                            ((SmoothListbox)pc).BorderStyle = BorderStyle.FixedSingle;
                        else
                            ((SmoothListbox)pc).BorderStyle = BorderStyle.None;

                        ((frmMain)getMainApp()).AttachedObj(strCurrentActiveContainer, pc);
                        ((frmMain)getMainApp()).ShowLoadingPic(strCurrentActiveContainer);
                        ((AppBase)((SmoothListbox)pc).PluginClass).OnRecall_FromHistory(args);
                        // Recording the restored name lets a later LoadForm of the same form into
                        // this container take its shortcut path.
                        ContainerLoader.Container[strCurrentActiveContainer].CurrentLoadedForm = ((SmoothListbox)pc).Name;

                        if (strCurrentActiveContainer == ContainerLoader.Container.DefaultContainer)
                            DragDropController.Instance.Initalize(pc);
                    }
                    if (!_mbaseComponentLock)
                    {
                        BaseComponentLock = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs - OnBack() : " + ex.Message);
            }
        }
        /* The DeleteInstances function will un-load the page controls and remove the previous routine */
        public static void DeleteInstances(Control objControl)
        {
            // Tears one page down in the order LoadForm uses for non-singleton pages: detach,
            // remove the base layer item, OnDispose, dispose and clear the loaded controls,
            // dispose the base layer, unparent and dispose. It checks neither the singleton flag
            // nor remoting, and any failure is only logged.
            try
            {
                ((SmoothListbox)objControl).Detach();

                SmoothListbox _li = (SmoothListbox)objControl;
                _li.RemoveItem((UIMainLayer)objControl.Controls[0].Controls[0]);

                #region Dispose All its preivous controls
                ((AppBase)_li.PluginClass).OnDispose();

                ((SmoothListbox)objControl).CurrentLoadedControls.DisposeControls();
                ((SmoothListbox)objControl).CurrentLoadedControls.ClearControls();

                ((UIMainLayer)objControl.Controls[0].Controls[0]).DisposeBase();

                _li.Parent = null;

                _li.Dispose();
                #endregion
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs CoreForm.DeleteInstances : " + ex.Message);                
            }

        }
        /* The CreateInstances function will reload a page with controls load inside */
        public static Control CreateInstances(string Form)
        {
            // Builds a page that is placed in no container. The plugin class is created and OnLoad
            // runs. FinalizePaint then finishes the page at once, because this method sets both
            // the flag and the waiting form name. Returns null when any step throws.
            try
            {
                Control c = AppLoader.Apps[Form].Controls.LoadBegin();

                blnRequireFinalizePaint = true;

                ((SmoothListbox)c).Name = Form;
                ((SmoothListbox)c).FormName = Form;
                ((SmoothListbox)c).CreatePluginClass(Form);
                ((SmoothListbox)c).BorderStyle = BorderStyle.None;
                ((AppBase)((SmoothListbox)c).PluginClass).OnLoad();

                strWaitFinalizeForm = Form;

                FinalizePaint();

                return c;
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs CoreForm.CreateInstances : " + ex.Message);
                return null;
            }
        }
        /* The DetachInstance function will un-bind / hold the object in the certain way*/
        public static void DetachInstance(Control objControl)
        {
        }
        /* The AttachInstance function bind the object for display */
        public static void AttachInstance(Control objControl)
        {
        }
        /// <summary>
        /// Detaches and disposes the first SmoothListbox in the container, whatever its singleton
        /// flag, in two passes. Detach and OnDispose are skipped while a remoting form runs. The
        /// container's CurrentLoadedForm record is left unchanged.
        /// </summary>
        public static void ClearForm(string Container)
        {
            foreach (Control c in ((frmMain)getMainApp()).GetContainer(Container).Controls)
            {
                if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                {
                    if (RemoteControllerLoader.IsRemotingForm == false)
                        ((SmoothListbox)c).Detach();
                    break;
                }
            }

            foreach (Control c in ((frmMain)getMainApp()).GetContainer(Container).Controls)
            {
                if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                {
                    SmoothListbox _li = (SmoothListbox)c;
                    _li.RemoveItem((UIMainLayer)c.Controls[0].Controls[0]);

                    if (RemoteControllerLoader.IsRemotingForm == false)
                        ((AppBase)_li.PluginClass).OnDispose();

                    ((SmoothListbox)c).CurrentLoadedControls.DisposeControls();
                    ((SmoothListbox)c).CurrentLoadedControls.ClearControls();
                    ((UIMainLayer)c.Controls[0].Controls[0]).DisposeBase();

                    _li.Parent = null;
                    _li.Dispose();

                    break;
                }
            }
        }
        /* The Completion of either load screen by calling FinalizePaint() */
        public static void FinalizePaint()
        {
            // Runs LoadFinalize for the form recorded by the last load only while the finalize
            // flag is set, and empties the recorded name on every call. LoadForm records the name
            // but does not call this, so callers finish a newly built page by calling it after the
            // load.
            try
            {
                if (blnRequireFinalizePaint && strWaitFinalizeForm != string.Empty)
                    AppLoader.Apps[strWaitFinalizeForm].Controls.LoadFinalize();

                strWaitFinalizeForm = string.Empty;
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs - FinalizePaint() : " + ex.Message);
            }
        }
        /* The LoadForm function enables the new controls to fill into a screen, and clear the previous routine control from the screen */
        public static void LoadForm(string strFormName, params object[] objParams)
        {
            // Loads into the default container, saving the current page in history and showing the
            // loading dialog.
            LoadForm(ContainerLoader.Container.DefaultContainer, strFormName, true, objParams);
        }
        /// <summary>
        /// Same as above with no parameters, so the page's OnDataFromPreviousForm receives null.
        /// </summary>
        public static void LoadForm(string strFormName)
        {
            LoadForm(ContainerLoader.Container.DefaultContainer, strFormName, true, null);
        }
        /// <summary>
        /// ShowMessage controls the loading dialog; SaveCurrentPage is passed as true.
        /// </summary>
        public static void LoadForm(string ContainerName, string strFormName, bool ShowMessage, params object[] objParams)
        {
            LoadForm(ContainerName, strFormName, true, ShowMessage, objParams);
        }
        public static void LoadForm(string ContainerName, string strFormName, bool ShowMessage)
        {
            LoadForm(ContainerName, strFormName, true, ShowMessage, null);
        }
        /// <summary>
        /// The string NOPLUGIN tells the ref overload that the caller wants no plugin class back;
        /// the overload leaves PluginClass unchanged while it holds this value.
        /// </summary>
        public static void LoadForm(string ContainerName, string strFormName, bool SaveCurrentPage, bool ShowMessage, params object[] objParams)
        {
            object PluginClass = "NOPLUGIN";
            LoadForm(ContainerName, strFormName, SaveCurrentPage, ShowMessage, ref PluginClass, objParams);
        }
        /// <summary>
        /// Shows a loading dialog if needed and returns early for an empty name or for the form
        /// already in the active container. Otherwise it saves or disposes the target container's
        /// page and sizes the panel from the form's UIMainLayerProperties. It then builds,
        /// reattaches or reuses the page and raises its load callbacks. PluginClass receives the
        /// page's plugin only when the caller passed a non-null value other than NOPLUGIN: passing
        /// new object() returns the plugin, while null stays null.
        /// </summary>
        public static void LoadForm(string ContainerName, string strFormName, bool SaveCurrentPage, bool ShowMessage, ref object PluginClass, params object[] objParams)
        {
            // Held for the whole load; every exit below lowers it unless _mbaseComponentLock
            // records an outside lock.
            BaseComponentLock = true;

            // The remote side is told of the load as container:form before anything changes, and
            // only while it is connected and asks for changes.
            if (RemoteAccessLoader.remote.isConnected && RemoteAccessLoader.remote.ResponseChanges)
            {
                RemoteAccessLoader.remote.EventTrigger(Agilent.Instrumentation.Framework.Core.Remote.TriggerType.FormEvent, ContainerName + ":" + strFormName);                
            }

            try
            {
                #region show Dialog while loading
                // The loading dialog shows for a non-singleton form or for a singleton not yet in
                // _SingletonCols, both only when ShowMessage is set; failing those, it shows while
                // remoting. It is centred on the primary screen: on 800 x 480 with a 200 x 100
                // dialog, top is 240 - 50 = 190 and left is 400 - 100 = 300. An empty
                // loadingDialog name turns it off.
                if (AppLoader.Apps[strFormName].SingletonForm == false && ShowMessage)
                {
                    if (CoreSetting.loadingDialog.name != "")
                    {
                        int height = ContainerLoader.Container[CoreSetting.loadingDialog.name].Height;
                        int width = ContainerLoader.Container[CoreSetting.loadingDialog.name].Width;
                        int top = Screen.PrimaryScreen.Bounds.Height / 2 - height / 2;
                        int left = Screen.PrimaryScreen.Bounds.Width / 2 - width / 2;

                        ShowContainer(CoreSetting.loadingDialog.name, true, new Point(left, top));
                    }
                }
                else if (AppLoader.Apps[strFormName].SingletonForm == true && !_SingletonCols.ContainsObject(strFormName) && ShowMessage)
                {
                    if (CoreSetting.loadingDialog.name != "")
                    {
                        int height = ContainerLoader.Container[CoreSetting.loadingDialog.name].Height;
                        int width = ContainerLoader.Container[CoreSetting.loadingDialog.name].Width;
                        int top = Screen.PrimaryScreen.Bounds.Height / 2 - height / 2;
                        int left = Screen.PrimaryScreen.Bounds.Width / 2 - width / 2;

                        ShowContainer(CoreSetting.loadingDialog.name, true, new Point(left, top));
                    }
                }
                else if (RemoteControllerLoader.IsRemotingForm)
                {
                    if (CoreSetting.loadingDialog.name != "")
                    {
                        int height = ContainerLoader.Container[CoreSetting.loadingDialog.name].Height;
                        int width = ContainerLoader.Container[CoreSetting.loadingDialog.name].Width;
                        int top = Screen.PrimaryScreen.Bounds.Height / 2 - height / 2;
                        int left = Screen.PrimaryScreen.Bounds.Width / 2 - width / 2;

                        ShowContainer(CoreSetting.loadingDialog.name, true, new Point(left, top));
                    }
                }
                #endregion

                // An empty form name only releases the lock; no container or page changes.
                if (strFormName == String.Empty)
                {
                    if (!_mbaseComponentLock)
                    {
                        BaseComponentLock = false;
                    }
                    return;
                }
                else
                {
                    if (strCurrentActiveContainer == ContainerName)
                    {
                        // Loading the form that already fills the active container rebuilds
                        // nothing; only the first page's OnDataFromPreviousForm receives the new
                        // parameters.
                        if (ContainerLoader.Container[ContainerName].CurrentLoadedForm == strFormName)
                        {
                            //show following event : OnDataFromPreviousForm()
                            foreach (Control c in ((frmMain)getMainApp()).GetContainer(ContainerName).Controls)
                            {
                                if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                                {
                                    SmoothListbox li = (SmoothListbox)c;
                                    ((AppBase)li.PluginClass).OnDataFromPreviousForm(objParams);
                                    break;
                                }
                            }

                            if (!_mbaseComponentLock)
                            {
                                BaseComponentLock = false;
                            }
                            return;
                        }
                    }

                    // When ShowKeyboard or ShowKeypad calls in, its sliding flag makes both of
                    // these return at once, so the panel being loaded is not hidden again.
                    HideKeyboard();
                    HideKeypad();

                    // On the very first load, the requested container becomes the reference for
                    // the IsSave check below.
                    if (strCurrentActiveContainer == String.Empty)
                        strCurrentActiveContainer = ContainerName;

                    // saveContainerName changes only when both the target and the container being
                    // left have IsSave set; leaving a non-saved container keeps the older name.
                    if (ContainerLoader.Container[ContainerName].IsSave)
                    {
                        if (ContainerLoader.Container[strCurrentActiveContainer].IsSave)
                        {
                            saveContainerName = strCurrentActiveContainer;
                        }
                    }

                    // From here on the target container is active, and every step works on the
                    // page it currently holds.
                    strCurrentActiveContainer = ContainerName;

                    // Every page in the target container gets OnLeavePage. Singleton pages also
                    // drop their background images while they stay in memory until reloaded.
                    foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
                    {
                        if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                        {
                            SmoothListbox li = (SmoothListbox)c;
                            ((AppBase)li.PluginClass).OnLeavePage();

                            if (AppLoader.Apps[li.Name].SingletonForm)
                            {
                                ((UIMainLayer)li.Controls[0].Controls[0]).DisposeBackgroundImage();
                                li.CurrentLoadedControls.DisposeUILayerBackground();
                            }
                        }
                    }

                    #region store the history stack & dispose all the current controls
                    CurrentControlType = ControlType.Form;

                    ControlBitMap.DrawActual = false;

                    // Only the first page is detached, and not while a remoting form runs.
                    foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
                    {
                        if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                        {
                            if (RemoteControllerLoader.IsRemotingForm == false)
                                ((SmoothListbox)c).Detach();
                            break;
                        }
                    }

                    // un-initialize the control and let it know which control held by the drag drop
                    if (strCurrentActiveContainer == ContainerLoader.Container.DefaultContainer)
                        DragDropController.Instance.UnInitialize();

                    // only save for default conatiner for now.
                    if (SaveCurrentPage && CoreSetting.HistoryStack.Enable &&
                        strCurrentActiveContainer == ContainerLoader.Container.DefaultContainer &&
                        ContainerLoader.Container[strCurrentActiveContainer].CurrentLoadedForm != "" &&
                        !RemoteControllerLoader.IsRemotingForm)
                    {
                        // save the current task in the stack
                        foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
                        {
                            // Reached only for the default container, when the caller and the
                            // settings allow history, a form is loaded there and no remoting form
                            // runs. Pushed pages keep their plugin class and loaded controls and
                            // lose only the mouse handler, so OnBack can reattach them unchanged.
                            if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                            {
                                SmoothListbox _li = (SmoothListbox)c;
                                _li.RemoveMouseHandler((UIMainLayer)c.Controls[0].Controls[0]);
                                ((AppBase)_li.PluginClass).OnSavePage();
                                m_HistoryStack.Push(_li);
                            }
                        }
                    }
                    else
                    {
                        foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
                        {
                            if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                            {
                                SmoothListbox _li = (SmoothListbox)c;

                                // Same rule as in OnBack: singleton pages survive with only their
                                // mouse handler removed, unless a remoting form runs.
                                if (AppLoader.Apps[_li.Name].SingletonForm == false || RemoteControllerLoader.IsRemotingForm)
                                {
                                    _li.RemoveItem((UIMainLayer)c.Controls[0].Controls[0]);

                                    if (!RemoteControllerLoader.IsRemotingForm)
                                        ((AppBase)_li.PluginClass).OnDispose();

                                    ((SmoothListbox)c).CurrentLoadedControls.DisposeControls();
                                    ((SmoothListbox)c).CurrentLoadedControls.ClearControls();

                                    ((UIMainLayer)c.Controls[0].Controls[0]).DisposeBase();

                                    _li.Parent = null;

                                    _li.Dispose();
                                }
                                else
                                {
                                    _li.RemoveMouseHandler((UIMainLayer)c.Controls[0].Controls[0]);
                                }

                                break;
                            }
                        }
                    }

                    ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls.Clear();
                    #endregion

                    #region reset other events and positions
                    // The first UIMainLayerProperties among the form's definitions sets the
                    // panel's location and size before the page is built, so new pages can take
                    // the panel's size. First throws when there is none, which lands in the catch
                    // below and abandons the load.
                    UIMainLayerProperties prop = AppLoader.Apps[strFormName].Controls.OfType<UIMainLayerProperties>().First();
                    ContainerLoader.Container[CurrentActiveContainer].AssociatedPanel.Location = prop.Location;
                    ContainerLoader.Container[CurrentActiveContainer].AssociatedPanel.Size = prop.Size;
                    #endregion

                    Control loadedControl = null;

                    #region instance the loaded function and raise execute OnLoad event.
                    // Three cases follow: a singleton built for the first time, a cached singleton
                    // reattached, and an ordinary page built anew on every load. Remoting forms
                    // always take the ordinary path.
                    if (AppLoader.Apps[strFormName].SingletonForm && !RemoteControllerLoader.IsRemotingForm)
                    {
                        if (!_SingletonCols.ContainsObject(strFormName))
                        {
                            // A new singleton is built like an ordinary page and stored in
                            // _SingletonCols after OnLoad, so later loads reuse the same instance.
                            blnRequireFinalizePaint = true;

                            Control c = AppLoader.Apps[strFormName].Controls.LoadBegin();

                            ((SmoothListbox)c).Name = strFormName;
                            ((SmoothListbox)c).FormName = strFormName;
                            if (!RemoteControllerLoader.IsRemotingForm)
                                ((SmoothListbox)c).CreatePluginClass(strFormName);

                            if ((PluginClass != null) && (PluginClass.ToString() != "NOPLUGIN"))
                            {
                                PluginClass = ((SmoothListbox)c).PluginClass;
                            }

                            ((SmoothListbox)c).Bounds = new Rectangle(0, 0,
                                                                        ContainerLoader.Container[CurrentActiveContainer].AssociatedPanel.Width,
                                                                        ContainerLoader.Container[CurrentActiveContainer].AssociatedPanel.Height); //we create the size dynamically depended on the container
                            
                            //to show border, if need.
                            if (ContainerLoader.Container[strCurrentActiveContainer].ShowBorder)
                                ((SmoothListbox)c).BorderStyle = BorderStyle.FixedSingle;
                            else
                                ((SmoothListbox)c).BorderStyle = BorderStyle.None;

                            ((SmoothListbox)c).Parent = ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer);

                            if (!RemoteControllerLoader.IsRemotingForm)
                                ((AppBase)((SmoothListbox)c).PluginClass).OnLoad();

                            strWaitFinalizeForm = strFormName;

                            _SingletonCols.Add(c);

                            ((frmMain)getMainApp()).ShowLoadingPic(ContainerName);

                            ((UIMainLayer)c.Controls[0].Controls[0]).Controls[0].Focus(); // reset the focus when finalize paint is success, will be reset by lostfocus trigger.

                            // Every path gives OnDataFromPreviousForm the caller's parameters, or
                            // null when there are none, after OnLoad or OnSingletonReload. A page
                            // can therefore rely on its load callback having run first.
                            if (!RemoteControllerLoader.IsRemotingForm)
                                if (objParams != null)
                                    ((AppBase)((SmoothListbox)c).PluginClass).OnDataFromPreviousForm(objParams);
                                else
                                    ((AppBase)((SmoothListbox)c).PluginClass).OnDataFromPreviousForm(null);

                            loadedControl = c;
                        }
                        else
                        {
                            // no finalize paint for singleton object
                            blnRequireFinalizePaint = false;

                            //We got the form and attach the control to the work space
                            Control c = _SingletonCols[strFormName];

                            //Handle the mouse of this conatiner
                            ((SmoothListbox)c).AddMouseHandler((UIMainLayer)c.Controls[0].Controls[0]);

                            ((SmoothListbox)c).Location = new Point(0, 0);
                            ((SmoothListbox)c).Size = ((UIMainLayer)c.Controls[0].Controls[0]).Size;

                            // A cached singleton is sized to its own UIMainLayer instead of the
                            // panel and gets OnSingletonReload in place of OnLoad. Its finalize
                            // flag stays cleared because it was finalized on its first load.
                            if (!RemoteControllerLoader.IsRemotingForm)
                                ((SmoothListbox)c).Attach();

                            if ((PluginClass != null) && (PluginClass.ToString() != "NOPLUGIN"))
                            {
                                PluginClass = ((SmoothListbox)c).PluginClass;
                            }
                            
                            //to show border, if need.
                            if (ContainerLoader.Container[strCurrentActiveContainer].ShowBorder)
                                ((SmoothListbox)c).BorderStyle = BorderStyle.FixedSingle;
                            else
                                ((SmoothListbox)c).BorderStyle = BorderStyle.None;

                            ((frmMain)getMainApp()).AttachedObj(strCurrentActiveContainer, c);

                            if (!RemoteControllerLoader.IsRemotingForm)
                                ((AppBase)((SmoothListbox)c).PluginClass).OnSingletonReload();

                            ((frmMain)getMainApp()).ShowLoadingPic(ContainerName);

                            ((UIMainLayer)c.Controls[0].Controls[0]).Controls[0].Focus(); // reset the focus when attempt to load a form, will be reset by lostfocus trigger.

                            if (!RemoteControllerLoader.IsRemotingForm)
                                if (objParams != null)
                                    ((AppBase)((SmoothListbox)c).PluginClass).OnDataFromPreviousForm(objParams);
                                else
                                    ((AppBase)((SmoothListbox)c).PluginClass).OnDataFromPreviousForm(null);

                            loadedControl = c;
                        }
                    }
                    else
                    {
                        // Ordinary pages are rebuilt from the form definition on every load and
                        // still need FinalizePaint afterwards.
                        Control c = AppLoader.Apps[strFormName].Controls.LoadBegin();

                        blnRequireFinalizePaint = true;

                        ((SmoothListbox)c).Name = strFormName;
                        ((SmoothListbox)c).FormName = strFormName;

                        if (!RemoteControllerLoader.IsRemotingForm)
                            ((SmoothListbox)c).CreatePluginClass(strFormName);

                        if ((PluginClass != null) && (PluginClass.ToString() != "NOPLUGIN"))
                        {
                            PluginClass = ((SmoothListbox)c).PluginClass;
                        }

                        ((SmoothListbox)c).Bounds = new Rectangle(0, 0,
                                                                    ContainerLoader.Container[CurrentActiveContainer].AssociatedPanel.Width,
                                                                    ContainerLoader.Container[CurrentActiveContainer].AssociatedPanel.Height);
                        //to show border, if need.
                        if (ContainerLoader.Container[strCurrentActiveContainer].ShowBorder)
                            ((SmoothListbox)c).BorderStyle = BorderStyle.FixedSingle;
                        else
                            ((SmoothListbox)c).BorderStyle = BorderStyle.None;

                        ((SmoothListbox)c).Parent = ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer);

                        if (!RemoteControllerLoader.IsRemotingForm)
                            ((AppBase)((SmoothListbox)c).PluginClass).OnLoad();

                        strWaitFinalizeForm = strFormName;

                        ((frmMain)getMainApp()).ShowLoadingPic(ContainerName);

                        ((UIMainLayer)c.Controls[0].Controls[0]).Controls[0].Focus(); // reset the focus when load finalize, will be reset by lostfocus trigger.
                        if (!RemoteControllerLoader.IsRemotingForm)
                            if (objParams != null)
                                ((AppBase)((SmoothListbox)c).PluginClass).OnDataFromPreviousForm(objParams);
                            else
                                ((AppBase)((SmoothListbox)c).PluginClass).OnDataFromPreviousForm(null);

                        loadedControl = c;
                    }  
                    #endregion

                    // Drag and drop is bound only to the default container's page, matching the
                    // UnInitialize call earlier in the method.
                    if (strCurrentActiveContainer == ContainerLoader.Container.DefaultContainer)
                        DragDropController.Instance.Initalize(loadedControl);

                    // Closes any message window opened through LoadMessage.
                    CloseMessage();

                    if (!_mbaseComponentLock)
                    {
                        BaseComponentLock = false;
                    }

                    // Recorded last, so the same-form shortcut at the top of the method applies
                    // only to loads that completed.
                    ContainerLoader.Container[strCurrentActiveContainer].CurrentLoadedForm = strFormName;
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere releases the lock but leaves strCurrentActiveContainer set to
                // the target container.
                if (!_mbaseComponentLock)
                {
                    BaseComponentLock = false;
                }
                HandleException.Process("CoreForm.cs CoreForm.LoadForm : " + ex.Message);
            }
        }
        /// <summary>
        /// Loads the keyboard form into KEYBOARD_CONTAINER and slides its panel up from the screen
        /// bottom in RenderPixel steps. When the focused control would be covered, its container
        /// slides up too. Nothing happens while the keyboard is disabled, already shown, or any
        /// slide is running.
        /// </summary>
        public static void ShowKeyboard(Control ctrl, string KeyboardForm)
        {
            if (CoreSetting.SoftKeyboard.Keyboard.Enable == false || KeyboardShowed == true || KeyboardSliding == true || KeypadSliding == true)
                return;

            try
            {
                // This also sets _mbaseComponentLock, so the nested LoadForm leaves the lock
                // raised until it is released at the end.
                LockBaseComponent = true;
                // The nested LoadForm makes KEYBOARD_CONTAINER active; HideKeyboard restores this
                // name.
                ContainerBeforeKeyboardPop = strCurrentActiveContainer;
                KeyboardSliding = true;

                // The keypad must leave first. KeyboardSliding is cleared for the call, so that
                // HideKeypad does not return at once.
                if (KeypadShowed)
                {
                    Application.DoEvents();
                    KeyboardSliding = false;
                    HideKeypad();
                    KeyboardSliding = true;
                }

                KeyboardShowEvent.Set(); // stop HideKeyboard()

                Rectangle rec = Rectangle.Empty;
                // Without a control the rectangle is empty, so the padded bottom is just the
                // padding, and the default container is the one that may move.
                if (ctrl == null)
                {
                    rec = Rectangle.Empty;
                    ctrlContainerName = ContainerLoader.Container.DefaultContainer;
                }
                else
                {
                    // The control's client area in screen coordinates, and the container found by
                    // walking up its parents.
                    rec = ctrl.RectangleToScreen(ctrl.ClientRectangle);
                    ctrlContainerName = getCurrentAttachedContainer(ctrl);
                }

                // ShowMessage false suppresses the loading dialog, and no history is saved because
                // the keyboard container is not the default one.
                if (!String.IsNullOrEmpty(KeyboardForm))
                    LoadForm(KEYBOARD_CONTAINER, KeyboardForm, false);
                else
                    LoadForm(KEYBOARD_CONTAINER, CoreSetting.SoftKeyboard.Keyboard.DefaultForm, false);

                Panel kbPanel = ContainerLoader.Container[KEYBOARD_CONTAINER].AssociatedPanel;

                Panel panel = ContainerLoader.Container[ctrlContainerName].AssociatedPanel;

                m_previousContainerTop = panel.Top; // record previous location

                kbPanel.BringToFront();

                // Example: a screen bottom of 480 and a keyboard height of 200 give a keyboard top
                // of 280; a control whose bottom is 400 gives a padded bottom of 420.
                int keyboardTopReference = Screen.PrimaryScreen.Bounds.Bottom - kbPanel.Size.Height; // virtual keyboard position
                int panelBottomReference = rec.Bottom + KeyboardPadding;

                // focus control will be hidden by keyboard
                if (panelBottomReference > Screen.PrimaryScreen.Bounds.Bottom) 
                    panelBottomReference = panel.Bottom; // when focus control is not at the bottom of screen

                // 420 + 200 = 620 exceeds 480, so the control would sit under the keyboard and its
                // container must move as well.
                if (panelBottomReference + kbPanel.Size.Height > Screen.PrimaryScreen.Bounds.Bottom)
                {
                    if (kbPanel.Top != keyboardTopReference)
                    {
                        // Starting at 480, the keyboard steps to 448, 416, 384, 352, 320 and 288,
                        // and stops once within 32 of 280. The container moves up by the same
                        // steps while the padded bottom is more than 32 below the keyboard top.
                        while (kbPanel.Top - keyboardTopReference > RenderPixel)
                        {
                            kbPanel.Top -= RenderPixel;
                            if (panelBottomReference - kbPanel.Top > RenderPixel)
                            {
                                panel.Top -= RenderPixel;
                            }
                            Application.DoEvents();
                        }

                        // final adjustment of the location
                        kbPanel.Top = keyboardTopReference;
                        // With the container at top 0 this gives 280 - 420 = -140, lifting the
                        // padded bottom from 420 to the keyboard top at 280.
                        panel.Top = kbPanel.Top - panelBottomReference;
                        Application.DoEvents();
                    }
                    else
                    {
                        // The keyboard is already in place, so only the container steps, in either
                        // direction, until the padded bottom is within 32 of the keyboard top; the
                        // same final formula then snaps it.
                        int panelRefBottom;
                        panelRefBottom = rec.Bottom + KeyboardPadding;

                        //arrange the panel to the original location
                        while (panelRefBottom - keyboardTopReference > RenderPixel)
                        {
                            panel.Top -= RenderPixel;
                            panelRefBottom -= RenderPixel;
                            Application.DoEvents();
                        }
                        while (panelRefBottom - keyboardTopReference < -RenderPixel)
                        {
                            panel.Top += RenderPixel;
                            panelRefBottom += RenderPixel;
                            Application.DoEvents();
                        }

                        // final adjustment of the location
                        panel.Top = kbPanel.Top - panelBottomReference;
                        Application.DoEvents();
                    }
                }
                else
                {
                    // The control stays visible above the keyboard, so only the keyboard panel
                    // slides.
                    while (kbPanel.Top - keyboardTopReference > RenderPixel)
                    {
                        kbPanel.Top -= RenderPixel;
                        Application.DoEvents();
                    }

                    // final adjustment of the location
                    kbPanel.Top = keyboardTopReference;
                    Application.DoEvents();
                }

                // Cleared here on success, and in the catch block after an exception.
                KeyboardShowEvent.Reset();
                KeyboardShowed = true;
                KeyboardSliding = false;
                // EnableOnScreenKeyboard(false) writes 1 to the registry value while the soft
                // keyboard is up; HideKeyboard writes 0 again.
                EnableOnScreenKeyboard(false);
                LockBaseComponent = false;
            }
            catch (Exception ex)
            {
                KeyboardShowEvent.Reset();
                KeyboardSliding = false;
                LockBaseComponent = false;
                HandleException.Process("CoreForm.cs - ShowKeyboard(Rectangle, string) : " + ex.Message);
            }
        }
        /// <summary>
        /// Slides the keyboard back below the screen and returns its container to the recorded top.
        /// It returns at once when the keyboard is disabled, not shown, or a slide is running. It
        /// also returns when ShowKeyboard sets KeyboardShowEvent within 100 ms.
        /// </summary>
        public static void HideKeyboard()
        {
            if (CoreSetting.SoftKeyboard.Keyboard.Enable == false || KeyboardShowed == false || KeyboardSliding == true || KeypadSliding == true)
                return;

            try
            {
                LockBaseComponent = true;
                KeyboardSliding = true;

                if (KeyboardShowEvent.WaitOne(100, false))
                    return; // there is a pending show keyboard event, the delay is 100ms

                Panel kbPanel = ContainerLoader.Container[KEYBOARD_CONTAINER].AssociatedPanel;
                Panel panel = ContainerLoader.Container[ctrlContainerName].AssociatedPanel;

                int keyboardReference = Screen.PrimaryScreen.Bounds.Bottom;
                // Steps down by 32 until within 32 of the screen bottom, then snaps; the moved
                // container goes back in one step rather than animating.
                while (kbPanel.Top - keyboardReference < -RenderPixel)
                {
                    kbPanel.Top += RenderPixel;
                    Application.DoEvents();
                }

                // final adjustment of the location
                kbPanel.Top = keyboardReference;
                panel.Top = m_previousContainerTop;
                Application.DoEvents();

                // The first loaded control whose type is named UISoftKeyboard gets its int
                // ShiftLevel property set to 0 through reflection. If that type has no such
                // property, GetProperty yields null and the SetValue call throws into the catch.
                foreach (UIBase ctrl in ((SmoothListbox)kbPanel.Controls[0]).CurrentLoadedControls)
                {
                    Type type = ctrl.GetType();
                    if (type.Name == "UISoftKeyboard")
                    {
                        PropertyInfo prop = type.GetProperty("ShiftLevel", typeof(int));
                        prop.SetValue(ctrl, 0, null);
                        break;
                    }
                }

                KeyboardHideEvent.Set();
                KeyboardShowed = false;
                KeyboardSliding = false;

                // Makes the container that was active before ShowKeyboard active again, since the
                // nested LoadForm had switched it.
                strCurrentActiveContainer = ContainerBeforeKeyboardPop;
                EnableOnScreenKeyboard(true);
                LockBaseComponent = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs - HideKeyboard() : " + ex.Message);
            }
        }
        /// <summary>
        /// Keypad counterpart of ShowKeyboard: the keypad slides in from the right edge, and the
        /// focused control's container slides left when the keypad would cover it. An open keyboard
        /// is hidden first, with KeypadSliding briefly cleared so that HideKeyboard does not return
        /// at once.
        /// </summary>
        public static void ShowKeypad(Control ctrl, string KeypadForm)
        {
            if (CoreSetting.SoftKeyboard.Keypad.Enable == false || KeypadShowed == true || KeyboardSliding == true || KeypadSliding == true)
                return;

            try
            {
                LockBaseComponent = true;
                KeypadSliding = true;

                if (KeyboardShowed)
                {
                    Application.DoEvents();
                    KeypadSliding = false;
                    HideKeyboard();
                    KeypadSliding = true;
                }

                KeypadShowEvent.Set(); // stop HideKeypad()

                Rectangle rec = Rectangle.Empty;
                if (ctrl == null)
                {
                    rec = Rectangle.Empty;
                    ctrlContainerName = ContainerLoader.Container.DefaultContainer;
                }
                else
                {
                    rec = ctrl.RectangleToScreen(ctrl.ClientRectangle);
                    ctrlContainerName = getCurrentAttachedContainer(ctrl);
                }

                if (!String.IsNullOrEmpty(KeypadForm))
                    LoadForm(KEYPAD_CONTAINER, KeypadForm, false);
                else
                    LoadForm(KEYPAD_CONTAINER, CoreSetting.SoftKeyboard.Keypad.DefaultForm, false);

                Panel kbPanel = ContainerLoader.Container[KEYPAD_CONTAINER].AssociatedPanel;

                Panel panel = ContainerLoader.Container[ctrlContainerName].AssociatedPanel;

                kbPanel.BringToFront();

                // Example: a screen right edge of 800 and a keypad width of 150 give a keypad left
                // of 650. A control ending at x 700, in a container ending at 800, gives 700 + 20
                // + 0 = 720. The last term adds any gap between the container's right edge and the
                // screen edge.
                int keypadLeftReference = Screen.PrimaryScreen.Bounds.Right - kbPanel.Size.Width;
                int panelRightReference = rec.Right + KeyboardPadding + (Screen.PrimaryScreen.Bounds.Right - panel.Right);

                // 720 + 150 = 870 exceeds 800, so the container must move left as well.
                if (panelRightReference + kbPanel.Size.Width > Screen.PrimaryScreen.Bounds.Right)
                {
                    if (kbPanel.Left != keypadLeftReference)
                    {
                        while (kbPanel.Left - keypadLeftReference > RenderPixel)
                        {
                            kbPanel.Left -= RenderPixel;
                            if (panelRightReference - kbPanel.Left > RenderPixel)
                            {
                                panel.Left -= RenderPixel;
                            }
                            Application.DoEvents();
                        }

                        // final adjustment of the location
                        kbPanel.Left = keypadLeftReference;
                        // With the container at left 0 this gives 650 - 720 = -70, moving the
                        // padded right edge from 720 to the keypad's left edge at 650.
                        panel.Left = kbPanel.Left - panelRightReference;
                        Application.DoEvents();
                    }
                    else
                    {
                        int panelRefRight;
                        panelRefRight = rec.Right + KeyboardPadding;

                        //arrange the panel to the original location
                        while (panelRefRight - keypadLeftReference > RenderPixel)
                        {
                            panel.Left -= RenderPixel;
                            panelRefRight -= RenderPixel;
                            Application.DoEvents();
                        }
                        while (panelRefRight - keypadLeftReference < -RenderPixel)
                        {
                            panel.Left += RenderPixel;
                            panelRefRight += RenderPixel;
                            Application.DoEvents();
                        }

                        // final adjustment of the location
                        panel.Left = kbPanel.Left - panelRightReference;
                        Application.DoEvents();
                    }
                }
                else
                {
                    while (kbPanel.Left - keypadLeftReference > RenderPixel)
                    {
                        kbPanel.Left -= RenderPixel;
                        Application.DoEvents();
                    }

                    // final adjustment of the location
                    kbPanel.Left = keypadLeftReference;
                    Application.DoEvents();
                }

                KeypadShowEvent.Reset();
                KeypadShowed = true;
                KeypadSliding = false;
                EnableOnScreenKeyboard(false);
                LockBaseComponent = false;
            }
            catch (Exception ex)
            {
                KeypadShowEvent.Reset();
                KeypadSliding = false;
                LockBaseComponent = false;
                HandleException.Process("CoreForm.cs - ShowKeypad(Rectangle, string) : " + ex.Message);
            }
        }
        /// <summary>
        /// Slides the keypad back past the right screen edge; the container follows while its right
        /// edge is more than 32 short of the screen edge. The container is then snapped so its
        /// right edge meets the screen edge: an 800-wide container on an 800-wide screen returns to
        /// left 0. The early returns match HideKeyboard's.
        /// </summary>
        public static void HideKeypad()
        {
            if (CoreSetting.SoftKeyboard.Keypad.Enable == false || KeypadShowed == false || KeyboardSliding == true || KeypadSliding == true)
                return;

            try
            {
                LockBaseComponent = true;
                KeypadSliding = true;

                if (KeypadShowEvent.WaitOne(100, false))
                    return; // there is a pending show keypad event, the delay is 100ms

                Panel kbPanel = ContainerLoader.Container[KEYPAD_CONTAINER].AssociatedPanel;
                Panel panel = ContainerLoader.Container[ctrlContainerName].AssociatedPanel;

                int keypadReference = Screen.PrimaryScreen.Bounds.Right;

                while (kbPanel.Left - keypadReference < -RenderPixel)
                {
                    kbPanel.Left += RenderPixel;
                    if (panel.Right - Screen.PrimaryScreen.Bounds.Right < -RenderPixel)
                    {
                        panel.Left += RenderPixel;
                    }
                    Application.DoEvents();
                }

                // final adjustment of the location
                kbPanel.Left = keypadReference;
                panel.Left = keypadReference - panel.Size.Width;
                Application.DoEvents();

                foreach (UIBase ctrl in ((SmoothListbox)kbPanel.Controls[0]).CurrentLoadedControls)
                {
                    Type type = ctrl.GetType();
                    if (type.Name == "UISoftKeyboard")
                    {
                        PropertyInfo prop = type.GetProperty("ShiftLevel", typeof(int));
                        prop.SetValue(ctrl, 0, null);
                        break;
                    }
                }

                KeypadHideEvent.Set();
                KeypadShowed = false;
                KeypadSliding = false;
                EnableOnScreenKeyboard(true);
                LockBaseComponent = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs - HideKeypad() : " + ex.Message);
            }
        }
        /// <summary>
        /// Finds the container hosting a control by climbing parents to the nearest SmoothListbox,
        /// repeating from there until one has isBaseContainer set. It returns the name of that
        /// list's parent. Any exception, such as reaching a control with no parent, yields an empty
        /// string.
        /// </summary>
        protected static string getCurrentAttachedContainer(Control objControl)
        {
            try
            {
                Control CurrentSource = null;

                while (true)
                {
                    while (objControl.Parent.GetType().FullName != typeof(SmoothListbox).FullName)
                    {
                        objControl = objControl.Parent;
                    }

                    objControl = objControl.Parent;

                    if (((SmoothListbox)objControl).isBaseContainer)
                    {
                        CurrentSource = objControl.Parent;
                        break;
                    }
                }

                return CurrentSource.Name;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Opens the key under the current user's registry hive for writing and stores Disabled as
        /// a DWORD: 1 when disabling, 0 when enabling. A missing key makes OpenSubKey return null,
        /// so the access throws and is only logged.
        /// </summary>
        public static void EnableOnScreenKeyboard(bool isEnabled)
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("ControlPanel\\Sip", true);
                int disabled = (int)rk.GetValue("Disabled", 0);

                if (isEnabled)
                    rk.SetValue("Disabled", 0, RegistryValueKind.DWord);
                else
                    rk.SetValue("Disabled", 1, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs - EnableOnScreenKeyboard() : " + ex.Message);
            }
        }

        #region Load Message Box
        public static void LoadMessage(string Message)
        {
            // A zero size keeps the message form's own size.
            LoadMessage(Message, new Size(0, 0));
        }
        /// <summary>
        /// Shows a centred, non-modal message window unless one is already open, in which case the
        /// call does nothing; on an 800 x 480 screen, a 300 x 100 window lands at (250, 190).
        /// Keyboard and keypad are hidden first, and messages are pumped so the window paints
        /// before the caller continues.
        /// </summary>
        public static void LoadMessage(string Message, Size Size)
        {
            try
            {
                HideKeyboard();
                HideKeypad();

                if (_msg == null)
                {
                    _msg = new frmMessage(Message);
                    if (Size.Width != 0 || Size.Height != 0)
                        _msg.Size = Size;
                    _msg.Location = new Point((Screen.PrimaryScreen.Bounds.Width - _msg.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - _msg.Height) / 2);
                    _msg.BringToFront();
                    _msg.Show();
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreForm.cs - LoadMessage (Message) : " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Passes null arguments, so the page's OnDataFromPreviousForm receives null.
        /// </summary>
        public static DialogResult LoadDialog(string strFormName)
        {
            return LoadDialog(strFormName, null);
        }
        public static DialogResult LoadDialog(string strFormName, params object[] args)
        {
            object PluginClass = "NOPLUGIN";
            return LoadDialog(strFormName, ref PluginClass, args);
        }
        /// <summary>
        /// Runs a page as a modal dialog while the message loop keeps running. It records the
        /// active container, loads the form into the dialog container, disables the other
        /// containers and shows the dialog. It then pumps messages in 100 ms waits until
        /// CloseDialog sets m_dialogBoxWaitEvent. The result is the DialogResult that
        /// CloseDialogBox stored on the form's app entry.
        /// </summary>
        public static DialogResult LoadDialog(string strFormName, ref object PluginClass, params object[] args)
        {
            ContainerBeforeDialogPop = strCurrentActiveContainer;

            // to load the dialog based on plugin definition, you won't bother for its layout definition.
            LoadForm(DEFAULT_DIALOG_CONTAINER, strFormName, true, false, ref PluginClass, args);

            // update the conatiner status
            ModalDialogSetting(true);

            CurrentLoadedDialog = "DialogBox";
            CurrentControlType = ControlType.Dialog;
            ContainerLoader.Container[DEFAULT_DIALOG_CONTAINER].AssociatedPanel.BringToFront();

            // ModalDialogSetting ran before DialogBoxShowed is set below, so it skipped the dialog
            // container itself; ShowContainer now gives the dialog page its mouse handler and
            // focus.
            ShowContainer(DEFAULT_DIALOG_CONTAINER, true);
            // Clears both the base lock and the remembered outside lock, so the dialog page takes
            // input while the wait loop runs.
            LockBaseComponent = false;
            DialogBoxShowed = true;

            while (!m_dialogBoxWaitEvent.WaitOne(100, false))
            {
                Application.DoEvents();
            }
            return AppLoader.Apps[strFormName].DialogResult;
        }

        /// <summary>
        /// Shows a message box modally, like LoadDialog, but in its own container so it can sit
        /// above an open dialog. An empty form name falls back to
        /// CoreSetting.MessageBox.DefaultForm.
        /// </summary>
        public static DialogResult LoadMessageBox(string messageBoxForm, params object[] args)
        {
            // A message box that is already active is cancelled and the counter raised. Example:
            // the first call read 0; the second call closes it, raises the count to 1 and resets
            // the event. The first call's loop then ends because 1 no longer equals 0.
            if (strCurrentActiveContainer == DEFAULT_MSGBOX_CONTAINER)
            {
                CloseDialog(DialogResult.Cancel);
                m_msgBoxCancelCount++;
            }
            int cancelCount = m_msgBoxCancelCount;

            ContainerBeforeMsgBoxPop = strCurrentActiveContainer;

            if(String.IsNullOrEmpty(messageBoxForm))
                messageBoxForm = CoreSetting.MessageBox.DefaultForm;

            // This overload passes ShowMessage false, so no loading dialog appears, and no history
            // is saved because the container is not the default one.
            LoadForm(DEFAULT_MSGBOX_CONTAINER, messageBoxForm, false, args);

            // update the conatiner status
            ModalDialogSetting(true);

            CurrentLoadedDialog = "MessageBox";
            CurrentControlType = ControlType.MsgBox;
            ContainerLoader.Container[DEFAULT_MSGBOX_CONTAINER].AssociatedPanel.BringToFront();

            ShowContainer(DEFAULT_MSGBOX_CONTAINER, true);
            LockBaseComponent = false;
            MsgBoxShowed = true;

            // Cleared so that a Set left over from the close above cannot end this call's wait at
            // once.
            m_msgBoxWaitEvent.Reset();

            while (cancelCount == m_msgBoxCancelCount && !m_msgBoxWaitEvent.WaitOne(100, false))
            {
                Application.DoEvents();
            }

            return AppLoader.Apps[messageBoxForm].DialogResult;
        }
        /// <summary>
        /// With enable true, every visible container other than the active one is disabled and
        /// every visible page loses its mouse handler. With false, every container is enabled and
        /// visible pages get the handler back. Keyboard, keypad, dialog and message box containers
        /// are skipped while their shown flag is false.
        /// </summary>
        public static void ModalDialogSetting(bool enable)
        {
            try
            {
                foreach (ContainerBase appBase in ContainerLoader.Container)
                {
                    if (!enable)
                        appBase.Enable = true;

                    if (appBase.Visible)
                    {
                        if ((appBase.ContainerName == KEYBOARD_CONTAINER && KeyboardShowed == false) ||
                            (appBase.ContainerName == KEYPAD_CONTAINER && KeypadShowed == false) ||
                            (appBase.ContainerName == DEFAULT_DIALOG_CONTAINER && DialogBoxShowed == false) ||
                            (appBase.ContainerName == DEFAULT_MSGBOX_CONTAINER && MsgBoxShowed == false))
                            continue;

                        // The base layer's handler only scrolls; the panel is disabled too so its
                        // buttons, which raise Click themselves, take no input behind the modal.
                        if (enable && appBase.ContainerName != strCurrentActiveContainer)
                            appBase.Enable = false;

                        foreach (Control c in ((frmMain)getMainApp()).GetContainer(appBase.ContainerName).Controls)
                        {
                            if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                            {
                                SmoothListbox _li = (SmoothListbox)c;

                                if (enable)
                                    _li.RemoveMouseHandler((UIMainLayer)c.Controls[0].Controls[0]);
                                else
                                    _li.AddMouseHandler((UIMainLayer)c.Controls[0].Controls[0]);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("Error CoreForm.cs - ModalDialogSetting(): " + ex.Message);
            }
        }

        public static void CloseDialog(DialogResult dialogResult)
        {
            CloseDialog(dialogResult, true);
        }

        /// <summary>
        /// Closes the LoadMessage window and clears the field, so the next LoadMessage can open a
        /// new one.
        /// </summary>
        public static void CloseMessage()
        {
            if (_msg != null)
            {
                _msg.Close();
                _msg = null;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Closes whichever modal the active container holds. Closing the dialog re-enables every
        /// container and releases LoadDialog. Closing a message box re-enables the others only when
        /// no dialog lies beneath it, since CloseDialogBox has already re-enabled the container it
        /// returns to. Any other active container makes this do nothing.
        /// </summary>
        public static void CloseDialog(DialogResult dialogResult, bool DisposeOnClose)
        {
            string str = strCurrentActiveContainer;
            if (str != null)
            {
                switch (str)
                {
                    case DEFAULT_DIALOG_CONTAINER:
                        CloseDialogBox(dialogResult, DisposeOnClose, ContainerBeforeDialogPop);

                        ContainerLoader.Container[DEFAULT_DIALOG_CONTAINER].Visible = false;
                        DialogBoxShowed = false;

                        ModalDialogSetting(false);

                        m_dialogBoxWaitEvent.Set();
                        break;
                    case DEFAULT_MSGBOX_CONTAINER:
						CloseDialogBox(dialogResult, DisposeOnClose, ContainerBeforeMsgBoxPop);
                        
                        ContainerLoader.Container[DEFAULT_MSGBOX_CONTAINER].Visible = false;
                        MsgBoxShowed = false;

                        if (!DialogBoxShowed)
                        {
                            // if dialogbox is hidden, the message box must be at the highest level
                            ModalDialogSetting(false);
                        } 

                        m_msgBoxWaitEvent.Set();

                        break;
                }
            }
        }

        /// <summary>
        /// Detaches the modal container's first page and sets its form's DialogResult for the
        /// waiting caller. A non-singleton page is disposed, with OnDispose only when
        /// DisposeOnClose is set and no remoting form runs. The given container becomes active
        /// again with its control type restored. A message box closing over a dialog therefore
        /// returns to type Dialog, and that container's page regains its mouse handler.
        /// </summary>
        public static void CloseDialogBox(DialogResult dialogResult, bool DisposeOnClose, string containerBeforeDialogPop)
        {
            // ronfigure the conatiner property
            foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
            {
                if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                {
                    SmoothListbox _li = (SmoothListbox)c;
                    if (RemoteControllerLoader.IsRemotingForm == false)
                        _li.Detach();

                    // Stored before disposal, so LoadDialog or LoadMessageBox can read it once
                    // their wait ends.
                    AppLoader.Apps[_li.Name].DialogResult = dialogResult;

                    //Dispose the class and all its previous controls

                    if (AppLoader.Apps[_li.Name].SingletonForm == false)
                    {
                        _li.RemoveItem((UIMainLayer)c.Controls[0].Controls[0]);

                        if (RemoteControllerLoader.IsRemotingForm == false)
                        {
                            if(DisposeOnClose)
                            {
                                ((AppBase)_li.PluginClass).OnDispose();
                                // With DisposeOnClose false, the plugin class skips OnDispose and
                                // stays referenced by the page.
                                _li.PluginClass = null;
                            }
                           
                        }

                        ((SmoothListbox)c).CurrentLoadedControls.DisposeControls();
                        ((SmoothListbox)c).CurrentLoadedControls.ClearControls();

                        ((UIMainLayer)c.Controls[0].Controls[0]).DisposeBase();

                        _li.Parent = null;

                        _li.Dispose();
                    }

                    break;
                }
            }

            ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls.Clear();

            CurrentLoadedDialog = String.Empty;
            strCurrentActiveContainer = containerBeforeDialogPop;

            if (strCurrentActiveContainer == DEFAULT_MSGBOX_CONTAINER) // for mesage box only
                CurrentControlType = ControlType.MsgBox;
            else if (strCurrentActiveContainer == DEFAULT_DIALOG_CONTAINER)
                CurrentControlType = ControlType.Dialog;
            else
                CurrentControlType = ControlType.Form;

            ContainerLoader.Container[strCurrentActiveContainer].Enable = true;
            foreach (Control c in ((frmMain)getMainApp()).GetContainer(strCurrentActiveContainer).Controls)
            {
                if (c.GetType().FullName == typeof(SmoothListbox).FullName)
                {
                    SmoothListbox _li = (SmoothListbox)c;
                    _li.AddMouseHandler((UIMainLayer)c.Controls[0].Controls[0]);
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the panel by an offset: a panel at (10, 20) shifted by (5, -3) ends at (15, 17).
        /// </summary>
        public static void ShiftContainer(string ContainerName, int XLocation, int YLocation)
        {
            ContainerLoader.Container[ContainerName].AssociatedPanel.Location = new Point(ContainerLoader.Container[ContainerName].AssociatedPanel.Location.X + XLocation,
                                                                                               ContainerLoader.Container[ContainerName].AssociatedPanel.Location.Y + YLocation);

        }

        // take note, the container must with ActiveForm, to make the scroll/slide event accurately
        private static bool ScrollVisible = false;
        /// <summary>
        /// A scroll is in progress while both points are non-empty, and two empty points end it.
        /// Point.IsEmpty is true for (0, 0), so either point at the origin counts as an end.
        /// OnContainerBeginScroll fires only when the visibility result differs from the shared
        /// ScrollVisible; OnContainerEndScroll fires on every end. Errors are swallowed.
        /// </summary>
        public static void ScrollContainer(string ContainerName, Point ptCurrent, Point ptAbsolute)
        {
            try
            {
                if (((frmMain)getMainApp()).GetContainer(ContainerName).Controls.Count <= 0)
                    return;

                SmoothListbox li = (SmoothListbox)((frmMain)getMainApp()).GetContainer(ContainerName).Controls[0];

                if (ptCurrent.IsEmpty == false && ptAbsolute.IsEmpty == false)
                {
                    bool isVisible = ((frmMain)getMainApp()).BeginScrollContainer(ContainerName, ptCurrent, ptAbsolute);

                    // support OnContainerBeginScroll event
                    if (ScrollVisible != isVisible)
                    {
                        ((AppBase)li.PluginClass).OnContainerBeginScroll(isVisible);
                        ScrollVisible = isVisible;
                    }
                }
                else
                {
                    bool isVisible = ((frmMain)getMainApp()).EndScrollContainer(ContainerName);
                    ((AppBase)li.PluginClass).OnContainerEndScroll(isVisible);
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Slides a container in or out only when its panel's UIVisible differs from the requested
        /// state, wrapping the frmMain slide in the page's begin and end slide callbacks. An empty
        /// container does nothing, and errors are swallowed.
        /// </summary>
        public static void SlideContainer(string ContainerName, bool show)
        {
            try
            {
                if (((frmMain)getMainApp()).GetContainer(ContainerName).Controls.Count <= 0)
                    return;

                SmoothListbox li = (SmoothListbox)((frmMain)getMainApp()).GetContainer(ContainerName).Controls[0];

                bool isVisible = ((usrPanel)ContainerLoader.Container[ContainerName].AssociatedPanel).UIVisible;

                // support OnContainerBeginSlide event
                if (isVisible != show)
                {
                    ((AppBase)li.PluginClass).OnContainerBeginSlide(show);
                    ((frmMain)getMainApp()).SlideContainer(ContainerName, show);
                    ((AppBase)li.PluginClass).OnContainerEndSlide(show);
                }
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Same as the two-argument overload, also passing the start location and entrance type on
        /// to frmMain.
        /// </summary>
        public static void SlideContainer(string ContainerName, bool show, Point InitialLocation, EntranceType DockType)
        {
            try
            {
                if (((frmMain)getMainApp()).GetContainer(ContainerName).Controls.Count <= 0)
                    return;

                SmoothListbox li = (SmoothListbox)((frmMain)getMainApp()).GetContainer(ContainerName).Controls[0];

                bool isVisible = ((usrPanel)ContainerLoader.Container[ContainerName].AssociatedPanel).UIVisible;

                // support OnContainerBeginSlide event
                if (isVisible != show)
                {
                    ((AppBase)li.PluginClass).OnContainerBeginSlide(show);
                    ((frmMain)getMainApp()).SlideContainer(ContainerName, show, InitialLocation, DockType);
                    ((AppBase)li.PluginClass).OnContainerEndSlide(show);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same as above, also passing whether the container hides when it loses focus.
        /// </summary>
        public static void SlideContainer(string ContainerName, bool show, Point InitialLocation, EntranceType DockType, bool HideOnLostFocus)
        {
            try
            {
                if (((frmMain)getMainApp()).GetContainer(ContainerName).Controls.Count <= 0)
                {
                    return;
                }

                SmoothListbox li = (SmoothListbox)((frmMain)getMainApp()).GetContainer(ContainerName).Controls[0];

                bool isVisible = ((usrPanel)ContainerLoader.Container[ContainerName].AssociatedPanel).UIVisible;

                // support OnContainerBeginSlide event
                if (isVisible != show)
                {
                    ((AppBase)li.PluginClass).OnContainerBeginSlide(show);
                    ((frmMain)getMainApp()).SlideContainer(ContainerName, show, InitialLocation, DockType, HideOnLostFocus);
                    ((AppBase)li.PluginClass).OnContainerEndSlide(show);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as above, also passing a height on to frmMain.
        /// </summary>
        public static void SlideContainer(string containerName, bool show, Point initialLocation, EntranceType dockType, bool hideOnLostFocus, int height)
        {
            try
            {
                if (((frmMain)getMainApp()).GetContainer(containerName).Controls.Count <= 0)
                {
                    return;
                }

                SmoothListbox li = (SmoothListbox)((frmMain)getMainApp()).GetContainer(containerName).Controls[0];

                bool isVisible = ((usrPanel)ContainerLoader.Container[containerName].AssociatedPanel).UIVisible;

                // support OnContainerBeginSlide event
                if (isVisible != show)
                {
                    ((AppBase)li.PluginClass).OnContainerBeginSlide(show);
                    ((frmMain)getMainApp()).SlideContainer(containerName, show, initialLocation, dockType, hideOnLostFocus, height);
                    ((AppBase)li.PluginClass).OnContainerEndSlide(show);
                }
            }
            catch (Exception)
            {
            }
        }

        #region hide or show the form
        //To display or close a specified form
        
        public static void ShowContainer(string ContainerName, bool show, Point ptLocation)
        {
            // Delegates with null parameters; failures inside the inner call are already logged
            // there.
            try
            {
                ShowContainer(ContainerName, show, ptLocation, null);
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("CoreForm.cs - ShowContainer(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Shows or hides a container at a given location without changing the active container or
        /// the lock. Showing gives the first page its mouse handler and focus; hiding removes the
        /// handler and drops background images. The page then gets OnContainerVisible with the
        /// parameters.
        /// </summary>
        public static void ShowContainer(string ContainerName, bool show, Point ptLocation, params object[] objParams)
        {
            try
            {
                HideKeyboard();
                HideKeypad();

                ((frmMain)getMainApp()).ShowContainer(ContainerName, show, ptLocation);

                if (((frmMain)getMainApp()).GetContainer(ContainerName).Controls.Count <= 0)
                {
                    return;
                }

                SmoothListbox li = (SmoothListbox)((frmMain)getMainApp()).GetContainer(ContainerName).Controls[0];

                if (show)
                {
                    li.AddMouseHandler((UIMainLayer)li.Controls[0].Controls[0]);
                    ((UIMainLayer)li.Controls[0].Controls[0]).Controls[0].Focus(); // reset the focus.
                }
                else
                {
                    li.RemoveMouseHandler((UIMainLayer)li.Controls[0].Controls[0]);
                    ((UIMainLayer)li.Controls[0].Controls[0]).DisposeBackgroundImage();
                    li.CurrentLoadedControls.DisposeUILayerBackground();
                }

                ((AppBase)li.PluginClass).OnContainerVisible(show, objParams);
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("CoreForm.cs - ShowContainer(): {0}", ex.Message));
            }
        }
        /// <summary>
        /// Shows or hides a container under the base lock. Showing a non-default container updates
        /// saveContainerName when the current container has IsSave, and makes the shown container
        /// active when its IsActiveContainer is set. OnBack relies on this to return to a saved
        /// container.
        /// </summary>
        public static void ShowContainer(string ContainerName, bool show)
        {
            try
            {
                BaseComponentLock = true;

                HideKeyboard();
                HideKeypad();

                ((frmMain)getMainApp()).ShowContainer(ContainerName, show);

                if (((frmMain)getMainApp()).GetContainer(ContainerName).Controls.Count <= 0)
                {
                    BaseComponentLock = false;
                    return;
                }

                SmoothListbox li = (SmoothListbox)((frmMain)getMainApp()).GetContainer(ContainerName).Controls[0];

                if (show)
                {
                    if (ContainerName != ContainerLoader.Container.DefaultContainer)
                    {
                        if (ContainerLoader.Container[strCurrentActiveContainer].IsSave)
                            saveContainerName = strCurrentActiveContainer;

                        if (ContainerLoader.Container[ContainerName].IsActiveContainer)
                            strCurrentActiveContainer = ContainerName;
                    }

                    li.AddMouseHandler((UIMainLayer)li.Controls[0].Controls[0]);
                    ((UIMainLayer)li.Controls[0].Controls[0]).Controls[0].Focus(); // reset the focus.
                }
                else
                {
                    li.RemoveMouseHandler((UIMainLayer)li.Controls[0].Controls[0]);
                    ((UIMainLayer)li.Controls[0].Controls[0]).DisposeBackgroundImage();
                    li.CurrentLoadedControls.DisposeUILayerBackground();
                }

                ((AppBase)li.PluginClass).OnContainerVisible(show);

                if (!_mbaseComponentLock)
                {
                    BaseComponentLock = false;
                }
            }
            catch (Exception ex)
            {  
                HandleException.Process(String.Format("CoreForm.cs - ShowContainer(): {0}", ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// Empties the page history, so OnBack on the default container finds nothing to restore
        /// until LoadForm pushes a page again.
        /// </summary>
        public static void ClearHistoryStack()
        {
            m_HistoryStack.Clear();
        }

        /// <summary>
        /// Calls Application.Exit to end the application's message loops.
        /// </summary>
        public static void ExitApp()
        {
            Application.Exit();
        }
    }
}
