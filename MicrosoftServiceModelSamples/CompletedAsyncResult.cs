/*
 * Async result that is already finished when it is constructed, flagged as completed
 * synchronously. End passes it to AsyncResult.End typed as CompletedAsyncResult.
 */
using System;

namespace Microsoft.ServiceModel.Samples
{
    internal class CompletedAsyncResult : AsyncResult
    {
        public CompletedAsyncResult(AsyncCallback callback, object state) : base(callback, state)
        {
            Complete(true);
        }

        public static void End(IAsyncResult result)
        {
            AsyncResult.End<CompletedAsyncResult>(result);
        }
    }
}
