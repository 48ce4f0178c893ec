/*
 * Creates the properties object for a control from its type name. Three layer and scroll-bar types
 * are built directly. Any other name is looked up by reflection in the UI assembly file in the
 * same folder as the executing assembly, matching a class named after the type plus "Properties".
 * The shared instance comes from getInstance, and Dispose clears it so the next call makes a new
 * one. Failures are reported through HandleException.Process and yield null.
 */
using System;
using System.Reflection;
using System.IO;
using Agilent.Instrumentation.Framework.Core.Exceptions;


namespace Agilent.Instrumentation.Framework.Core.UIControlBase
{
    internal class UIPropertiesLoader : IDisposable
    {
        static UIPropertiesLoader _loader = null;

        public UIPropertiesLoader()
        {
        }
        
        public static UIPropertiesLoader getInstance()
        {
            if (_loader == null)
            {
                _loader = new UIPropertiesLoader();
            }
            return _loader;
        }


        /// <summary>
        /// Held only during one reflective lookup and set back to null on each exit path of that
        /// lookup.
        /// </summary>
        private static Assembly asm = null;


        public UIPropertiesBase CreatePropertiesClass(string strType,string strName, string strFormName)
        {
            string asmPath;
            AssemblyName name = null;

            // ToLower makes these three matches case-insensitive, so "UIMainLayer" and
            // "uimainlayer" both hit the first case.
            switch (strType.ToLower())
            {
                // UIMainLayer
                case "uimainlayer":
                    {
                        return new Agilent.Instrumentation.Framework.Core.UI.UIMainLayer.UIMainLayerProperties() { Name = strName, FormName = strFormName };
                    }

                // UIScrollLayer
                case "uiscrolllayer":
                    {
                        return new Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer.UIScrollLayerProperties() { Name = strName, FormName = strFormName }; 
                    }

                // UIVirtualScrollBar
                case "uivirtualscrollbar":
                    {
                        return new Agilent.Instrumentation.Framework.Core.UI.UIVirtualScrollBar.UIVirtualScrollBarProperties() { Name = strName, FormName = strFormName }; 

                    }
            }

            try
            {
                // determine the path of the UI assembly beside this one
                asmPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Agilent.Instrumentation.Framework.UI.dll");

                // create an assembly name out of the path
                name = new AssemblyName();
                // Setting CodeBase makes Assembly.Load load the file at that path.
                name.CodeBase = asmPath;

                asm = Assembly.Load(name);

                // search the loaded assembly for the added class
                Type[] allTypes = asm.GetTypes();
                for(int i = 0; i < allTypes.Length;++i)
                {
                    Type atype = allTypes[i];
                    // This match is case-sensitive and ignores the namespace. A strType of
                    // "UIButton" finds the first class named UIButtonProperties, while "uibutton"
                    // finds nothing.
                    if (atype.IsClass && atype.Name == strType + "Properties")
                    {
                        // A class without a public parameterless constructor leaves ctor null, and
                        // one not derived from UIPropertiesBase fails the cast. Both throw into
                        // the catch below, and the method returns null.
                        ConstructorInfo ctor = atype.GetConstructor(new Type[] { });
                        UIPropertiesBase prop = (UIPropertiesBase)ctor.Invoke(new object[] { });
                        prop.Name = strName;
                        prop.FormName = strFormName;
                        ctor = null;
                        asmPath = null;
                        name = null;
                        asm = null;
                        return prop;
                    }
                    else	
                    {
                        // not the right class, so go to the next one
                        continue;
                    }
                }
                // Reached when no class matched; execution then falls through to return null.
                HandleException.Process("No Base found: UIPropertiesLoader, CreatePropertiesClass");
            }
            catch (Exception e)
            {
                    HandleException.Process("UIPropertiesLoader.cs - CreatePropertiesClass : " + e.Message);
            }
            asmPath = null;
            name = null;
            asm = null;
            return null;
        }


        public void Dispose()
        {
            _loader = null;
            asm = null;
        }
    }
}
