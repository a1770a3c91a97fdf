/*
 * Base async result that carries a value of type T. A subclass calls Complete(data,
 * completedSynchronously) to store the value and finish. The static End passes the result to
 * AsyncResult.End and then returns the stored value.
 */
using System;

namespace Microsoft.ServiceModel.Samples
{
    internal abstract class TypedAsyncResult<T> : AsyncResult
    {
        T data;

        protected TypedAsyncResult(AsyncCallback callback, object state) : base(callback, state)
        {
        }

        public T Data 
        { 
            get 
            {
                return data;
            }
        }

        protected void Complete(T data, bool completedSynchronously)
        {
            // The value is stored before the base Complete runs, so End reads the real data and
            // not default(T).
            this.data = data;
            Complete(completedSynchronously);
        }

        public static T End(IAsyncResult result)
        {
            TypedAsyncResult<T> typedResult = AsyncResult.End<TypedAsyncResult<T>>(result);
            
            return typedResult.Data;
        }
    }
}
