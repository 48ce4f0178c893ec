/*
 * Loads the communication layer at run time. CommLoader, reached through a lazily created single
 * instance, loads a DLL from beside the executing assembly and finds a class named CommLayer. It
 * constructs that class as a CommBase, starts it with BeginComm and keeps it in the static comm
 * field. Each failure path returns null instead of throwing.
 */
using System;
using System.Reflection;
using System.IO;

using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Core.CommLayer
{
      /// <summary>
      /// The loaded CommLayer class must derive from this; BeginComm runs right after
      /// CreateCommClass constructs it.
      /// </summary>
      public abstract class CommBase
    {
          /// <summary>
          /// Method invoked when the communication layer is loaded.
          /// </summary>
          public virtual void BeginComm() { }
    }

    internal class CommLoader
    {
        private static Assembly asm = null;

        public static CommBase comm = null;
        private static CommLoader _loader;

        public static CommLoader getInstance()
        {
            if (_loader == null)
            {      
                _loader = new CommLoader();
            }
            return _loader;
        }

        /// <summary>
        /// Creates an instance of the Comm class.
        /// </summary>
        public CommBase CreateCommClass()
        {
            string strAsm = null;
            AssemblyName objAsmName = null;

            try
            {
                // prepare to load the DLL
                strAsm = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/Agilent.Instrumentation.Framework.Comm.dll";

                // create an assembly name for our DLL
                objAsmName = new AssemblyName();
                objAsmName.CodeBase = strAsm;

                // load our DLL
                try
                {
                    // A missing or unloadable DLL returns null here without going through
                    // HandleException.
                    asm = Assembly.Load(objAsmName);
                }
                catch
                {
                    strAsm = null;
                    objAsmName = null;
                    asm = null;

                    return null;
                }

                // look for the "CommLayer" class among the DLL's types
                foreach (Type type in asm.GetTypes())
                {
                    // Only the first class named CommLayer is used. It needs a public
                    // parameterless constructor and must derive from CommBase; otherwise the null
                    // constructor or failed cast throws, and the outer catch logs it and returns
                    // null.
                    if (type.IsClass && type.Name == "CommLayer")
                    {
                        System.Reflection.ConstructorInfo ci = type.GetConstructor(new Type[] { });
                        // Stored in the static comm field, so each successful call replaces the
                        // previous instance.
                        comm = (CommBase)ci.Invoke(new object[] { });
                        comm.BeginComm();

                        ci = null;
                        strAsm = null;
                        objAsmName = null;
                        asm = null;
                        return comm;
                    }
                }

              strAsm = null;
              objAsmName = null;
              asm = null;
                return null;
            }
            catch (Exception ex)
            {
                HandleException.Process("CommLoader.cs - CreateCommClass() : " + ex.Message);
                return null;
            }
            
        }
    }
}
