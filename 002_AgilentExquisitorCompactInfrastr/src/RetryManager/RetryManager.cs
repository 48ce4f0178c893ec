/*
 * Runs a task with a single user-approved retry round. After the first failure a callback picks
 * Retry, Abort or Ignore, and only Retry leads to more attempts. Abort and Ignore end the call
 * with AbortOperationException, and a failed reset ends it with FailedResetException. Later
 * failures are retried silently until the counter passes maxRetry; then overRetryLimitAction is
 * called and default(RETURN_TYPE) is returned instead of throwing. resetErrorAction runs at most
 * once per call, straight after the user's choice.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.Infrastructure.RetryManager
{
    public static class RetryManagerConfiguration
    {
        /// <summary>
        /// One static list shared by the whole process.
        /// </summary>
        public static List<string> FilterThreadList = new List<string>();
    }

    public class RetryManager<PARAM_TYPE, RETURN_TYPE>
    {
        /// <summary>
        /// Returns the task's result from the first attempt that does not throw; the callbacks are
        /// invoked without null checks once a failure occurs.
        /// </summary>
        public RETURN_TYPE PerformAction(UInt32 maxRetry, String callerName, object callerID, Func<PARAM_TYPE, RETURN_TYPE> task,
            PARAM_TYPE param, Action<RequestRetryEventArgs> requestRetryAction, Func<bool> resetErrorAction,
            Action<OverRetryLimitEventArgs> overRetryLimitAction)
        {
            int retryCount = 0;
            Exception lastError = null;
            RETURN_TYPE valueReturnFromTask = default(RETURN_TYPE);

            // With maxRetry 2: the attempt at count 0 fails, the user picks Retry, reset succeeds,
            // count 1; two more failures give counts 2 and 3 and end the loop, so three attempts
            // in all. With maxRetry 0, a Retry choice ends the loop at once with no second
            // attempt.
            while (retryCount <= maxRetry)
            {
                try
                {
                    // Cleared on each pass so a success after earlier failures is not taken for an
                    // error.
                    lastError = null;
                    valueReturnFromTask = task(param); // call action(param)
                }
                catch (Exception ex)
                {
                    lastError = ex;
                }

                if (lastError == null)
                {
                    return valueReturnFromTask;
                }

                // Only the first failure asks the caller what to do; later failures just count up.
                if (retryCount == 0) // first try failed
                {
                    RequestRetryEventArgs requestRetry = new RequestRetryEventArgs(lastError, callerName, callerID);
                    requestRetryAction(requestRetry);
                    // An IsRetry value outside the three cases matches no branch, leaves
                    // retryCount at 0 and runs the task again, asking once more if it fails.
                    switch (requestRetry.IsRetry)
                    {
                        case RetryAction.Retry: // retry
                            // If the reset reports false, the original error is wrapped in
                            // FailedResetException and no further attempts are made.
                            bool isSuccessResetError = resetErrorAction();
                            if (isSuccessResetError)
                                retryCount++;
                            else
                                throw new FailedResetException(lastError.Message, lastError); // cannot reset error --> throw very BAD exception
                            break;

                        case RetryAction.Abort: // stop
                            // The reset's result is not checked here; the call aborts either way.
                            resetErrorAction();
                            throw new AbortOperationException(lastError.Message, lastError, callerID, callerName);

                        case RetryAction.Ignore:
                            // Ignore ends the call with the same exception as Abort, but without
                            // calling resetErrorAction.
                            throw new AbortOperationException(lastError.Message, lastError, callerID, callerName);
                    }
                }
                else // second try and later fail too
                {
                    retryCount++;
                }
            }
            //system cannot retry the task after many time --> ask user what we want to do

            overRetryLimitAction(new OverRetryLimitEventArgs(maxRetry, lastError));
            // Reached only after overRetryLimitAction returns; the result is default(RETURN_TYPE),
            // such as null or 0, not a task result.
            return default(RETURN_TYPE);
        }
    }
}
