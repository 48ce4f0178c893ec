// Stand-in for SecureBlackbox's SBPGP unit: the reader asks for an output stream per literal file.
using System;
using System.IO;

namespace SBPGP
{
    /// <summary>
    /// Raised by TElPGPReader for each file in a package: the handler sets Stream to where the file's
    /// content goes, and FreeOnExit when the reader is to close that stream when done.
    /// </summary>
    public delegate void TSBPGPCreateOutputStreamEvent(object Sender, string Filename, DateTime TimeStamp, ref Stream Stream, ref bool FreeOnExit);
}
