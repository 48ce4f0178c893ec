/*
 * Checks that a task failing once succeeds after one retry, and that the error library maps a
 * module's error bits to its handling entries. The retry test and FailOnce share the two counter
 * fields, so the asserts can tell how many times the task and the retry callback ran. The lookup
 * test writes the XML below to a temporary file, loads it, and queries it with a module name and a
 * bit array of error codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Retry of a failed task and the error library lookups.
    /// </summary>
    [TestClass]
    public class ErrorHandlingUnitTest
    {
        /// <summary>
        /// Code 1 appears twice with different modules, so a GantryX lookup must return MOTOR_STALL
        /// and not the PCR entry; BY_TEXT is matched by its text, not by its code.
        /// </summary>
        private const string ErrorLibraryXml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<ErrorList>\n" +
            "  <ErrorHandlingData ErrorCode=\"1\" Name=\"OTHER_MODULE\" ModuleName=\"PCR\" ActionType=\"Ignore\" ErrorType=\"FIRMWARE_ERROR\" />\n" +
            "  <ErrorHandlingData ErrorCode=\"1\" Name=\"MOTOR_STALL\" ModuleName=\"GantryX, GantryY\" ActionType=\"Retry\" ErrorType=\"FIRMWARE_ERROR\" />\n" +
            "  <ErrorHandlingData ErrorCode=\"3\" Name=\"WARNING_ONLY\" ModuleName=\"GantryX\" ActionType=\"Ignore\" ErrorType=\"FIRMWARE_WARNING\" />\n" +
            "  <ErrorHandlingData ErrorCode=\"0\" Name=\"BY_TEXT\" ModuleName=\"GantryX\" ActionType=\"StopProtocol\" ErrorType=\"ADD_BY_USER\" EndUserErrorText=\"Received error from GantryX :05\" />\n" +
            "</ErrorList>\n";

        private int m_taskCalls;
        private int m_retryRequests;

        [TestMethod]
        public void TestRetryManagerSucceedsAfterRetry()
        {
            RetryManager<int, int> manager = new RetryManager<int, int>();

            // The 21 is FailOnce's input, so a successful retry returns 21 * 2 = 42. The retry
            // callback counts its calls and asks for a retry, and the last callback fails the test
            // if it is reached.
            int result = manager.PerformAction(3, "TestRetryManagerSucceedsAfterRetry", 1, FailOnce, 21,
                args => { ++m_retryRequests; args.IsRetry = RetryAction.Retry; },
                () => true,
                args => Assert.Fail("over retry limit"));

            Assert.AreEqual(42, result);
            Assert.AreEqual(2, m_taskCalls);
            Assert.AreEqual(1, m_retryRequests);
        }

        private int FailOnce(int value)
        {
            // The first call throws and later calls return double the input, so exactly one retry
            // is needed.
            if (++m_taskCalls == 1)
            {
                throw new Exception("first try fails");
            }
            return value * 2;
        }

        [TestMethod]
        public void TestErrorLibraryLookups()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, ErrorLibraryXml);
                ErrorLibrary library = new ErrorLibrary();
                library.Load(file);

                // Bits 0 and 2 set: code 1 is known for GantryX; code 3 is only a warning, so
                // the error falls back to the entry holding the report's text.
                List<ErrorHandlingData> handling = library.GetErrorHandling("GantryX", new BitArray(new byte[] { 0x05 }));
                Assert.AreEqual(2, handling.Count);
                Assert.AreEqual("MOTOR_STALL", handling[0].Name);
                Assert.AreEqual(ErrorAction.Retry, handling[0].ActionType);
                // OriginModuleName is the module that was queried, not the entry's module list.
                Assert.AreEqual("GantryX", handling[0].OriginModuleName);
                Assert.AreEqual("BY_TEXT", handling[1].Name);

                // Bit 1 (code 2) is known nowhere and no entry holds the text.
                handling = library.GetErrorHandling("GantryY", new BitArray(new byte[] { 0x02 }));
                Assert.AreEqual(1, handling.Count);
                Assert.IsTrue(handling[0].IsUndefinedError);
                Assert.AreEqual(0, handling[0].ErrorCode);
                // The undefined error's text is built from the module name and the error byte, so
                // GantryX with 0x05 would give BY_TEXT's exact text.
                Assert.AreEqual("Received error from GantryY :02", handling[0].ErrorText);
            }
            finally
            {
                // The temporary file is deleted even when an assert fails.
                File.Delete(file);
            }
        }
    }
}
