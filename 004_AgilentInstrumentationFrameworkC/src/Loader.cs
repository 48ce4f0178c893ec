/*
 * Builds the application's user interface from XML files kept in a folder for the current screen
 * resolution. LoadUI(folder, splash) first registers every dialog file with AppLoader. It then
 * sets up the containers, either from the resolution's container file or as a full-screen default.
 * Last, it hands the four communication dialogs to LoadUI(string[]). That overload creates each
 * app and then calls LoadUIProperties, which walks the form's body and layer nodes recursively
 * through LoadLayer and creates controls in the app. The array overload writes progress to the
 * splash screen that LoadUI(folder, splash) stores, so that call has to come before
 * LoadSoftKeyboard, LoadMessageBox or any other direct use.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UICreation;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Menu;
using Agilent.Instrumentation.Framework.Core.CoreForm;

namespace Agilent.Instrumentation.Framework.Core
{
    /// <summary>
    /// Loads forms, containers, soft keyboards and message boxes from XML and creates their apps
    /// and controls through AppLoader and ContainerLoader.
    /// </summary>
    public class Loader : ILoader, IDisposable
    {
        private static Loader mLoader = null;
        private XmlDocument _xmlForm;
        private XmlNode FormNode;

        private XmlDocument _xmlStyle;
        private XmlNode StyleNode;

        //store list of static xml form.
        private List<string> listStaticXml = new List<string>();

        //place holder variable. to hold splash screen moved across from framework.cs
        private frmSplash _splashScreen;

        //needed to add support for HighRes monitors
        string Resolution_Prefix = Screen.PrimaryScreen.Bounds.Width.ToString() + "x" +
                                   Screen.PrimaryScreen.Bounds.Height.ToString();

        #region Constructors
        public Loader() { }
        #endregion

        /// <summary>
        /// Try to maintain singleton class
        /// </summary>
        public static Loader Instance
        {
            get
            {
                // The shared instance is created on first access. The public constructor can still
                // create other instances, and those do not share state with this one.
                if (mLoader == null) { mLoader = new Loader(); }

                return mLoader;
            }
        }

        #region ILoader Members
        public void Dispose()
        {
            DisposeXmlObject();
        }
        #endregion

        /// <summary>
        /// Registers all forms first because container start-up loading looks forms up in
        /// AppLoader.XMLForms. Its return value is whatever LoadUI(string[]) returns, which is
        /// always null.
        /// </summary>
        public string LoadUI(string FolderXmlPath, frmSplash SplashScreen)
        {
            //store communication dialog files
            List<string> listComm = new List<string>();
            
            // place holder variable. to hold splash screen moved across from framework.cs
            _splashScreen = SplashScreen;

            // added this to allow for HighRes monitors
            FolderXmlPath = FolderXmlPath + Resolution_Prefix;
            // The resolution is appended directly to the folder argument. For a folder "Xml/" on a
            // 1280x1024 screen, the search therefore runs in "Xml/1280x1024/".
            string[] allDirectories = Directory.GetFiles(FolderXmlPath + "/", "*.dlg.xml");

            foreach (string s in allDirectories)
            {
                // Removes the 8-character ".dlg.xml" suffix, then the folder part. For example
                // ".../1280x1024_PlateSetup.dlg.xml" gives
                // "1280x1024_PlateSetup".
                string FileName = Path.GetFileName(s.Remove(s.Length - 8, 8));

                //need to remove prefix from the FileName to get proper value, i.e. 1280x1024_RawDataPlot => RawDataPlot
                FileName = FileName.Replace(Resolution_Prefix + "_", "");

                //PlateSetup.dlg.xml is treated as static dialog
                if (FileName == "PlateSetup" || FileName == "ThermalProfile" || FileName == "RawDataPlot" || FileName == "RunNewRDP")
                {
                    // Only these four dialogs are fully loaded at start-up, and each path is kept
                    // once. Every other dialog is only registered by the call below.
                    if (!listComm.Contains(s))
                    {
                        listComm.Add(s);
                    }
                }

                // Every dialog file is registered under its name without the prefix, including the
                // four kept above.
                AppLoader.CreateXMLForm(FileName, s);
            }

            // The container file is named "<resolution>_container.xml" inside the resolution
            // folder, for example "1280x1024_container.xml".
            if (!(System.IO.File.Exists(FolderXmlPath + "/" + Resolution_Prefix + "_container.xml")))
            {
                //use default container if the resolution's "_container.xml" does not exist
                _splashScreen.LoadingLabel = "Loading Container Information...";

                // Without a container file, one full-screen container is added at the origin. Its
                // three flags have the same order as the defaultcontainer, savecontainer and
                // setActiveContainer attributes in LoadContainerItem.
                ContainerLoader.Container.Add(new ContainerBase("MainPanel", Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, 0, 0,
                                    ContainerDock.None, false, "Main"), true, true, true);
            }
            else
            {
                _splashScreen.LoadingLabel = "Loading Container Information...";
                LoadContainer(FolderXmlPath + "/" + Resolution_Prefix + @"_container.xml");
            }

            //Create default hidden container for task that does not specified a destination container. Back compatibility
            ContainerLoader.Container.Add(new ContainerBase("DefaultInternalDialogContainer", Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, 0, 0,
                                    ContainerDock.None, false, ""), false, false, false);
            
            // Builds the dialogs collected in listComm, now that their apps' forms and containers
            // exist.
            return LoadUI(listComm.ToArray()); 
        }

        /// <summary>
        /// Loading Soft Keyboard
        /// </summary>
        public void LoadSoftKeyboard(string FolderXmlPath, frmSplash SplashScreen)
        {
            // Any exception is reported and swallowed. A failure while loading the keyboard
            // therefore also skips the keypad.
            try
            {
                // added this to allow for HighRes monitors
                FolderXmlPath = FolderXmlPath + Resolution_Prefix;

                if (CoreSetting.SoftKeyboard.Keyboard.Enable)
                {
                string[] keyboardDirectories = Directory.GetFiles(FolderXmlPath, "*.kbd.xml");
                // The keyboard container is created with zero size and is docked at the bottom.
                // Its default form comes from the soft-keyboard settings.
                ContainerLoader.Container.Add(new ContainerBase(CoreForm.CoreForm.KEYBOARD_CONTAINER, 0, 0, 0, 0,
                                    ContainerDock.Bottom, false, CoreSetting.SoftKeyboard.Keyboard.DefaultForm), false, false, false);
                // The *.kbd.xml suffix is eight characters long like .dlg.xml, so LoadUI(string[])
                // derives the form name correctly.
                LoadUI(keyboardDirectories);
                }
                if (CoreSetting.SoftKeyboard.Keypad.Enable)
                {
                string[] keypadDirectories = Directory.GetFiles(FolderXmlPath, "*.kpd.xml");
                // The keypad gets its own zero-size container docked on the right.
                ContainerLoader.Container.Add(new ContainerBase(CoreForm.CoreForm.KEYPAD_CONTAINER, 0, 0, 0, 0,
                                    ContainerDock.Right, false, CoreSetting.SoftKeyboard.Keypad.DefaultForm), false, false, false);
                LoadUI(keypadDirectories);
                }
            }
            catch (Exception en)
            {
                HandleException.Process("Loader.cs - LoadSoftKeyboard() : " + en.Message);
            }
        }

        /// <summary>
        /// Loading Message Box dialogs
        /// </summary>
        public void LoadMessageBox(string FolderXmlPath)
        {
            try
            {
                // added this to allow for HighRes monitors
                FolderXmlPath = string.Format("{0}{1}", FolderXmlPath, Resolution_Prefix);

                // Message box files use the eight-character .msg.xml suffix, which the trimming in
                // LoadUI(string[]) relies on.
                string[] messageBoxDirectories = Directory.GetFiles(FolderXmlPath, "*.msg.xml");
                // All message boxes share one full-screen container whose default form comes from
                // the message box settings.
                ContainerLoader.Container.Add(new ContainerBase("DefaultInternalMsgBoxContainer", Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, 0, 0,
                                    ContainerDock.None, true, CoreSetting.MessageBox.DefaultForm), false, false, false);
                LoadUI(messageBoxDirectories);
            }
            catch (Exception en)
            {
                HandleException.Process("Loader.cs - LoadMessageBox() : " + en.Message);
            }
        }

        /// <summary>
        /// Exceptions from reading or parsing the file reach the caller. Errors inside the element
        /// walk are caught in LoadContainerItem.
        /// </summary>
        public void LoadContainer(string xmlContainer)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(xmlContainer);
            XmlNode itemNode = xDoc.DocumentElement;
            // The walk starts at the root element with no parent, so the root and all its
            // descendants are visited.
            LoadContainerItem(null, itemNode, xmlContainer);
        }

        /// <summary>
        /// Loading Dialogs
        /// </summary>
        public string LoadUI(string[] xmlFormList)
        {
            foreach (string s in xmlFormList)
            {
                _splashScreen.LoadingLabel = "Processing " +
                                             Path.GetFileName(s.Remove(s.Length - 8, 8)) +
                                             "...";

                string FileName = Path.GetFileName(s.Remove(s.Length - 8, 8));
                
                //need to remove prefix from the FileName to get proper value, i.e. 1280x1024_RawDataPlot => RawDataPlot
                FileName = FileName.Replace(Resolution_Prefix + "_", "");

                // The app must exist before the properties load, because LoadLayer looks up
                // AppLoader.Apps by this same name.
                AppLoader.CreateApp(FileName);
                LoadUIProperties(s);
            }
            // The result is always null.
            return null;
        }

        /// <summary>
        /// Releases the previous document, parses the given form, and builds controls from the
        /// first "body" element under the root. If there is no body, Item(0) is null; LoadLayer
        /// then reports the resulting exception and returns null.
        /// </summary>
        public object LoadUIProperties(string xmlFormFile)
        {
            DisposeXmlObject();
            _xmlForm = new XmlDocument();

            //Load .dlg.xml
            _xmlForm.Load(xmlFormFile);
            FormNode = _xmlForm.DocumentElement;

            // The path is passed with its suffix removed, so LoadLayer can turn the file name into
            // the app name.
            return LoadLayer(null, FormNode.SelectNodes("body").Item(0), xmlFormFile.Remove(xmlFormFile.Length - 8, 8));
        }
        #region Internal Methods
        /// <summary>
        /// Only clears the held XML references and returns null.
        /// </summary>
        private object LoadMainUI(string xmlMainFile)
        {
            DisposeXmlObject();
            return null;
        }

        #region XML Loading Methods
        /// <summary>
        /// Walks the container XML depth first. Children are reached through FirstChild and later
        /// siblings through NextSibling. Only elements named "container" create a ContainerBase;
        /// the root, comments and other nodes are only passed through. An exception is reported and
        /// ends this call, so the failing node's children and the siblings after it are skipped,
        /// while the caller carries on.
        /// </summary>
        private object LoadContainerItem(object Parent, XmlNode xmlchild, string xmlContainer)
        {
            string NodeName = String.Empty;
            EntranceType enType = EntranceType.Appear;
            string Name = String.Empty;
            string Dock = String.Empty;
            string showProp = String.Empty;
            string DefContainer = String.Empty;
            string SaveContainer = String.Empty;
            string DefForm = String.Empty;
            string ShowBorder = String.Empty;
            ContainerDock dcDock = ContainerDock.None;
            object ReturnParent = Parent;

            try
            {
                //load container from file
                NodeName = xmlchild.Name;
                if (NodeName == "container")
                {
                    // The type is parsed without regard to case. An unknown name throws and is
                    // handled by the catch below.
                    enType = (EntranceType)Enum.Parse(typeof(EntranceType), CXML.GetAttribute(xmlchild, "type"), true);
                    Name = CXML.GetAttribute(xmlchild, "name");
                    Dock = CXML.GetAttribute(xmlchild, "dock");
                    // A dock value that matches none of these cases leaves the container undocked.
                    switch (Dock.ToLower())
                    {
                        case "none":
                            dcDock = ContainerDock.None;
                            break;
                        case "bottom":
                            dcDock = ContainerDock.Bottom;
                            break;
                        case "top":
                            dcDock = ContainerDock.Top;
                            break;
                        case "left":
                            dcDock = ContainerDock.Left;
                            break;
                        case "right":
                            dcDock = ContainerDock.Right;
                            break;
                    }

                    ShowBorder = CXML.GetAttribute(xmlchild, "showborder");
                    // Showborder accepts "true" in any case. The flags below need exact values:
                    // "yes" for the container flags and "true" for startupLoad and
                    // LoadDefaultFormIfNull.
                    bool showborder = ShowBorder.ToLower() == "true" ? true : false;

                    DefContainer = CXML.GetAttribute(xmlchild, "defaultcontainer");
                    DefForm = CXML.GetAttribute(xmlchild, "defaultform");
                    bool defContainer;
                    if (DefContainer == "yes")
                    {
                        defContainer = true;
                    }
                    else
                        defContainer = false;

                    SaveContainer = CXML.GetAttribute(xmlchild, "savecontainer");
                    bool saveContainer;
                    if (SaveContainer == "yes")
                    {
                        saveContainer = true;
                    }
                    else
                        saveContainer = false;
                    // The string variable is reused here. saveContainer has already been computed
                    // from it, so this order must be kept.
                    SaveContainer = CXML.GetAttribute(xmlchild, "setActiveContainer");
                    bool setActiveContainer;
                    if (SaveContainer == "yes")
                    {
                        setActiveContainer = true;
                    }
                    else
                    {
                        setActiveContainer = false;
                    }

                    //Enable Startup Load
                    string strStartupLoad = CXML.GetAttribute(xmlchild, "startupLoad");
                    bool isStartupLoad = false;
                    if (strStartupLoad == "true")
                    {
                        isStartupLoad = true;
                    }
                    else
                    {
                        isStartupLoad = false;
                    }

                    //Enable Load Default Form If Null
                    string strLoadDefaultFormIfNull = CXML.GetAttribute(xmlchild, "LoadDefaultFormIfNull");
                    bool isLoadDefaultFormIfNull = false;
                    if (strLoadDefaultFormIfNull == "true")
                    {
                        isLoadDefaultFormIfNull = true;
                    }
                    else
                    {
                        isLoadDefaultFormIfNull = false;
                    }

                    //start load app into container if container task attached is startup load
                    ContainerLoader.Container.Add(new ContainerBase(enType, Name, Int32.Parse(CXML.GetAttribute(xmlchild, "width")), Int32.Parse(CXML.GetAttribute(xmlchild, "height")),
                                    Int32.Parse(CXML.GetAttribute(xmlchild, "x")), Int32.Parse(CXML.GetAttribute(xmlchild, "y")),
                                    dcDock, showborder, DefForm, isStartupLoad, isLoadDefaultFormIfNull), defContainer, saveContainer, setActiveContainer);
                    // Start-up loading needs the default form to have been registered by
                    // CreateXMLForm, because its path is read from AppLoader.XMLForms.
                    if (isStartupLoad)
                    {
                        AppLoader.CreateApp(DefForm);
                        LoadUIProperties(AppLoader.XMLForms[DefForm].AppPath);
                    }

                }

                // Children get ReturnParent. It is never reassigned here, so children and siblings
                // receive the same parent.
                if (xmlchild.HasChildNodes)
                    LoadContainerItem(ReturnParent, xmlchild.FirstChild, xmlContainer);
                if (xmlchild.NextSibling != null)
                    LoadContainerItem(Parent, xmlchild.NextSibling, xmlContainer);

                return ReturnParent;
            }
            catch (Exception en)
            {
                HandleException.Process("Loader.cs - LoadContainerItem() : " + en.Message);
                return null;
            }
        }

        /// <summary>
        /// Walks a form's XML depth first from the body element. Body and layer nodes each create a
        /// control in the app named after the file; the control returned becomes the parent for
        /// that node's children, while siblings keep the incoming parent. Any other node only
        /// continues the walk. An exception is reported and stops this call, which skips the
        /// failing node's children and later siblings.
        /// </summary>
        private object LoadLayer(object Parent, XmlNode xmlchild, string xmlForm)
        {
            // Setup default attribute value.
            string NodeName = string.Empty;
            string NodeName1 = string.Empty;
            string HandlerName = string.Empty;
            string Style = string.Empty;
            string LoadType = string.Empty;
            string Type = string.Empty;
            object ReturnParent = Parent;

            try
            {
                // Get Node Name
                NodeName = xmlchild.Name;
                NodeName1 = CXML.GetAttribute(xmlchild, "name");
                Type = CXML.GetAttribute(xmlchild, "type");

                // load style node file
                Style = CXML.GetAttribute(xmlchild, "style");

                // get form name by slipping appresolution.form.xml to form.xml;
                string FormName = Path.GetFileName(xmlForm);
                // added this to allow for HighRes monitors
                FormName = FormName.Replace(Resolution_Prefix + "_", "");

                if (NodeName.ToLower() == "body")
                {
                    // Load App Type
                    LoadType = CXML.GetAttribute(xmlchild, "loadtype");
                    // "singleton" in any case makes the app a singleton. Any other non-empty value
                    // clears it, and a missing attribute leaves the app's setting unchanged.
                    if (LoadType != string.Empty)
                    {
                        if (LoadType.ToLower() == "singleton")
                        {
                            AppLoader.Apps[FormName].SingletonForm = true;
                        }
                        else
                            AppLoader.Apps[FormName].SingletonForm = false;
                    }

                    // load form node file
                    HandlerName = CXML.GetAttribute(xmlchild, "handler");

                    // create control.
                    if (NodeName.ToLower().IndexOf("#comment") == -1)
                    {
                        // This control becomes the parent of the body's child nodes.
                        ReturnParent = AppLoader.Apps[FormName].CreateControl(Parent, Type, NodeName1, xmlchild, HandlerName, FormName);
                    }
                }
                else if (NodeName.ToLower() == "layer")
                {
                    // load form node file
                    HandlerName = CXML.GetAttribute(xmlchild, "handler");

                    // create control.
                    if (NodeName.ToLower().IndexOf("#comment") == -1)
                    {
                        ReturnParent = AppLoader.Apps[FormName].CreateControl(Parent, Type, NodeName1, xmlchild, HandlerName, FormName);
                    }
                }

                // Children are built under the newly created control. The next sibling is built
                // under the same parent as this node.
                if (xmlchild.HasChildNodes)
                    LoadLayer(ReturnParent, xmlchild.FirstChild, xmlForm);
                if (xmlchild.NextSibling != null)
                    LoadLayer(Parent, xmlchild.NextSibling, xmlForm);

                return ReturnParent;
            }
            catch (Exception en)
            {
                HandleException.Process("Loader.cs - LoadLayer() : " + en.Message);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Only drops the references to the loaded documents and nodes; nothing is closed or
        /// disposed.
        /// </summary>
        private void DisposeXmlObject()
        {
            _xmlForm = null;
            _xmlStyle = null;

            FormNode = null;
            StyleNode = null;
        }


        #endregion
    }
}
