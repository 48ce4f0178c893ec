/*
 * Starts the Windows Forms message loop on the remote CAN form, which runs until that form closes.
 */
namespace Agilent.Exquisitor.Compact.RemoteCAN
{
    using System;
    using System.Windows.Forms;

internal static class Program
    {
        [MTAThread]
        private static void Main()
        {
          Application.Run(new RemoteCANForm());  
        }
    }
}
