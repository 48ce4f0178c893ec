/*
 * Extends CommBase so that starting communication also loads the connection list, taken from
 * Connection.xml in the communication folder beside the running assembly.
 */
using System.IO;
using System.Reflection;

using Agilent.Instrumentation.Framework.Comm.Connection;
using Agilent.Instrumentation.Framework.Core.CommLayer;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Comm
{
    public class CommLayer : CommBase
    {
        #region Field

        /// <summary>
        /// Directory of the executing assembly, computed once when the class is first used.
        /// </summary>
        public static string Path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        #endregion

        #region Constructor

        public CommLayer()
        {
        }

        #endregion

        #region Public Method
		
		#region Abstract Method
		
		#region Port
        public override void BeginComm()
        {
            base.BeginComm();

            string ConnectionXml = "";
            // The path is joined by plain concatenation with no separator added, so any separators
            // come from CommSetting.CommFolder itself.
            ConnectionXml = Path + CommSetting.CommFolder + "Connection.xml";
            ConnectionLoader.LoadConnection(ConnectionXml);
        }

		#endregion
		
		#endregion
		#endregion
    }
}
