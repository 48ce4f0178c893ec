/*
 * Builds a UDPServerBase from name, port and XML path without starting it.
 */
namespace Agilent.Instrumentation.Framework.Comm.UDPServer
{
	internal class UDPServerLoader
	{
		public static UDPServerBase CreateUDPServer(string Name, int PortNo, string XMLPath)
		{
			UDPServerBase uServer = new UDPServerBase(Name, PortNo, XMLPath);

			return uServer;
		}

	}
}
