/*
 * Drives the instrument UI remotely by reading state from containers and controls and by
 * synthesizing native cursor and mouse-button input against them. Queries about containers, forms
 * and memory read shared framework state directly. Anything that touches a panel's controls is
 * marshalled onto that panel's UI thread with Control.Invoke, through delegate fields that
 * BeginRemote creates and EndRemote clears. BeginRemote must therefore run before those calls are
 * used. Results are collected into two list fields that are cleared and reused by every query. A
 * caller holding a returned list sees it change on the next call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Container;
using System.Drawing;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.App;
using System.Runtime.InteropServices;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using System.Diagnostics;
namespace Agilent.Instrumentation.Framework.Core.Remote
{
    using Control = System.Windows.Forms.Control;
    /// <summary>
    /// Base for a remote-access engine: derived classes override the empty hooks (StartEngine,
    /// EventTrigger, TransportSuppressedMessage, SendRemoteDataOut) and use the protected query and
    /// input helpers to answer remote requests.
    /// </summary>
    public abstract class RemoteAccessBase
    {
        /// <summary>
        /// Shared result buffer for the control-name queries; GetVisiblyLoadedControl and
        /// GetCurrentControl clear and refill this same instance and return it, so each result is
        /// only valid until the next control query.
        /// </summary>
        private List<string> lstControl = new List<string>();
        /// <summary>
        /// Shared result buffer for both container-name queries, which clear and refill it on every
        /// read.
        /// </summary>
        private List<string> lstContainer = new List<string>();
        private bool blnConnected = false;
        private bool blnLocked = false;
        private string mLockedName = string.Empty;
        /// <summary>
        /// True between BeginRemote and EndRemote; protected so derived engines can check whether
        /// the delegate fields are currently set.
        /// </summary>
        protected bool Begin = false;
        protected RemoteAccessBase ()
        {           
        }

        #region OS API Method
        /// <summary>
        /// Native imports used to place the cursor and inject button presses and moves; the inputs
        /// are sent at the system level, not to a specific control.
        /// </summary>
        [DllImport("coredll")]
        private static extern bool SetCursorPos(int X, int Y);
        [DllImport("coredll")]
        private static extern void mouse_event(uint dwFlags, int dx, int dy, int dwData, int dwExtraInfo);

        /// <summary> 
        /// Represents information about the current state of system memory. 
        /// </summary> 
        public struct MemoryStatus
        {
            internal uint dwLength;
            public int MemoryLoad;
            public int TotalPhysical;
            public int AvailablePhysical;
            public int TotalPageFile;
            public int AvailablePageFile;
            public int TotalVirtual;
            public int AvailableVirtual;
        }

        [DllImport("coredll")]
        internal static extern void GlobalMemoryStatus(out MemoryStatus status);

        /// <summary>
        /// Queries the OS on every call, so each memory property below reports a fresh reading
        /// rather than a cached one.
        /// </summary>
        private MemoryStatus GetMemoryStatus()
        {
            MemoryStatus ms = new MemoryStatus();
            GlobalMemoryStatus(out ms);
            return ms;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Plain flag with no side effects; NotificationFunction reads it to decide whether the
        /// remote banner is shown or hidden.
        /// </summary>
        public bool isConnected
        {
            get { return blnConnected; }
            set { blnConnected = value; }
        }
        /// <summary>
        /// Static backing field, so every RemoteAccessBase instance shares and overwrites the same
        /// value.
        /// </summary>
        private static bool isResponseChanges = false;
        public bool ResponseChanges
        {
            get { return isResponseChanges; }
            set { isResponseChanges = value; }
        }
        /// <summary>
        /// Setting this property to its current value does nothing. Changing it updates the flag
        /// and then refreshes the remote notification on the main application thread.
        /// </summary>
        public bool isLocked
        {
            get { return blnLocked; }
            set 
            {
                if (blnLocked != value)
                {
                    // The old value is checked before assignment, so TemporalyRelease is reset
                    // only on the transition from unlocked to locked.
                    if (!blnLocked)
                    {
                        CoreForm.CoreForm.TemporalyRelease = false;
                    }
                    blnLocked = value;
                    // Runs after the flag is stored, so NotificationFunction sees the new lock
                    // state; it goes through myFunction, which exists only after BeginRemote.
                    ShowNotification();
                }
            }
        }

        public string LockedName
        {
            get { return mLockedName; }
            set { mLockedName = value; }
        }

        #region Exquisitor Message Related
        /// <summary>
        /// Memory properties return the decimal string of one field from a fresh GetMemoryStatus
        /// call; three reads make three separate OS queries.
        /// </summary>
        protected string GetCurrentMemoryLoad
        {
            get { return GetMemoryStatus().MemoryLoad.ToString(); }
        }
        protected string GetCurrentAvailablePhysicalMemory
        {
            get { return GetMemoryStatus().AvailablePhysical.ToString(); }
        }
        protected string GetCurrentAvailableVirtualMemory
        {
            get { return GetMemoryStatus().AvailableVirtual.ToString(); }
        }

        /// <summary>
        /// Lists every container name known to the loader in loader order, with no visibility
        /// filtering, and returns the shared lstContainer buffer.
        /// </summary>
        protected List<string> GetAllContainer
        {
            get 
            {
                lstContainer.Clear();
                foreach (ContainerBase container in Container.ContainerLoader.Container)
                {
                    lstContainer.Add(container.ContainerName);
                }
                return lstContainer;
            }
        }

        /// <summary>
        /// Lists visible container names, but drops the keyboard, keypad, internal dialog and
        /// internal message-box containers when their matching "showed" flag is false. It returns
        /// an empty list while LockBaseComponent is set or if enumeration throws.
        /// </summary>
        protected List<string> GetCurrentLoadedContainer
        {
            get
            {
                try
                {
                    if (CoreForm.CoreForm.LockBaseComponent)
                    {
                        lstContainer.Clear();
                        return lstContainer;
                    }
                    lstContainer.Clear();
                    foreach (ContainerBase container in Container.ContainerLoader.Container)
                    {
                        if (container.Visible)
                        {
                            // Remove keypad and keyboard container
                            if((container.ContainerName == CoreForm.CoreForm.KEYBOARD_CONTAINER && !CoreForm.CoreForm.KeyboardShowed) ||
                               (container.ContainerName == CoreForm.CoreForm.KEYPAD_CONTAINER && !CoreForm.CoreForm.KeypadShowed)||
                               (container.ContainerName == "DefaultInternalDialogContainer" && !CoreForm.CoreForm.DialogBoxShowed)||
                               (container.ContainerName == "DefaultInternalMsgBoxContainer" && !CoreForm.CoreForm.MsgBoxShowed))
                            {
                                // An overlay container can stay Visible after it is dismissed, so
                                // its own showed flag decides whether it is reported.
                                continue;
                            }
                            lstContainer.Add(container.ContainerName);
                        }
                    }
                    return lstContainer;
                }
                catch(Exception )
                {
                    lstContainer.Clear();
                    return lstContainer;
                }
            }
        }

        /// <summary>
        /// Returns the literal "_NULL_" while base components are locked, so remote clients get a
        /// fixed marker instead of a container name.
        /// </summary>
        protected string GetCurrentActiveContainer
        {
            get
            {
                if (CoreForm.CoreForm.LockBaseComponent)
                {
                    return "_NULL_";
                }
                return CoreForm.CoreForm.CurrentActiveContainer;
            }
        }

        /// <summary>
        /// Scans containers for the given name. A match with no associated panel is skipped and the
        /// scan continues. The first match with a panel decides the result: the app's SingletonForm
        /// flag when its current form is the default form, otherwise false. No match returns false.
        /// </summary>
        protected bool isSingletonPanel(string strPanel)
        {
            foreach (ContainerBase panelbase in Container.ContainerLoader.Container)
            {
                if (panelbase.ContainerName == strPanel)
                {
                    if (panelbase.AssociatedPanel != null)
                    {
                        if (panelbase.CurrentLoadedForm == panelbase.DefaultForm)
                        {
                            return AppLoader.Apps[panelbase.CurrentLoadedForm].SingletonForm;
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs myGetControl (GetCurrentControl after BeginRemote) on the named container's panel
        /// thread via Invoke, passing that panel. It returns the list of visible control names,
        /// which is the shared lstControl instance.
        /// </summary>
        protected List<string> GetCurrentLoadedControl(string strContainerName)
        {
            lstControl = (List<string>)Container.ContainerLoader.Container[strContainerName].AssociatedPanel.Invoke(myGetControl, new object[] { Container.ContainerLoader.Container[strContainerName].AssociatedPanel });

            return lstControl;
        }

        /// <summary>
        /// Same marshalling as GetCurrentLoadedControl, but through myGetVisiblyControl, so only
        /// controls that overlap the primary screen are listed.
        /// </summary>
        protected List<string> GetCurrentVisiblyLoadedControl(string strContainerName)
        {
            lstControl = (List<string>)Container.ContainerLoader.Container[strContainerName].AssociatedPanel.Invoke(myGetVisiblyControl, new object[] { Container.ContainerLoader.Container[strContainerName].AssociatedPanel });

            return lstControl;
        }

        /// <summary>
        /// Returns "_NULL_" while base components are locked, otherwise the named container's
        /// current form; an unknown container name is resolved by the loader's indexer, not checked
        /// here.
        /// </summary>
        protected string GetCurrentForm(string strContainerName)
        {
            if (CoreForm.CoreForm.LockBaseComponent)
            {
                return "_NULL_";
            }

            return Container.ContainerLoader.Container[strContainerName].CurrentLoadedForm;
        }

        protected string GetCurrentLoadedDialog
        {
            get 
            {
                return CoreForm.CoreForm.CurrentLoadedDialog;
            }
        }
        #endregion
        #endregion

        #region Virtal and AbstractMethods
        /// <summary>
        /// Empty hook for derived engines to start their transport; nothing in this class calls it.
        /// </summary>
        public virtual void StartEngine()
        {

        }

        /// <summary>
        /// Creates every delegate used for cross-thread calls. The query, input and notification
        /// helpers pass these fields to Invoke, so this must run first.
        /// </summary>
        public virtual void BeginRemote()
        {
            Begin = true;
            myRaiseMouseEvent = new delRaiseMouseEvent(RaiseMouseEvent);
            myRaiseEvent = new delRaiseEvent(RaiseEvent);
            myGetControl = new delGetControl(GetCurrentControl);
            myGetVisiblyControl = new delGetVisiblyControl(GetVisiblyLoadedControl);
            myFunction = new delRaiseFunction(NotificationFunction);
            myGetType = new delGetType(RaiseGetProperties);
        }

        /// <summary>
        /// Drops the delegates and clears Begin; later calls to Invoke-based helpers or lock
        /// changes would pass a null delegate.
        /// </summary>
        public virtual void EndRemote()
        {
            myRaiseMouseEvent = null;
            myGetControl = null;
            myGetType = null;
            myFunction = null;
            myGetVisiblyControl = null;
            myRaiseEvent = null;
            Begin = false;
        }

        public virtual void EventTrigger(TriggerType Type, string Data)
        {

        }

        public virtual void TransportSuppressedMessage(string Message)
        {

        }

        public virtual void SendRemoteDataOut(string replyStr)
        {
        }
        #endregion

        /// <summary>
        /// Marshals RaiseGetProperties (via myGetType) onto the container's panel thread. It
        /// returns the property text, or null when the property name or control type is not
        /// matched.
        /// </summary>
        protected string GetControlType(string strContainer, string str, string strPropetiesType)
        {
            return (string)Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myGetType, new object[] { strContainer, str, strPropetiesType });
        }

        #region Local Delegation
        /// <summary>
        /// Signatures shared by RaiseEvent and RaiseMouseEvent so either can be invoked with the
        /// same object array from RaiseControl.
        /// </summary>
        public delegate void delRaiseMouseEvent(object Container, string strControlName, AccessMethod accessMethod, object args);
        public delegate void delRaiseEvent(object Container, string strControlName, AccessMethod accessMethod, object args);

        /// <summary>
        /// Control-list delegates take the container's Panel, whose first child is expected to be
        /// the SmoothListbox holding the controls.
        /// </summary>
        public delegate List<string> delGetControl(Panel container);
        public delegate string delGetType(string Container, string ControlName, string strProperties);

        public delegate List<string> delGetVisiblyControl(Panel container);

        /// <summary>
        /// Public delegate fields assigned in BeginRemote and nulled in EndRemote; they are the
        /// targets passed to Control.Invoke.
        /// </summary>
        public delRaiseMouseEvent myRaiseMouseEvent;
        public delRaiseEvent myRaiseEvent;
        public delGetControl myGetControl;
        public delGetVisiblyControl myGetVisiblyControl;


        public delegate  void delRaiseFunction(bool Show);
        public delRaiseFunction myFunction;

        public delGetType myGetType;

        /// <summary>
        /// Runs on the main application thread via ShowNotification and HideNotification. When
        /// showing, it hides the banner if the instance is neither connected nor locked. Otherwise
        /// it shows the banner with isLocked passed twice and the locked name; for example,
        /// connected and unlocked gives ShowRemoteNotification(false, false, false, name).
        /// </summary>
        protected void NotificationFunction(bool Show)
        {
            if (Show)
            {
                if (isConnected == false && isLocked == false)
                {
                    CoreForm.CoreForm.HideRemoteNotification();
                }
                else
                {
                    CoreForm.CoreForm.ShowRemoteNotification(false, isLocked, isLocked, mLockedName);
                }
            }
            else
            {
                CoreForm.CoreForm.HideRemoteNotification();
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the setter of isLocked waits until the main form has updated
        /// the banner.
        /// </summary>
        protected void ShowNotification()
        {
            CoreForm.CoreForm.getMainApp().Invoke(myFunction, new object[] { true });
        }
        
        protected void HideNotification()
        {                     
            CoreForm.CoreForm.getMainApp().Invoke(myFunction, new object[] { false });
        }
        /// <summary>
        /// Treats the panel's first child as a SmoothListbox and keeps the name of each loaded
        /// control whose on-screen rectangle intersects the primary screen. On a screen starting at
        /// (0,0), a 100x40 control at screen (10,-50) spans y -50 to -10 and is excluded. A
        /// different first child makes the cast throw, which is not caught here.
        /// </summary>
        protected List<string> GetVisiblyLoadedControl(Panel Container)
        {
            lstControl.Clear();
            Control c = Container.Controls[0];
            SmoothListbox smooth = (SmoothListbox)c;

            foreach (UIBase control in smooth.CurrentLoadedControls)
            {
                Rectangle r = control.Bounds;
                // Bounds is relative to the parent, so the location is replaced by the control's
                // own origin in screen coordinates before comparing with the screen.
                r.Location = control.PointToScreen(new Point(0, 0));
                if (Screen.PrimaryScreen.Bounds.IntersectsWith(r))
                {
                    lstControl.Add(control.Name);
                }
            }
            return lstControl;
        }
        /// <summary>
        /// Lists names of loaded controls whose Visible flag is set, regardless of screen position.
        /// A missing first child, a failed cast or any other exception yields an empty list.
        /// </summary>
        private List<string> GetCurrentControl(Panel Container)
        {
            lstControl.Clear();
            try
            {
                Control c = Container.Controls[0];
                SmoothListbox smooth = (SmoothListbox)c;

                foreach (UIBase control in smooth.CurrentLoadedControls)
                {
                    if (control.Visible)
                        lstControl.Add(control.Name);
                }
            }
            catch (Exception)
            {
                lstControl.Clear();
                return lstControl;
            }
            return lstControl;
        }

        /// <summary>
        /// Dispatches a remote action to the container's panel thread. Event goes to RaiseEvent and
        /// all mouse and precision methods go to RaiseMouseEvent, with the method value forwarded.
        /// Only the MouseClick case catches and reports an exception; the others let Invoke
        /// failures reach the caller. Unlisted methods do nothing.
        /// </summary>
        protected void RaiseControl(string strContainer, string strControlName, AccessMethod Method, object args)
        {
            switch (Method)
            {
                case AccessMethod.Event:
                    // RaiseEvent does not read its Method argument, so the MouseClick value passed
                    // here does not change what it does.
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.MouseClick, args });
                    break;
                case AccessMethod.MouseClick:
                    try
                    {
                        Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.MouseClick, args });
                    }
                    catch (Exception ex)
                    {
                        HandleException.Process("RemoteAccessBase.cs - Raise Mouse control : " + ex.Message);
                    }
                    break;
                case AccessMethod.MouseScrollDown:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.MouseScrollDown, args });
                    break;
                case AccessMethod.MouseScrollUp:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.MouseScrollUp, args });
                    break;
                case AccessMethod.MouseScrollLeft:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.MouseScrollLeft, args });
                    break;
                case AccessMethod.MouseScrollRight:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.MouseScrollRight, args });
                    break;
                case AccessMethod.PrecisionScrollUp:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.PrecisionScrollUp, args });
                    break;
                case AccessMethod.PrecisionScrollDown:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.PrecisionScrollDown, args });
                    break;
                case AccessMethod.PrecisionScrollLeft:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.PrecisionScrollLeft, args });
                    break;
                case AccessMethod.PrecisionScrollRight:
                    Container.ContainerLoader.Container[strContainer].AssociatedPanel.Invoke(myRaiseMouseEvent, new object[] { Container.ContainerLoader.Container[strContainer], strControlName, AccessMethod.PrecisionScrollRight, args });
                    break;
            }
        }
        
        /// <summary>
        /// Looks up a control by name in the container's SmoothListbox and returns its runtime
        /// type; none of the delegates set up in BeginRemote point to it.
        /// </summary>
        protected Type RaiseGetType(string strContainer, string strControl)
        {
            Control container = Container.ContainerLoader.Container[strContainer].AssociatedPanel;
            Control f = container.Controls[0];
            SmoothListbox l1 = (SmoothListbox)f;
            object objControl = l1.CurrentLoadedControls[strControl];
            return objControl.GetType();
        }
        /// <summary>
        /// Maps a case-sensitive property key to a string value of the named control. Most keys
        /// accept only controls whose direct base type is UIBase, compared by full name, so deeper
        /// subclasses fail unless the key also accepts a specific type-name string. Any unmatched
        /// type or unknown key returns null.
        /// </summary>
        protected string RaiseGetProperties(string strContainer, string strControl, string strPropertiesName)
        {
            Control container = Container.ContainerLoader.Container[strContainer].AssociatedPanel;
            Control f = container.Controls[0];
            SmoothListbox l1 = (SmoothListbox)f;
            object objControl = l1.CurrentLoadedControls[strControl];
            switch (strPropertiesName)
            {
                case "gettype":
                    // "gettype" works for any control type and returns only the short type name.
                    return objControl.GetType().Name;
                case "maintext":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).MainText;
                    }
                    break;
                case "subtext1":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).SubText1;
                    }
                    break;
                case "subtext2":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).SubText2;
                    }
                    break;
                case "backcolor":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        // Colour is sent as the signed decimal of its ARGB value; opaque red is
                        // 0xFFFF0000, which becomes "-65536".
                        string colorValue = ((UIBase)objControl).BackColor.ToArgb().ToString();
                        return colorValue;
                    }
                    break;
                case "visible":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).UIVisible.ToString();
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton.UIRectangleRadioButton")
                    {
                        return ((UIBase)objControl).UIVisible.ToString();
                    }
                    break;
                case "enable":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).UIEnabled.ToString();
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton.UIRectangleRadioButton")
                    {
                        return ((UIBase)objControl).UIEnabled.ToString();
                    }
                    break;
                case "isChecked":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).UIChecked.ToString();
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton.UIRectangleRadioButton")
                    {
                        return ((UIBase)objControl).UIChecked.ToString();
                    }
                    break;
                case "selectedItem":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        // Null list text is turned into an empty string so the remote reply always
                        // carries a value for this key.
                        return ((UIBase)objControl).getCbMainText==null ? "" : ((UIBase)objControl).getCbMainText;
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIScrollListBox.UIScrollListBox")
                    {
                        return ((UIBase)objControl).getCbMainText == null ? "" : ((UIBase)objControl).getCbMainText;
                    }
                    break;
                case "itemCount":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).getCbItemsCount.ToString();
                    }
                    break;
                case "cb_itemsStr":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).getStrComboListItems == null ? "" : ((UIBase)objControl).getStrComboListItems;
                    }
                    break;
                case "fileCount":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).getFileCount.ToString();
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIScrollListBox.UIScrollListBox")
                    {
                        return ((UIBase)objControl).getFileCount.ToString();
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIScrollTable.UIScrollTable")
                    {
                        return ((UIBase)objControl).getFileCount.ToString();
                    }
                    break;
                case "file_items":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).getStrFileItems== null ? "" : ((UIBase)objControl).getStrFileItems;
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIScrollListBox.UIScrollListBox")
                    {
                        return ((UIBase)objControl).getStrFileItems == null ? "" : ((UIBase)objControl).getStrFileItems;
                    }
                    else if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIScrollTable.UIScrollTable")
                    {
                        return ((UIBase)objControl).getStrFileItems == null ? "" : ((UIBase)objControl).getStrFileItems;
                    }
                    break;
                case "hide":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).UIHide.ToString();
                    }
                    break;
                case "image_name":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).getImageName == null ? "" : ((UIBase)objControl).getImageName;
                    }
                    break;
                case "gridviewInfo":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        return ((UIBase)objControl).GetInfoString == null ? "" : ((UIBase)objControl).GetInfoString;
                    }
                    break;
                case "thermalProfileInfo":
                    // Only this key matches solely by type-name string, so a control whose direct
                    // base is UIBase but with another ToString() gets null.
                    if (objControl.ToString() == "Agilent.Instrumentation.Framework.UI.UIThermalProfile.UIThermalProfile")
                    {
                        return ((UIBase)objControl).GetInfoString == null ? "" : ((UIBase)objControl).GetInfoString;
                    }
                    break;
                case "tag":
                    if (objControl.GetType().BaseType.FullName == typeof(UIBase).FullName)
                    {
                        // string.Concat with one object gives "" for a null Tag and the Tag's
                        // ToString() otherwise.
                        return string.Concat(((UIBase)objControl).Tag);
                    }
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Asks the control to compute its target through RaiseRemoteAccessMethod and then replays
        /// it as real mouse input. A null result ends the call with no input. args must be a
        /// string; its text selects one of three paths: list scrolling ("cb_"), dragging ('-'), or
        /// a plain click. Any exception is reported through HandleException and not rethrown.
        /// </summary>
        protected void RaiseEvent(object Container, string ControlName, AccessMethod Method, object args)
        {
            try
            {
                Panel c = ((ContainerBase)Container).AssociatedPanel;
                Control f = c.Controls[0];
                SmoothListbox l1 = (SmoothListbox)f;
                UIBase objControl = l1.CurrentLoadedControls[ControlName];
                object result = null;
                int ScreenX = objControl.GetScreenLocation().X;
                int ScreenY = objControl.GetScreenLocation().Y;
                objControl.RaiseRemoteAccessMethod(args, ref result);
                if (result == null)
                    return;
                int index = 0;
                // The "cb_" test is case-insensitive, and the index is reused to cut off
                // everything up to and including those three characters.
                if ((index = ((string)args).ToLower().IndexOf("cb_")) != -1)
                {
                    Point pt = (Point)result;
                    string strScrollUpDown = ((string)args).Substring(index + 3);
                    // With an underscore, the remainder is "<flag>_<number>": "CB_up_30" gives
                    // flag "up" and number 30, so the press starts 150 pixels below the returned
                    // point and drags 30 pixels upward.
                    if ((index = strScrollUpDown.IndexOf("_")) != -1)
                    {
                        int up = 150, down = 80;
                        string strFlag = strScrollUpDown.Substring(0, index);
                        string strNumber = strScrollUpDown.Substring(index + 1);

                        int number = Convert.ToInt32(strNumber);
                        // The limit is checked before the sign is dropped, so values above 55 send
                        // no input, while "-100" passes and becomes 100. A non-numeric number
                        // makes Convert.ToInt32 throw into the outer handler.
                        if (number > 55)
                            return;
                        number = number < 0 ? -number : number;


                        // Flags other than up or down send no press or move, but the sleep, button
                        // release and RaiseRemoteAccessAction below still run.
                        switch (strFlag.ToLower())
                        {
                            case "up":
                                SetCursorPos(pt.X, pt.Y + up);
                                mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                                Application.DoEvents();
                                // MOVE without ABSOLUTE is a relative move, so dy is an offset
                                // from the pressed point; holding LEFTDOWN in the same call keeps
                                // it a drag.
                                mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, -number, 0, 0);
                                break;
                            case "down":
                                SetCursorPos(pt.X, pt.Y + down);
                                mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                                Application.DoEvents();
                                mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, number, 0, 0);
                                break;
                        }

                        // The pause and DoEvents let the list process the drag before the button
                        // is released and the control is told the action finished and repainted.
                        System.Threading.Thread.Sleep(250);
                        Application.DoEvents();
                        mouse_event((uint)MouseEventFlags.LEFTUP, 0, 0, 0, 0);
                        objControl.RaiseRemoteAccessAction();
                        l1.Refresh();
                        objControl.Refresh();
                    }
                    else
                    {
                        // Without an underscore after "cb_", the returned point is simply clicked
                        // once.
                        SetCursorPos(pt.X, pt.Y);
                        mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                        Application.DoEvents();
                        mouse_event((uint)MouseEventFlags.LEFTUP, 0, 0, 0, 0);
                    }
                }
                else
                {
                    // A '-' in args means the result is a two-point array and the input is a drag
                    // from the first point toward the second.
                    if (((string)args).IndexOf('-') != -1)
                    {
                        Point[] pts = (Point[])result;
                        Point src = pts[0];
                        Point dst = pts[1];
                        // The move is half the distance between the points: source (100,200) and
                        // destination (300,260) give a relative drag of (100,30).
                        int srcX = (dst.X - src.X) / 2;
                        int srcY = (dst.Y - src.Y) / 2;

                        bool isSet = SetCursorPos(src.X, src.Y);
                        // The button-down is sent twice with 500 ms pauses and DoEvents so the
                        // control registers a held press before the move starts.
                        mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                        System.Threading.Thread.Sleep(500);
                        Application.DoEvents();

                        mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                        System.Threading.Thread.Sleep(500);
                        Application.DoEvents();

                        mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), srcX, srcY, 0, 0);
                        System.Threading.Thread.Sleep(250);
                        Application.DoEvents();
                        mouse_event((uint)MouseEventFlags.LEFTUP, 0, 0, 0, 0);

                    }
                    else
                    {
                        // Any other args is a single click at the returned point, with press and
                        // release sent back to back.
                        Point pt = (Point)result;
                        bool isSet = SetCursorPos(pt.X, pt.Y);
                        mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                        mouse_event((uint)MouseEventFlags.LEFTUP, 0, 0, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("RemoteAccessBase.cs - Raise Event : " + ex.Message);
            }
        }
        /// <summary>
        /// Synthesizes a click or a 50-pixel drag. With a null ControlName it drags on the
        /// container panel itself, starting from an edge point chosen by the container's entrance
        /// type. Otherwise it acts on the named control, starting from an edge the control reports
        /// through RaiseRemoteAccessMethod. Exceptions are reported through HandleException and not
        /// rethrown.
        /// </summary>
        protected void RaiseMouseEvent(object Container, string ControlName, AccessMethod Method, object args)
        {
            try
            {
                Panel c = ((ContainerBase)Container).AssociatedPanel;
                Control f = c.Controls[0];
                int x, y;
                bool isSet;
                if (ControlName == null)
                {
                    // Starts from the panel's screen origin; a MouseClick here matches neither
                    // scroll branch, so it presses and releases at that origin.
                    x = c.PointToScreen(new Point(0, 0)).X;
                    y = c.PointToScreen(new Point(0, 0)).Y;
                    if (Method == AccessMethod.MouseScrollUp ||
                        Method == AccessMethod.MouseScrollDown)
                    {
                        // Vertical scrolls start at the horizontal middle. For a Top-entrance
                        // panel at screen (0,100) sized 480x200, the start is (240,299), the
                        // bottom edge, and MouseScrollUp then drags 50 pixels up.
                        x += c.Width / 2;
                        if (x < Screen.PrimaryScreen.Bounds.Left) x = Screen.PrimaryScreen.Bounds.Left;

                        if (((ContainerBase)Container).ContainerEntranceType == EntranceType.Top)
                        {
                            y += c.Height - 1;
                            if (y > Screen.PrimaryScreen.Bounds.Bottom) y = Screen.PrimaryScreen.Bounds.Bottom;

                        }
                        else if (((ContainerBase)Container).ContainerEntranceType == EntranceType.Bottom)
                        {
                            // A Bottom-entrance panel keeps its top edge as the start point, only
                            // clamped to the screen top.
                            if (y < Screen.PrimaryScreen.Bounds.Top) y = Screen.PrimaryScreen.Bounds.Top;
                        }
                        else
                        {
                            y += c.Height / 2;
                        }
                    }
                    else if (Method == AccessMethod.MouseScrollLeft ||
                             Method == AccessMethod.MouseScrollRight)
                    {
                        // Horizontal scrolls mirror the vertical case: start at mid-height, at the
                        // right edge for Left entrance, the left edge for Right entrance,
                        // otherwise the centre.
                        y += c.Height / 2;
                        if (y < Screen.PrimaryScreen.Bounds.Top) y = Screen.PrimaryScreen.Bounds.Top;

                        if (((ContainerBase)Container).ContainerEntranceType == EntranceType.Left)
                        {
                            x += c.Width - 1;
                            if (x > Screen.PrimaryScreen.Bounds.Right) x = Screen.PrimaryScreen.Bounds.Right;
                        }
                        else if (((ContainerBase)Container).ContainerEntranceType == EntranceType.Right)
                        {
                            if (x < Screen.PrimaryScreen.Bounds.Left) x = Screen.PrimaryScreen.Bounds.Left;
                        }
                        else
                        {
                            x += c.Width / 2;
                        }
                    }
                    // Each coordinate was clamped on only one side above, to the screen edge it
                    // could cross in that branch.
                    isSet = SetCursorPos(x, y);
                    mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                    Application.DoEvents();
                   
                    // The drag direction follows the method name: up is -50 in y, down +50, left
                    // -50 in x, right +50, as relative moves with the button held.
                    if (Method == AccessMethod.MouseScrollUp) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, -50, 0, 0);
                    else if (Method == AccessMethod.MouseScrollDown) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, 50, 0, 0);
                    else if (Method == AccessMethod.MouseScrollLeft) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), -50, 0, 0, 0);
                    else if (Method == AccessMethod.MouseScrollRight) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 50, 0, 0, 0);
                    
                    Application.DoEvents();
                    mouse_event((uint)MouseEventFlags.LEFTUP, 0, 0, 0, 0);
                }
                else
                {
                    // Named controls are looked up in the panel's SmoothListbox; this cast is
                    // inside the try, so a wrong child type is reported rather than thrown.
                    SmoothListbox l1 = (SmoothListbox)f;
                    UIBase objControl = l1.CurrentLoadedControls[ControlName];
                    x = objControl.GetScreenLocation().X;
                    y = objControl.GetScreenLocation().Y;
                    if (Method == AccessMethod.MouseClick)
                    {
                        // A click lands 20 pixels right of and below the control's screen
                        // location, inside its area rather than on its corner.
                        isSet = SetCursorPos(x+20, y+20);
                        mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                        mouse_event((uint)MouseEventFlags.LEFTUP, 0, 0, 0, 0);
                    }
                    else
                    {
                        object result = null;
                        objControl.RaiseRemoteAccessMethod(args, ref result);
                        // For scrolls the control's result must be a string naming the edge to
                        // start from; "Top", "Bottom", "Left" and "Right" are matched exactly, and
                        // anything else, including null, starts from the centre line.
                        string strResult = (string)result;
                        if (Method == AccessMethod.MouseScrollUp ||
                        Method == AccessMethod.MouseScrollDown)
                        {
                            x += objControl.Width / 2;
                            if (x < Screen.PrimaryScreen.Bounds.Left) x = Screen.PrimaryScreen.Bounds.Left;

                            // "Top" starts the drag on the bottom row of the control and "Bottom"
                            // on its top row, the same rule the container branch applies to
                            // entrance types.
                            if (strResult == "Top")
                            {
                                y += objControl.Height - 1;
                                if (y > Screen.PrimaryScreen.Bounds.Bottom) y = Screen.PrimaryScreen.Bounds.Bottom;

                            }
                            else if (strResult == "Bottom")
                            {
                                if (y < Screen.PrimaryScreen.Bounds.Top) y = Screen.PrimaryScreen.Bounds.Top;
                            }
                            else
                            {
                                y += objControl.Height / 2;
                            }
                        }
                        else if (Method == AccessMethod.MouseScrollLeft ||
                                 Method == AccessMethod.MouseScrollRight)
                        {
                            y += objControl.Height / 2;
                            if (y < Screen.PrimaryScreen.Bounds.Top) y = Screen.PrimaryScreen.Bounds.Top;

                            if (strResult == "Left")
                            {
                                x += objControl.Width-1;
                                if (x > Screen.PrimaryScreen.Bounds.Right) x = Screen.PrimaryScreen.Bounds.Right;
                            }
                            else if (strResult == "Right")
                            {
                                if (x < Screen.PrimaryScreen.Bounds.Left) x = Screen.PrimaryScreen.Bounds.Left;
                            }
                            else
                            {
                                x += objControl.Width / 2;
                            }
                        }
                        else if (Method == AccessMethod.PrecisionScrollUp ||
                          Method == AccessMethod.PrecisionScrollDown)
                        {
                            // Precision scrolls choose the start point exactly like the normal
                            // scrolls in the same direction; they differ only in the hold time
                            // below.
                            x += objControl.Width / 2;
                            if (x < Screen.PrimaryScreen.Bounds.Left) x = Screen.PrimaryScreen.Bounds.Left;

                            if (strResult == "Top")
                            {
                                y += objControl.Height - 1;
                                if (y > Screen.PrimaryScreen.Bounds.Bottom) y = Screen.PrimaryScreen.Bounds.Bottom;

                            }
                            else if (strResult == "Bottom")
                            {
                                if (y < Screen.PrimaryScreen.Bounds.Top) y = Screen.PrimaryScreen.Bounds.Top;
                            }
                            else
                            {
                                y += objControl.Height / 2;
                            }
                        }
                        else if (Method == AccessMethod.PrecisionScrollLeft ||
                                 Method == AccessMethod.PrecisionScrollRight)
                        {
                            y += objControl.Height / 2;
                            if (y < Screen.PrimaryScreen.Bounds.Top) y = Screen.PrimaryScreen.Bounds.Top;

                            if (strResult == "Left")
                            {
                                x += objControl.Width - 1;
                                if (x > Screen.PrimaryScreen.Bounds.Right) x = Screen.PrimaryScreen.Bounds.Right;
                            }
                            else if (strResult == "Right")
                            {
                                if (x < Screen.PrimaryScreen.Bounds.Left) x = Screen.PrimaryScreen.Bounds.Left;
                            }
                            else
                            {
                                x += objControl.Width / 2;
                            }
                        }
                        isSet = SetCursorPos(x, y);
                        mouse_event((uint)MouseEventFlags.LEFTDOWN, 0, 0, 0, 0);
                        Application.DoEvents();

                        if (Method == AccessMethod.MouseScrollUp) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, -50, 0, 0);
                        else if (Method == AccessMethod.MouseScrollDown) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, 50, 0, 0);
                        else if (Method == AccessMethod.MouseScrollLeft) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), -50, 0, 0, 0);
                        else if (Method == AccessMethod.MouseScrollRight) mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 50, 0, 0, 0);
                        else if (Method == AccessMethod.PrecisionScrollUp) 
                        { 
                            // The 400 ms pause holds the dragged position before release, which
                            // the normal scrolls do not do.
                            mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, -50, 0, 0);
                            System.Threading.Thread.Sleep(400);
                        }
                        else if (Method == AccessMethod.PrecisionScrollDown)
                        { 
                            mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 0, 50, 0, 0); 
                            System.Threading.Thread.Sleep(400);
                        }
                        else if (Method == AccessMethod.PrecisionScrollLeft)
                        {
                            mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), -50, 0, 0, 0);
                            System.Threading.Thread.Sleep(400);
                        }
                        else if (Method == AccessMethod.PrecisionScrollRight) 
                        { 
                            mouse_event((uint)(MouseEventFlags.LEFTDOWN | MouseEventFlags.MOVE), 50, 0, 0, 0);
                            System.Threading.Thread.Sleep(400);
                        }
                        Application.DoEvents();
                        
                        // Release comes after DoEvents so the control has processed the press and
                        // move before the button goes up.
                        mouse_event((uint)MouseEventFlags.LEFTUP, 0, 0, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("RemoteAccessBase.cs - Raise Mouse Event : " + ex.Message);
            }
        }
        #region Mouse API Delegation
        /// <summary>
        /// Bit values of the native mouse_event flags; they are ORed, for example LEFTDOWN | MOVE,
        /// to press and move in a single call.
        /// </summary>
        [Flags()]
        public enum MouseEventFlags
        {
            LEFTDOWN = 0x00000002,
            LEFTUP = 0x00000004,
            MIDDLEDOWN = 0x00000020,
            MIDDLEUP = 0x00000040,
            /// <summary>
            /// MOVE alone means the dx and dy passed to mouse_event are relative offsets; ABSOLUTE
            /// is declared but not used by this class.
            /// </summary>
            MOVE = 0x00000001,
            ABSOLUTE = 0x00008000,
            RIGHTDOWN = 0x00000008,
            RIGHTUP = 0x00000010
        }
        #endregion
        #endregion        
    }
}
