/*
 * Unit tests that run the retry manager against a method that always fails and count its calls,
 * and compare SystemDateTime.Now with DateTime.Now at random moments. The retry test wires four
 * local callbacks into PerformAction and shares a call counter with them.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;
using Agilent.Exquisitor.Compact.Infrastructure;
using System.Threading;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure.Exceptions;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Summary description for InfrastructureUnitTest
    /// </summary>
    [TestClass]
    public class InfrastructureUnitTest
    {
        public InfrastructureUnitTest()
        {
            
        }

        private TestContext testContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }
        /// <summary>
        /// Incremented by RetryAbleMethod and read by TestRetryManager's assertion; it starts at
        /// zero for each test because MSTest builds a new class instance per test method.
        /// </summary>
        int retryAbleCalledCount = 0;

        [TestMethod]
        public void TestRetryManager()
        {
            RetryManager<int,int> manager = new RetryManager<int,int>();

            // OverRetryLimitMethod rethrows the last failure, so the exception that ends
            // PerformAction is swallowed here and only the call count is checked.
            try
            {
                manager.PerformAction(3, "TestRetryManager", 1, RetryAbleMethod, 1, RequestRetryMethod, ResetError, OverRetryLimitMethod);
            }
            catch
            {
                //expected
            }

            // Four invocations are expected for the 3 passed as the first argument above.
            Assert.AreEqual(4, retryAbleCalledCount);
        }

        private bool ResetError()
        {
            return true;
        }

        private int RetryAbleMethod(int value)
        {
            ++retryAbleCalledCount;
            // Failing on every call keeps each attempt on the retry path, so the count shows how
            // many attempts were made.
            throw new Exception("random exception");
        }

        private void RequestRetryMethod(RequestRetryEventArgs args)
        {
            args.IsRetry = RetryAction.Retry;
        }

        private void OverRetryLimitMethod(OverRetryLimitEventArgs args)
        {
            throw args.InnerException;
        }
        

        [TestMethod]
        public void TestSystemDateTime()
        {
            DateTime actual = SystemDateTime.Now;
            DateTime expected = DateTime.Now;
            Assert.IsTrue(Math.Abs(expected.Subtract(actual).TotalMilliseconds) < 50);

            for (int i = 0; i < 10; i++)
            {
                Random random = new Random();
                // Random pauses of up to 300 ms sample the clocks at varied moments across the
                // run.
                Thread.Sleep(random.Next(300)); //MAx to sleep 0.3 sec
                expected = DateTime.Now;
                actual = SystemDateTime.Now;
                // Unlike the first check, this one is one-sided: actual is read after expected, so
                // a later SystemDateTime gives a negative difference, which passes.
                Assert.IsTrue(expected.Subtract(actual).TotalMilliseconds < 50);
            }
        }
    }
}
