/*
 * Holds the active client threads in a non-generic list, with add, remove by ConnectionName and
 * lookups by index or name.
 */
using System;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Comm.TCPServer
{
	public class TCPServerCollection : System.Collections.CollectionBase
	{

        public int Add(TCPServerClientThread ClientThread)
        {
            return InnerList.Add(ClientThread);
        }
        /// <summary>
        /// Removes only the first entry with a matching name. The break is needed because changing
        /// the list inside foreach would throw on the next step.
        /// </summary>
        public void RemoveTCPServer(string ConnectionName)
        {
            foreach (TCPServerClientThread itemQueue in List)
            {

                if (itemQueue.ConnectionName == ConnectionName)
                {
                    InnerList.Remove(itemQueue);
                    break;
                }
            }
        }
        public TCPServerClientThread this[int Index]
        {
            get
            {
                // An index out of range gives null instead of an exception.
                try
                {
                    return (TCPServerClientThread)List[Index];
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }

        public TCPServerClientThread this[string ConnectionName]
        {
            get
            {                
                // Linear scan that returns the first match, or null, which callers test before
                // use.
                foreach (TCPServerClientThread itemQueue in List)
                {
                    if (itemQueue.ConnectionName == ConnectionName)
                        return itemQueue;
                }
                return null;
            }
        }

	}
}
