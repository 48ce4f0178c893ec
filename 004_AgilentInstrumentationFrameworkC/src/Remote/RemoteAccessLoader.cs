/*
 * Loads a remote-access implementation at run time from a library beside the executing assembly
 * and keeps it in a static field. StartRemoteEngine acts only after CreateRemoteAccessClass has
 * stored that instance, and failures return null instead of throwing.
 */
namespace Agilent.Instrumentation.Framework.Core.Remote
{
	using System;
	using System.Reflection;
	using Agilent.Instrumentation.Framework.Core.Exceptions;

	public class RemoteAccessLoader
	{
		static  RemoteAccessLoader  _loader;
		/// <summary>
		/// Lazily creates one shared loader and returns it on every later call.
		/// </summary>
		public static   RemoteAccessLoader   getInstance() {
			if(_loader==null)
			{
				_loader=new RemoteAccessLoader();
			}

			return _loader;
		}
		private static   Assembly  asm=null;
		public static  RemoteAccessBase remote=null;

		public   RemoteAccessBase  CreateRemoteAccessClass() {
			string path;
			AssemblyName nameObj=null;

			try {
                path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/Agilent.Instrumentation.Framework.RemoteInterface.dll";
				nameObj=new AssemblyName();
				nameObj.CodeBase=path;

				try{
                    // A missing or unloadable library returns null here without any report through
                    // HandleException.
                    asm = Assembly.Load(nameObj);
				}
				catch{
					path=null;
					nameObj=null;
					asm=null;
					return null;
				}


				// Takes the first class named RemoteAccess. Without a parameterless constructor,
				// Invoke on the null result throws, and the outer catch reports it.
				foreach (  Type  t in  asm.GetTypes()) {
                    if (t.IsClass && t.Name == "RemoteAccess")
					{

						ConstructorInfo ctor=t.GetConstructor(new Type[0]);
						remote=(RemoteAccessBase)ctor.Invoke(new object[0]);
                        remote.BeginRemote();
						ctor=null;
                        path = null;
                        nameObj = null;
						asm=null;
						return remote;
					}
				}
				path=null;
				nameObj=null;
				asm=null;
				return null;
			}

			catch(Exception e){
                HandleException.Process("RemoteAccessLoader.cs - CreateRemoteAccessClass() : " + e.Message);
                return null;
			}
		}
        public void StartRemoteEngine()
        {
            // Does nothing if loading failed or never ran.
            if (remote != null)
                remote.StartEngine();
        }
	}
}
