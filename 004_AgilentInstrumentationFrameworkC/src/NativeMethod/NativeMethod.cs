/*
 * Declares P/Invoke signatures for CreateFile, DeviceIoControl, CloseHandle and GetLastError from
 * Coredll.dll, so managed code can open a device, send it control codes and close the handle.
 * Handles and pointers are passed as int, and NULL stands for a zero handle or pointer.
 */
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Core.NativeMethod 
{
    public class NativeMethod
    {
        /// <summary>
        /// Null handle or pointer argument, for example CreateFile's hTemplateFile.
        /// </summary>
        public const int NULL = 0;

        #region dll file

        [DllImport("Coredll.dll", EntryPoint = "CreateFile")]
        public static extern int CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

        /// <summary>
        /// lpBytesReturned is passed by value here, so no byte count comes back. The ref overload
        /// below returns it.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "DeviceIoControl")]
        public static extern int DeviceIoControl(int hDevice, int dwIoControlCode, string lpInBuffer, int nInBufferSize, string lpOutBuffer, int nOutBufferSize, int lpBytesReturned, int lpOverlapped);
        
        [DllImport("Coredll.dll", EntryPoint = "DeviceIoControl")]
        public static extern int DeviceIoControl(int hDevice, int dwIoControlCode,
            string lpInBuffer, int nInBufferSize,
		    string lpOutBuffer, int nOutBufferSize,
		    ref int lpBytesReturned, int lpOverlapped);
	    
	    /// <summary>
	    /// This overload returns bool and marshals byte arrays as the input and output buffers.
	    /// </summary>
	    [DllImport("Coredll.dll", EntryPoint = "DeviceIoControl")]
	    public static extern bool DeviceIoControl(int hDevice, int dwIoControlCode,
		    byte[] lpInBuffer, int nInBufferSize,
		    byte[] lpOutBuffer, int nOutBufferSize,
		    ref int lpBytesReturned, int lpOverlapped);
        
        
        /// <summary>
        /// Input is an int array, while output is passed as a raw int pointer value.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "DeviceIoControl")]
        public static extern bool DeviceIoControl(int hDevice, int dwIoControlCode,
            int[] lpInBuffer, int nInBufferSize,
            int lpOutBuffer, int nOutBufferSize,
            ref int lpBytesReturned, int lpOverlapped);
        
        [DllImport("Coredll.dll", EntryPoint = "CloseHandle")]
		public static extern int CloseHandle(int hObject);

        [DllImport("Coredll.dll", EntryPoint = "GetLastError", SetLastError = true)]
        public static extern int GetLastError();

        #endregion dll file

    }
}
