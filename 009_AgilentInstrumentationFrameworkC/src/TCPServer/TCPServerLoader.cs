/*
 * Builds a TCPServerBase from name, port, client limit, message length and XML path without
 * starting it.
 */
namespace Agilent.Instrumentation.Framework.Comm.TCPServer
{
	internal class TCPServerLoader
	{
		public static TCPServerBase CreateTCPServerHandler(string TCPName, int ListentingPort, int MaxClient, int maxMessages, string XMLFile)
		{
            TCPServerBase objTCPServerBase = new TCPServerBase(TCPName, ListentingPort, MaxClient, maxMessages, XMLFile);
		
			return objTCPServerBase;
		}
	}
}
