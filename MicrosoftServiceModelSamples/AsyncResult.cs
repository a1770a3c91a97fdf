/*
 * Base async result of the samples. Complete marks it done, wakes anyone waiting on its handle and
 * calls the callback. The static End checks that a result is of the expected type, waits until it
 * is done and returns it.
 */
using System;
using System.Threading;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// Derived classes call Complete once their work is done, and callers hand the IAsyncResult to
    /// End, which blocks until then. The wait handle exists only if something asks for it.
    /// </summary>
    internal abstract class AsyncResult : IAsyncResult
    {
        AsyncCallback callback;
        object state;
        bool isCompleted;
        bool completedSynchronously;
        ManualResetEvent waitHandle;
        object thisLock = new object();

        protected AsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            this.state = state;
        }

        public object AsyncState
        {
            get { return state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (thisLock)
                {
                    if (waitHandle == null)
                    {
                        // The handle is created already signaled when the work has finished, so a
                        // handle first requested after Complete never blocks. The lock shared with
                        // Complete rules out a handle being made between setting the flag and the
                        // Set call.
                        waitHandle = new ManualResetEvent(isCompleted);
                    }
                    return waitHandle;
                }
            }
        }

        public bool CompletedSynchronously
        {
            get { return completedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        protected void Complete(bool completedSynchronously)
        {
            lock (thisLock)
            {
                this.completedSynchronously = completedSynchronously;
                isCompleted = true;
                if (waitHandle != null)
                {
                    waitHandle.Set();
                }
            }

            // The callback runs outside the lock and after the handle is set, so a callback that
            // calls End returns at once.
            if (callback != null)
            {
                callback(this);
            }
        }

        protected static TAsyncResult End<TAsyncResult>(IAsyncResult result)
            where TAsyncResult : AsyncResult
        {
            // A null result and a result of another type both give null here, and so both throw an
            // ArgumentException.
            TAsyncResult asyncResult = result as TAsyncResult;
            if (asyncResult == null)
            {
                throw new ArgumentException("Invalid async result.", "result");
            }

            if (!asyncResult.isCompleted)
            {
                asyncResult.AsyncWaitHandle.WaitOne();
            }
            return asyncResult;
        }
    }
}
