using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Control;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using LoadedCollection = Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.LoadedCollection;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

using System.Drawing;


namespace Agilent.Instrumentation.Framework.Core.App
{
    /// <summary>
    /// Implements the Application methods that can be overridden by developer.
    /// </summary>
    public abstract class AppBase
    {
        /// <summary>
        /// Starts empty rather than null until a plugin class name is assigned.
        /// </summary>
        private string strPluginClassName = "";

        /// <summary>
        /// Directory of the executing assembly. Message box icon paths are built from it together
        /// with AppSetting.AppFolder.
        /// </summary>
        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Method Invoked when data is passed from a call on screen transition
        /// </summary>       
        public virtual void OnDataFromPreviousForm(params object[] objParams) { }
        /// <summary>
        /// Method invoked when the Screen loads.
        /// </summary>
        public virtual void OnLoad() { }
        /// <summary>
        /// Method invoked when the Screen works as Singleton.
        /// </summary>
        public virtual void OnSingletonReload() { }
        /// <summary>
        /// Method invoked when the Screen is disposed.
        /// </summary>
        public virtual void OnDispose() { }
        /// <summary>
        /// Method invoked when the save data for the Screen comes.
        /// </summary>
        public virtual void OnSavePage() { }
        /// <summary>
        /// Method invoked when the leave data for the Screen comes.
        /// </summary>
        public virtual void OnLeavePage() { }
        /// <summary>
        /// Method invoked when the Screen loads and Recall data from history.
        /// </summary>
        public virtual void OnRecall_FromHistory(params Object[] args) { }

        /// <summary>
        /// Method invoked when the status of Container changes.
        /// </summary>
        /// <param name="Visible">Container status. (True : Container Shows, False : Container Hide)</param>
        /// <param name="objParams">Parameters</param>
        public virtual void OnContainerVisible(bool Visible, params Object[] objParams) { }
        /// <summary>
        /// Method invoked when call sliding animation method for Container.
        /// </summary>
        /// <param name="show">parameter to determine a status of Container ( true : about to be shown, false : about to be hided)</param>
        public virtual void OnContainerBeginScroll(bool show) { }
        /// <summary>
        /// Method invoked when sliding animation of Container ends.
        /// </summary>
        /// <param name="show">parameter to determine a status of Container ( true : last status is shown, false : last status is hided)</param>
        public virtual void OnContainerEndScroll(bool show) { }
        /// <summary>
        /// Method invoked when call sliding animation method for Container.
        /// </summary>
        /// <param name="show">parameter to determine a status of Container ( true : about to be shown, false : about to be hided)</param>
        public virtual void OnContainerBeginSlide(bool show) { }
        /// <summary>
        /// Method invoked when sliding animation of Container ends.
        /// </summary>
        /// <param name="show">parameter to determine a status of Container ( true : last status is shown, false : last status is hided)</param>
        public virtual void OnContainerEndSlide(bool show) { }

        /// <summary>
        /// get / set ComponentLock
        /// </summary>
        public bool ComponentLock
        {
            get
            {
                return CoreForm.CoreForm.LockBaseComponent;
            }
            set
            {
                CoreForm.CoreForm.LockBaseComponent = value;
            }
        }

        /// <summary>
        /// get / set DialogComponentLock
        /// </summary>
        public bool DialogComponentLock
        {
            get
            {
                return CoreForm.CoreForm.LockDialogComponent;
            }
            set
            {
                CoreForm.CoreForm.LockDialogComponent = value;
            }
        }

        private SmoothListbox _PluginObject;
        /// <summary>
        /// Set the current plugin object
        /// </summary>
        public SmoothListbox PluginObject
        {
            set
            {
                try
                {
                    _PluginObject = value;
                    // Caches the plugin's loaded-control collection for colControls. A null value
                    // throws here, and the exception is only reported, which leaves colControls
                    // unchanged.
                    _colAppForCurrentContainer = _PluginObject.CurrentLoadedControls;
                }
                catch (Exception ex)
                {
                    HandleException.Process("AppBase.cs - SetPluginObject() : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Set the current plugin's class name
        /// </summary>
        public string PluginClassName
        {
            get { return strPluginClassName; }
            set 
            {
                try
                {
                    strPluginClassName = value;
                }
                catch (Exception ex)
                {
                    HandleException.Process("AppBase.cs - SetPluginClassName() : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets a History stack count.
        /// </summary>
        public int HistoryCount
        {
            get { return CoreForm.CoreForm.HistoryCount; }
        }

        /// <summary>
        /// Gets a Previous screen name.
        /// </summary>
        public String PreviousPageName
        {
            get { return CoreForm.CoreForm.PreviousPageName; }
        }   
    
        /// <summary>
        /// Gets a form object.
        /// </summary>
        protected System.Windows.Forms.Control Form
        {
            get
            {
                // Assumes the plugin object hosts the form as the first child of its first child.
                // It throws if PluginObject was never set or that nesting is absent.
                return _PluginObject.Controls[0].Controls[0];
            }
        }

        /// <summary>
        /// Contains all loaded Controls in current Container.
        /// </summary>
        private LoadedCollection _colAppForCurrentContainer = null;
        /// <summary>
        /// Gets all of controls are loaded in current container.
        /// </summary>
        protected LoadedCollection colControls
        {
            // Null until PluginObject has been set successfully.
            get { return _colAppForCurrentContainer; }
        }

        #region Form Loading & Change functions
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="FormName">form name</param>       
        /// <param name="objParams">pass data object to next screen.</param>
        protected void LoadForm(string FormName, params object[] objParams)
        {
            // Overloads without a container name target the default container. The current page is
            // saved to history unless SaveCurrentPage says otherwise.
            CoreForm.CoreForm.LoadForm(ContainerLoader.Container.DefaultContainer, FormName, true, objParams);
        }
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="FormName">form name</param>       
        /// <param name="SaveCurrentPage">save current screen for history stack(previous screen button use) or not.</param>
        /// <param name="objParams">pass data object to next screen.</param>
        protected void LoadForm(string FormName, bool SaveCurrentPage, params object[] objParams)
        {
            CoreForm.CoreForm.LoadForm(ContainerLoader.Container.DefaultContainer, FormName, SaveCurrentPage, true, objParams);            
        }
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="FormName">form name</param>
        protected void LoadForm(string FormName)
        {
            // Passes no ShowMessage flag or parameters, unlike the other overloads.
            CoreForm.CoreForm.LoadForm(ContainerLoader.Container.DefaultContainer, FormName, true);           
        }
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="FormName">form name</param>
        /// <param name="SaveCurrentPage">save current screen for history stack(previous screen button use) or not.</param>
        protected void LoadForm(string FormName, bool SaveCurrentPage)
        {
            // An empty array is passed explicitly so that this resolves to the overload taking
            // ShowMessage and parameters.
            CoreForm.CoreForm.LoadForm(ContainerLoader.Container.DefaultContainer, FormName, SaveCurrentPage, true,  new Object[]{} );
        }
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="Container">container name for load the next form on.</param>
        /// <param name="FormName">form name</param>
        protected void LoadForm(string Container, string FormName)
        {
            CoreForm.CoreForm.LoadForm(Container, FormName, true);            
        }
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="Container">container name for load the next form on.</param>
        /// <param name="FormName">form name</param>
        /// <param name="SaveCurrentPage">save current screen for history stack(previous screen button use) or not.</param>
        protected void LoadForm(string Container, string FormName, bool SaveCurrentPage)
        {            
            CoreForm.CoreForm.LoadForm(Container, FormName, SaveCurrentPage, true, new Object[] { });
        }
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="Container">container name for load the next form on.</param>
        /// <param name="FormName">form name</param>
        /// <param name="SaveCurrentPage">save current screen for history stack(previous screen button use) or not.</param>
        /// <param name="ShowMessage">show loading message or not.</param>
        /// <param name="objParams">pass data object to next screen.</param>
        public void LoadForm(string Container, string FormName, bool SaveCurrentPage, bool ShowMessage, params object[] objParams) 
        {   
            CoreForm.CoreForm.LoadForm(Container, FormName, SaveCurrentPage, ShowMessage, objParams);           
        }
        /// <summary>
        /// Load next screen.
        /// </summary>
        /// <param name="Container">container name for load the next form on.</param>
        /// <param name="FormName">form name</param>
        /// <param name="objParams">pass data object to next screen.</param>
        protected void LoadForm(string Container, string FormName, params object[] objParams)
        {
            // Always saves history and shows the loading message.
            CoreForm.CoreForm.LoadForm(Container, FormName, true, true, objParams);
        }            
        #endregion
                
        #region Keyboard/Keypad related Functions
        /// <summary>
        /// Open keyboard.
        /// </summary>        
        protected void ShowKeyboard()
        {
            // A null control and a null form name mean there is no target textbox and no
            // replacement XML layout.
            CoreForm.CoreForm.ShowKeyboard(null, null);
        }
        /// <summary>
        /// Open keyboard.
        /// </summary>
        /// <param name="KeyboardForm">replaced KeyboardForm that must be wrote with xml format.</param>
        protected void ShowKeyboard(string KeyboardForm)
        {
            CoreForm.CoreForm.ShowKeyboard(null, KeyboardForm);
        }
        /// <summary>
        /// Open keyboard.
        /// </summary>
        /// <param name="ctrl">textbox that will fill with input data from keyboard.</param>
        protected void ShowKeyboard(System.Windows.Forms.Control ctrl)
        {
            CoreForm.CoreForm.ShowKeyboard(ctrl, null);
        }
        /// <summary>
        /// Open keyboard.
        /// </summary>
        /// <param name="ctrl">textbox that will fill with input data from keyboard.</param>
        /// <param name="KeyboardForm">replaced KeyboardForm that must be wrote with xml format.</param>
        protected void ShowKeyboard(System.Windows.Forms.Control ctrl, string KeyboardForm)
        {
            CoreForm.CoreForm.ShowKeyboard(ctrl, KeyboardForm);
        }
        /// <summary>
        /// Hide keyboard.
        /// </summary>
        protected void HideKeyboard()
        {
            CoreForm.CoreForm.HideKeyboard();
        }
        /// <summary>
        /// Open keypad.
        /// </summary>        
        protected void ShowKeypad()
        {
            // A null control and a null form name mean there is no target textbox and no
            // replacement XML layout.
            CoreForm.CoreForm.ShowKeypad(null, null);
        }
        /// <summary>
        /// Open keypad.     
        /// </summary>
        /// <param name="KeypadForm">replaced KeypadForm that must be wrote with xml format.</param>
        protected void ShowKeypad(string KeypadForm)
        {
            CoreForm.CoreForm.ShowKeypad(null, KeypadForm);
        }
        /// <summary>
        /// Open keypad.     
        /// </summary>
        /// <param name="ctrl">textbox that will fill with input data from keypad.</param>
        protected void ShowKeypad(System.Windows.Forms.Control ctrl)
        {
            CoreForm.CoreForm.ShowKeypad(ctrl, null);
        }
        /// <summary>
        /// Open keypad.     
        /// </summary>
        /// <param name="ctrl">textbox that will fill with input data from keypad.</param>
        /// <param name="KeypadForm">replaced KeypadForm that must be wrote with xml format.</param>
        protected void ShowKeypad(System.Windows.Forms.Control ctrl, string KeypadForm)
        {
            CoreForm.CoreForm.ShowKeypad(ctrl, KeypadForm);
        }
        /// <summary>
        /// Hide keypad.     
        /// </summary>
        protected void HideKeypad()
        {
            CoreForm.CoreForm.HideKeypad();
        }            
        #endregion
        #region Dialog related fuctions

        /// <summary>
        /// Open dialog.
        /// </summary>
        /// <param name="FormName">
        ///     To use dialog, register the dialog form infomation at the DIalog.xml file.
        ///     Dialog.xml file is installed root folder with device application.
        /// </param>
        /// <returns>Selected button's dialog result.</returns>
        protected DialogResult LoadDialog(string FormName)
        {
            return CoreForm.CoreForm.LoadDialog(FormName);
        }
        /// <summary>
        /// Open dialog and pass parameters.
        /// </summary>
        /// <param name="FormName">To use dialog, register the dialog form infomation at the DIalog.xml file. Dialog.xml file is installed root folder with device application.</param>
        /// <param name="args">Parameters object</param>
        /// <returns>Selected button's dialog result.</returns>
        protected DialogResult LoadDialog(string FormName, params Object[] args)
        {
            return CoreForm.CoreForm.LoadDialog(FormName, args);
        }
        /// <summary>
        /// Open dialog and pass parameters with a plugin class reference.
        /// </summary>
        /// <param name="FormName">Dialog form name</param>
        /// <param name="refPluginClass">Plugin class reference</param>
        /// <param name="args">Parameters object</param>
        /// <returns>Selected button's dialog result.</returns>
        protected DialogResult LoadDialog(string FormName, ref Object refPluginClass, params Object[] args)
        {
            return CoreForm.CoreForm.LoadDialog(FormName, ref refPluginClass, args);   
        }

        /// <summary>
        /// manual closing of dialog. 
        /// </summary>
        /// <param name="dialogResult">DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</param>
        protected void CloseDialog(DialogResult dialogResult)
        {
            // Closing defaults to disposing the dialog.
            CloseDialog(dialogResult, true);
        }
        /// <summary>
        /// manual closing of dialog.
        /// </summary>
        /// <param name="dialogResult">DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</param>
        /// <param name="DisposeOnClose">If FormClosingEvent called, current Dialog will dispose.</param>
        protected void CloseDialog(DialogResult dialogResult, bool DisposeOnClose)
        {
            CoreForm.CoreForm.CloseDialog(dialogResult, DisposeOnClose);
        }
        #endregion
        #region Container related functions
        /// <summary>
        /// Scroll Container (this functions use scrolling animation.)
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="ptCurrent">Current Location</param>
        /// <param name="ptAbsolute">Absolute Location (before Container slid)</param>
        public void ScrollContainer(string ContainerName, Point ptCurrent, Point ptAbsolute)
        {
            CoreForm.CoreForm.ScrollContainer(ContainerName, ptCurrent, ptAbsolute);
        }

        /// <summary>
        /// Slide Container (this functions use sliding animation.)
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="Show">determine a status of Container ( true : Shows, false : Hides )</param>
        /// <remarks>
        /// Container's configuration at container.xml file is must be this
        /// <container name="Drawer" show="true" Display="Peek" preset="74,90" 
        ///    DefaultForm="SideMenu" ListForm="SideMenu" positioning="Absolute" 
        ///    enablespring="true" RememberState="true" entranceStyle="FromBottomRight" 
        ///    StyleAnimationForm="Sliding" DropShadow_Style="LeftRightBottom" />
        /// </remarks>
        public void SlideContainer(string ContainerName, bool Show)
        {
            CoreForm.CoreForm.SlideContainer(ContainerName, Show);
        }

        /// <summary>
        /// Slide Container (this functions use sliding animation.)
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="Show">determine a status of Container ( true : Shows, false : Hides )</param>
        /// <param name="InitialLocation">Initialized Location of Container</param>
        /// <param name="DockType">Docking Style (LeftBottom, LeftTop, RightBottom, RightTop)</param>
        public void SlideContainer(string ContainerName, bool Show, Point InitialLocation, EntranceType DockType)
        {
            CoreForm.CoreForm.SlideContainer(ContainerName, Show, InitialLocation, DockType);
        }

        /// <summary>
        /// Slide Container (this functions use sliding animation.)
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="Show">determine a status of Container ( true : Shows, false : Hides )</param>
        /// <param name="InitialLocation">Initialized Location of Container</param>
        /// <param name="DockType">Docking Style (LeftBottom, LeftTop, RightBottom, RightTop)</param>
        /// <param name="HideOnLostFocus">If set true, current Container will hide unless Container is focused.</param>
        public void SlideContainer(string ContainerName, bool Show, Point InitialLocation, EntranceType DockType, bool HideOnLostFocus)
        {
            CoreForm.CoreForm.SlideContainer(ContainerName, Show, InitialLocation, DockType, HideOnLostFocus);
        }

        /// <summary>
        /// Slide Container (this functions use sliding animation.)
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="Show">determine a status of Container ( true : Shows, false : Hides )</param>
        /// <param name="InitialLocation">Initialized Location of Container</param>
        /// <param name="DockType">Docking Style (LeftBottom, LeftTop, RightBottom, RightTop)</param>
        /// <param name="HideOnLostFocus">If set true, current Container will hide unless Container is focused.</param>
        /// <param name="height">Height of container</param>
        public void SlideContainer(string ContainerName, bool Show, Point InitialLocation, EntranceType DockType, bool HideOnLostFocus, int height)
        {
            CoreForm.CoreForm.SlideContainer(ContainerName, Show, InitialLocation, DockType, HideOnLostFocus, height);
        }

        /// <summary>
        /// Show Container
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="Show">determine a status of Container ( true : Shows, false : Hides )</param>
        public void ShowContainer(string ContainerName, bool Show)
        {
            CoreForm.CoreForm.ShowContainer(ContainerName, Show);
        }

        /// <summary>
        /// Show Container
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="Show">determine a status of Container ( true : Shows, false : Hides )</param>
        /// <param name="Location">Initial Location</param>
        public void ShowContainer(string ContainerName, bool Show, Point Location)
        {
            CoreForm.CoreForm.ShowContainer(ContainerName, Show, Location);
        }

        /// <summary>
        /// Show Container
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <param name="Show">determine a status of Container ( true : Shows, false : Hides )</param>
        /// <param name="Location">Initial Location</param>
        /// <param name="objParams">pass Parameters object to Container Container.</param>
        public void ShowContainer(string ContainerName, bool Show, Point Location, params Object[] objParams)
        {
            CoreForm.CoreForm.ShowContainer(ContainerName, Show, Location, objParams);
        }

        #endregion
                
        #region Loading Message functions
        /// <summary>
        /// Open loading message.
        /// </summary>
        /// <param name="Title">Title</param>
        protected void ShowLoadingMessage(string Title)
        {
            // A zero size is passed when the caller gives none.
            CoreForm.CoreForm.LoadMessage(Title, new Size(0,0));
        }
        /// <summary>
        /// Open loading message.
        /// </summary>
        /// <param name="Title">Title</param>
        /// <param name="Size">Size</param>
        protected void ShowLoadingMessage(string Title, Size Size)
        {
            CoreForm.CoreForm.LoadMessage(Title, Size);
        }
        /// <summary>
        /// Close loading message.
        /// </summary>
        protected void CloseLoadingMessage()
        {
            CoreForm.CoreForm.CloseMessage();
        }
        #endregion
        #region MessageBox relate functions
        /// <summary>
        /// Open message box.
        /// </summary>
        /// <param name="Message">message</param>
        /// <param name="Title">title</param>
        /// <returns>DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</returns>
        protected DialogResult ShowMessageBox(string Message, string Title)
        {
            // Defaults to an OK button with a darkened background.
            return ShowMessageBox(Message, Title, ButtonType.OK, true);
        }
        /// <summary>
        /// Open message box.
        /// </summary>
        /// <param name="Message">message</param>
        /// <param name="buttonType">ok, cancel, yes, no</param>
        /// <returns>DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</returns>
        protected DialogResult ShowMessageBox(string Message, string Title, ButtonType buttonType)
        {
            return ShowMessageBox(Message, Title, buttonType, true);
        }

        /// <summary>
        /// Open message box.
        /// </summary>
        /// <param name="Message">message</param>        
        /// <param name="iconType">icon type (warning, info, stop, error)</param>
        /// <param name="buttonType">ok, cancel, yes, no</param>
        /// <returns>DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</returns>
        protected DialogResult ShowMessageBox(string Message, string Title, MessageBoxIcon iconType, ButtonType buttonType)
        {
            return ShowMessageBox(Message, Title, iconType, buttonType, true);
        }
        /// <summary>
        /// Open message box.
        /// </summary>
        /// <param name="Message">message</param>
        /// <param name="buttonType">ok, cancel, yes, no</param>
        /// <param name="DarkenBackground">darken background if true</param>
        /// <returns>DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</returns>
        protected DialogResult ShowMessageBox(string Message, string Title, ButtonType buttonType, bool DarkenBackground)
        {
            // Supplies MessageBoxIcon.None, which the final overload renders with the information
            // icon.
            return ShowMessageBox(Message, Title, MessageBoxIcon.None, buttonType, DarkenBackground);
        }

        /// <summary>
        /// Open message box.
        /// </summary>
        /// <param name="Message">message</param>
        /// <param name="Title">title</param>
        /// <param name="iconType">icon type (warning, info, stop, error)</param>
        /// <param name="buttonType">ok, cancel, yes, no</param>
        /// <param name="DarkenBackground">darken background if true</param>
        /// <returns>DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</returns>
        protected DialogResult ShowMessageBox(string Message, string Title, MessageBoxIcon iconType, ButtonType buttonType, bool DarkenBackground)
        {
            // Defaults to buttonLock false.
            return ShowMessageBox(Message, Title, iconType, buttonType, DarkenBackground, false);
        }
                
        /// <summary>
        /// Open message box.
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="title">title</param>
        /// <param name="iconType">icon type (warning, info, stop, error)</param>
        /// <param name="buttonType">ok, cancel, yes, no</param>
        /// <param name="darkenBackground">lock user input if true, darken background if true</param>
        /// <param name="buttonLock">lock user input if true (NA)</param>
        /// <returns>DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</returns>
        public DialogResult ShowMessageBox(string message, string title, MessageBoxIcon iconType, ButtonType buttonType, bool darkenBackground, bool buttonLock)
        {
            // A null form asks CoreForm to use its default message box form.
            return ShowMessageBox(message, title, iconType, buttonType, darkenBackground, buttonLock, null);
        }
        /// <summary>
        /// Open message box.
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="title">title</param>
        /// <param name="iconType">icon type (warning, info, stop, error)</param>
        /// <param name="buttonType">ok, cancel, yes, no</param>
        /// <param name="darkenBackground">lock user input if true, darken background if true(NA)</param>
        /// <param name="buttonLock">lock user input if true (NA)</param>
        /// <param name="messageBoxForm">load messagebox form xml</param>
        /// <returns>DialogResult (OK, Cancel, Yes, No, Abort, Retry, Ignore).</returns>
        protected DialogResult ShowMessageBox(string message, string title, MessageBoxIcon iconType, ButtonType buttonType, bool darkenBackground, bool buttonLock, string messageBoxForm)
        {
            // The path and color stay empty for icon types without a case, such as Error and Hand.
            // The box is still shown, but with no icon or text color.
            string ImgPath = string.Empty;
            Color TextColor = Color.Empty;

            // Each handled icon type picks both an image file and a text color.
            switch (iconType)
            {
                case MessageBoxIcon.Warning:
                    ImgPath = path + AppSetting.AppFolder +  "Images/Icon_Exclamation.png";
                    TextColor = Color.Orange;
                    break;
                case MessageBoxIcon.Stop:
                    ImgPath = path + AppSetting.AppFolder + "Images/Icon_hand.png";
                    TextColor = Color.Red;
                    break;
                case MessageBoxIcon.Question:
                    ImgPath = path + AppSetting.AppFolder +  "Images/Icon_Question.png";
                    TextColor = Color.Gray;
                    break;
                case MessageBoxIcon.None:
                case MessageBoxIcon.Information:
                    ImgPath = path + AppSetting.AppFolder + "Images/Icon_Asterisk.png";
                    TextColor = Color.Gray;
                    break;
                default:
                    break;
            }

            // The order of the object array is part of the contract with the message box form:
            // message, title, color, image path, button type, lock.
            return CoreForm.CoreForm.LoadMessageBox(messageBoxForm, new Object[]{message, title, TextColor, ImgPath, buttonType, buttonLock} );
        }   
        #endregion

        /// <summary>
        /// Get Form Name of Container.
        /// </summary>
        /// <param name="ContainerName">Container name</param>
        /// <returns>form name.</returns>
        public string GetFormName(string ContainerName)
        {
            // Reads the current form from the named container. It assumes the container exists.
            return ContainerLoader.Container[ContainerName].CurrentLoadedForm;
        }       
        /// <summary>
        /// History Stack went back to previous screen.
        /// </summary>
        protected void RequestPreviousPage()
        {
            // A null value means no parameters are passed back to the previous screen.
            CoreForm.CoreForm.OnBack(null);
        }

        /// <summary>
        /// History Stack went back to previous screen.
        /// </summary>
        /// <param name="args">pass parameters</param>
        protected void RequestPreviousPage(params object[] args)
        {
            CoreForm.CoreForm.OnBack(args);
        }

        /// <summary>
        /// Create New Instance
        /// </summary>
        /// <param name="Form">Form Name</param>
        /// <returns>Created control</returns>
        protected System.Windows.Forms.Control CreateInstance(string Form)
        {
            return CoreForm.CoreForm.CreateInstances(Form);
        }

        /// <summary>
        /// Delete Instance
        /// </summary>
        /// <param name="control">Control to delete</param>
        protected void DeleteInstance(System.Windows.Forms.Control control)
        {
            CoreForm.CoreForm.DeleteInstances(control);
        }

        /// <summary>
        /// Clear History Stack
        /// </summary>        
        protected void ClearHistoryStack()
        {
            CoreForm.CoreForm.ClearHistoryStack();
        }        
        
        /// <summary>
        /// Exit Application
        /// </summary>
        protected void ExitApp()
        {
            CoreForm.CoreForm.ExitApp();
        }
    }
}
