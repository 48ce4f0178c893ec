using System;
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Core.Remote.RemoteController
{
    /// <summary>
    /// RemoteControllerLoader Implemented Singleton design pattern.
    /// </summary>
    public class RemoteControllerLoader
    {
        /// <summary>
        /// Process-wide store of connections. Entries are added only after InitiateRemoting
        /// succeeds and removed only after Disconnect succeeds.
        /// </summary>
        static RemoteControllerCollection _RemoteControllerCols = new RemoteControllerCollection();

        static bool  blnIsRemotingForm= false;
        /// <summary>
        /// Specify the Remoting form it is.
        /// </summary>
        public static bool IsRemotingForm
        {
            get { return blnIsRemotingForm; }
            set { blnIsRemotingForm = value; }
        }

        static string strIsRemotingName = "";
        /// <summary>
        /// Specify the Remoting form name
        /// </summary>
        public static string IsRemotingName
        {
            get { return strIsRemotingName; }
            set { strIsRemotingName = value; }
        }

        /// <summary>
        /// Specify the Desktop Script Editor IP and Port to create remoting connection.
        /// </summary>
        /// <param name="IP">Desktop Script Editor IP Address</param>
        /// <param name="Port">Desktop Script Editor Port</param>
        /// <returns></returns>
        public static bool CreateRemotingConnection(string IP,int Port)
        {
            RemoteControllerBase rRemoteController = new RemoteControllerBase();
            // The IP alone is the key, so two connections to one IP on different ports share a
            // name and name lookups find only the first.
            rRemoteController.ConnectionName = IP;

            bool bln = rRemoteController.InitiateRemoting(IP, Port);
            if (bln)
            {
                _RemoteControllerCols.Add(rRemoteController);
            }
            else
            {
                // A failed attempt is disconnected and never stored, so the collection only
                // receives connections whose InitiateRemoting returned true.
                rRemoteController.Disconnect();
                rRemoteController = null;
            }

            return bln;
        }


        /// <summary>
        /// Close the specified Remote Control connection.
        /// </summary>
        /// <param name="ConnectionName">Specify the connection name.</param>
        /// <returns>Returns whether ConnectionName is disconnected or not.</returns>
        public static bool Disconnect(string ConnectionName)
        {
            // An unknown name makes the indexer return null; the NullReferenceException that
            // follows is caught and reported as false.
            try
            {
                //-- close Remote Controller connection.
                if (_RemoteControllerCols[ConnectionName].Disconnect())
                {
                    object o = _RemoteControllerCols[ConnectionName];
                    o = null;
                    //-- Remote Remote Controller from Collection
                    _RemoteControllerCols.Remove(ConnectionName);
                    //-- return
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets all remote control connection in collection.
        /// </summary>
        public static RemoteControllerCollection  RemoteController
        {
            // Returns the shared collection itself, so changes made through it are seen by every
            // caller.
            get { return _RemoteControllerCols; }
        }
    }
}
