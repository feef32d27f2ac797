/*
 * An asynchronous request for one wrapped native object. Validate takes native code's answer to the
 * request: a refused request completes at once as failed. Otherwise native code completes the op
 * later, possibly on a thread of its own, through Complete. Either way the callback runs once.
 */
using System;

namespace UnityAOT
{
    public class GetObjectAsyncOp<T> : AsyncOp<GetObjectAsyncOp<T>> where T : class, IWrappedObject, new()
    {
        public delegate void GetObjectAsyncCallback(GetObjectAsyncOp<T> op);

        private GetObjectAsyncCallback m_Callback;
        private volatile bool m_IsComplete;

        public bool IsComplete { get { return m_IsComplete; } }
        public bool Success { get; private set; }
        public T Result { get; private set; }

        public GetObjectAsyncOp(GetObjectAsyncCallback callback)
        {
            m_Callback = callback;
        }

        public GetObjectAsyncOp<T> Validate(bool requested)
        {
            if (!requested)
            {
                FreeHandle();
                Finish(false);
            }
            return this;
        }

        public void Complete(uint result, System.IntPtr lresult)
        {
            if (lresult != System.IntPtr.Zero)
            {
                var obj = new T();
                obj.SetNativePtr(lresult);
                Result = obj;
            }
            Finish(result == 0 && Result != null);
        }

        private void Finish(bool success)
        {
            Success = success;
            m_IsComplete = true;
            if (m_Callback != null)
            {
                m_Callback(this);
            }
        }
    }
}
