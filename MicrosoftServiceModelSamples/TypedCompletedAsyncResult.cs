/*
 * Typed async result that holds its value and is complete from construction. Its End hides the
 * base End and rejects, with an ArgumentException, any result that is not this generic type before
 * the value is read.
 */
using System;

namespace Microsoft.ServiceModel.Samples
{
    internal class TypedCompletedAsyncResult<T> : TypedAsyncResult<T>
    {
        public TypedCompletedAsyncResult(T data, AsyncCallback callback, object state) : base(callback, state)
        {
            Complete(data, true);
        }

        public static new T End(IAsyncResult result)
        {
            TypedCompletedAsyncResult<T> completedResult = result as TypedCompletedAsyncResult<T>;
            
            if (completedResult == null)
            {
                throw new ArgumentException("Invalid async result.", "result");
            }

            return TypedAsyncResult<T>.End(completedResult);
        }
    }
}
