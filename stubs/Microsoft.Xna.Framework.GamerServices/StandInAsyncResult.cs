// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// Every Begin* call of the stand-ins finishes at once: the work runs on the caller's thread, the
// callback is called before Begin* returns, and any error is kept and thrown again by End*.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal sealed class StandInAsyncResult : IAsyncResult
    {
        private readonly object _asyncState;
        private ManualResetEvent _waitHandle;
        private object _result;
        private Exception _error;

        private StandInAsyncResult(object asyncState)
        {
            _asyncState = asyncState;
        }

        public object AsyncState { get { return _asyncState; } }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    if (_waitHandle == null)
                        _waitHandle = new ManualResetEvent(true);
                    return _waitHandle;
                }
            }
        }

        public bool CompletedSynchronously { get { return true; } }

        public bool IsCompleted { get { return true; } }

        /// <summary>
        /// Runs the work now, keeps its result or error, then calls the callback.
        /// </summary>
        internal static IAsyncResult Run(Func<object> work, AsyncCallback callback, object asyncState)
        {
            StandInAsyncResult result = new StandInAsyncResult(asyncState);
            try
            {
                result._result = work();
            }
            catch (Exception e)
            {
                result._error = e;
            }

            if (callback != null)
                callback(result);

            return result;
        }

        internal static T End<T>(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("result");

            StandInAsyncResult result = (StandInAsyncResult)asyncResult;
            if (result._error != null)
                ExceptionDispatchInfo.Capture(result._error).Throw();

            return (T)result._result;
        }
    }
}
