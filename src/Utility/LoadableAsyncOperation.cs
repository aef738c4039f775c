/*
 * Wraps an AsyncOperation so callbacks run on the frame a poll finds it done. Each OnComplete call
 * starts its own polling coroutine, and a null operation never calls back.
 */
using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL.Utility
{
    /// <summary>
    /// Follows an AsyncOperation and runs actions once it is done.
    /// </summary>
    public class LoadableAsyncOperation
    {
        private readonly AsyncOperation operation;

        public LoadableAsyncOperation(AsyncOperation operation)
        {
            this.operation = operation;
        }

        public LoadableAsyncOperation OnComplete(Action<AsyncOperation> callback)
        {
            if (operation != null)
                CoroutineHandler.Start(WaitDone(callback));
            return this;
        }

        private IEnumerator WaitDone(Action<AsyncOperation> callback)
        {
            // An operation that is already done calls back at once, inside OnComplete, because the
            // coroutine runs to its first yield when started.
            while (!operation.isDone)
                yield return null;
            callback(operation);
        }
    }
}
