/*
 * Checks that an error code goes through the application's error lookup. It writes a one-entry
 * error library to a temp file, loads it and puts it on the CoreIntergration singleton. It then
 * simulates the error dialog and looks for the entry's fields in the output. The finally block
 * restores the previous library and deletes the file, whether or not the assertion passes.
 */
using System;
using System.IO;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The application's error lookup through CoreIntergration.
    /// </summary>
    [TestClass]
    public class AppUnitTest
    {
        /// <summary>
        /// One entry, with firmware ErrorCode 1, unique code 1301 and module GANTRY_X.
        /// </summary>
        private const string ErrorLibraryXml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<ErrorList>\n" +
            "  <ErrorHandlingData ErrorCode=\"1\" UniqueErrorCode=\"1301\" Name=\"MOTOR_STALL\" ModuleName=\"GANTRY_X\" ActionType=\"Retry\" ErrorType=\"FIRMWARE_ERROR\" EndUserErrorText=\"Gantry X motor stalled.\" />\n" +
            "</ErrorList>\n";

        [TestMethod]
        public void TestErrorLookupThroughCoreIntergration()
        {
            string file = Path.GetTempFileName();
            // Kept so later tests using the singleton see the library they had before.
            ErrorLibrary previous = CoreIntergration.Instance.ErrorLibrary;
            try
            {
                File.WriteAllText(file, ErrorLibraryXml);
                ErrorLibrary library = new ErrorLibrary();
                library.Load(file);
                CoreIntergration.Instance.ErrorLibrary = library;

                // Firmware error 1 of module 0x04 (Gantry X) is found in the library.
                string result = CoreIntergration.Instance.SimulateErrorDialog("E-4-1");
                // The expected line joins the unique code, module name and end-user text with "="
                // signs.
                StringAssert.Contains(result, "\n=1301=GANTRY_X=Gantry X motor stalled.=");
            }
            finally
            {
                CoreIntergration.Instance.ErrorLibrary = previous;
                File.Delete(file);
            }
        }
    }
}
