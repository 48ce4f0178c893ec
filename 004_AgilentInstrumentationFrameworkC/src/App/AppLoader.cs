/*
 * Keeps two process-wide registries: form names mapped to XML paths, and the control loaders built
 * for those forms. Form definitions are registered first through CreateXMLForm. A loader is then
 * created on demand the first time AppCollection's string indexer is asked for a name that has an
 * XML entry but no loader yet. That path may show a centered loading-dialog container, builds the
 * loader through AppLoader.CreateApp, and loads UI properties from the registered XML path before
 * searching again. Lookups by index return null instead of throwing on a bad index.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Core.App
{
    internal class AppLoader
    {
        public AppLoader()
        {
        }

        /// <summary>
        /// Static, so every caller shares one loader list and one XML registry for the life of the
        /// process.
        /// </summary>
        private static AppCollection _appCols = new AppCollection();
        private static FormXMLCollection _appXMLCols = new FormXMLCollection();

        public static AppCollection Apps
        {
            get
            {
                return _appCols;
            }
        }

        public static FormXMLCollection XMLForms
        {
            get
            {
                return _appXMLCols;
            }
        }
       /// <summary>
       /// Appends without checking for an existing name; with duplicates, the string lookup in
       /// FormXMLCollection returns the first one added.
       /// </summary>
       public static void CreateXMLForm(string AppName, string XMLPath)
        {
            _appXMLCols.Add(AppName, XMLPath);
        }

        /// <summary>
        /// Create a Control Loader for current application and add it to the collection.
        /// </summary>
        /// <param name="AppName">Current application's name.</param>
        public static AppCollection CreateApp(string AppName)
        {
            Control.ControlLoader _loader = null;

            // Construction errors are logged through HandleException and swallowed, so the caller
            // gets back the shared static collection without the new loader rather than an
            // exception.
            try
            {   
                _loader = new Control.ControlLoader(AppName);              
                _appCols.Add(_loader);
                _loader = null;
                
            }
            catch (Exception ex)
            {
                HandleException.Process("Exception: AppLoader - CreatApp() : " + ex.Message);
                _loader = null;
            }
            return _appCols;
        }

    }
    internal class AppCollection : CollectionBase, IDisposable
    {
        private FormStatus _appStatus;
        public FormStatus AppStatus
        {
            get { return _appStatus; }
            set { _appStatus = value; }
        }

        /// <summary>
        /// Add Control Loader object to collection
        /// </summary>
        /// <param name="colApp">Control Loader object</param>
        public int Add(Control.ControlLoader colApp)
        {
            // Returns the index at which the loader was stored.
            return InnerList.Add(colApp);
        }
        /// <summary>
        /// Return Control Loader object
        /// </summary>
        /// <param name="Index">Index</param>
        /// <returns>Control Loader Object</returns>
        public Control.ControlLoader this[int Index]
        {
            get
            {
                // Any failure, such as an index outside 0..Count-1, yields null instead of an
                // exception, so callers must check for null.
                try
                {
                    return (Control.ControlLoader)List[Index]; 
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Return Control Loader object
        /// </summary>
        /// <param name="ControlName">Control name</param>
        /// <returns>Control Loader Oject</returns>
        public Control.ControlLoader this[string ControlName]
        {
            get
            {
                
                #region Set Application Loading Properties

                // First pass returns an already-built loader whose FormName matches exactly, with
                // a case-sensitive comparison.
                foreach (object item in List)
                {
                    Control.ControlLoader _item = (Control.ControlLoader)item;
                    if (_item.FormName == ControlName)
                        return _item;
                }

                    // With no loader yet, only names registered through AppLoader.CreateXMLForm
                    // are built on demand; any other name falls through to null.
                    if (AppLoader.XMLForms[ControlName] != null)
                    {
                        // The loading dialog is shown only when a loading-dialog container is
                        // configured and its default form already has a loader here. It is
                        // centered with integer division: on a 480x800 screen with a 200x100
                        // container, x = 240 - 100 = 140 and y = 400 - 50 = 350.
                        if (CoreSetting.loadingDialog.name != "" && isContainObject(ContainerLoader.Container[CoreSetting.loadingDialog.name].DefaultForm))
                        {
                            int height = ContainerLoader.Container[CoreSetting.loadingDialog.name].Height;
                            int width = ContainerLoader.Container[CoreSetting.loadingDialog.name].Width;
                            int y = Screen.PrimaryScreen.Bounds.Height / 2 - height / 2;
                            int x = Screen.PrimaryScreen.Bounds.Width / 2 - width / 2;
                            CoreForm.CoreForm.ShowContainer(CoreSetting.loadingDialog.name, true, new Point(x, y));
                        }
        
                        // The new loader is added to the static AppLoader.Apps list before its UI
                        // properties are loaded from the form's XML path.
                        AppLoader.CreateApp(ControlName);
                        Loader.Instance.LoadUIProperties(AppLoader.XMLForms[ControlName].AppPath);
                        
                        // This second pass finds the new loader only when this instance is the
                        // collection AppLoader.Apps returns; if CreateApp failed, nothing matches
                        // and null is returned.
                        foreach (object item in List)
                        {
                            Control.ControlLoader _item = (Control.ControlLoader)item;
                            if (_item.FormName == ControlName)
                                return _item;
                        }
                    }
                #endregion

                return null;
            }
        }

        /// <summary>
        /// Linear, case-sensitive scan over the loaders' form names that returns true on the first
        /// match.
        /// </summary>
        private bool isContainObject(string ControlName)
        {
            foreach (Control.ControlLoader obj in List)
            {
                if (obj.FormName == ControlName)
                {
                    return true;
                }
            }

            return false;
        }

        #region Dispose Function
        /// <summary>
        /// Releases the resources used by an instance of the entity.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
    internal class XMLFormApp
    {
        public string AppName = "";
        public string AppPath = "";
        public XMLFormApp()
        { }
    }
    internal class FormXMLCollection : CollectionBase, IDisposable
    {
        /// <summary>
        /// Add xml name object to collection
        /// </summary>
        /// <param name="FormName">Xml Name</param>
        public int Add(string FormName, string XMLPath)
        {
            // Wraps the pair in an XMLFormApp; duplicate names are stored as separate entries.
            XMLFormApp _app = new XMLFormApp();
            _app.AppName = FormName;
            _app.AppPath = XMLPath;
            return InnerList.Add(_app);
        }
        /// <summary>
        /// Return Xml name object
        /// </summary>
        /// <param name="Index">Index</param>
        /// <returns>Xml name oject</returns>
        public XMLFormApp this[int Index]
        {
            get
            {
                try
                {
                    return (XMLFormApp)List[Index];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Return Xml name object
        /// </summary>
        /// <param name="ControlName">Control name</param>
        /// <returns>Xml name oject</returns>
        public XMLFormApp this[string ControlName]
        {
            get
            {
                // Returns the first entry whose AppName matches exactly, or null when none does.
                foreach (XMLFormApp obj in List)
                {
                    if (obj.AppName == ControlName)
                    {
                        return obj;
                    }
                }
                return null;
            }
        }

        Dictionary<string, string> dictApp = new Dictionary<string, string>();

        #region Dispose Function
        /// <summary>
        /// Releases the resources used by an instance of the entity.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
