/*
 * Ties an asynchronous native request to its managed operation. GetHandle pins the op behind a
 * GCHandle whose IntPtr goes to native code as userData; the callback finds the op again with
 * GetMyObject and releases the handle with FreeHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityAOT
{
    public abstract class AsyncOp<T> where T : class
    {
        private System.Runtime.InteropServices.GCHandle m_Handle;

        public System.IntPtr GetHandle()
        {
            if (!m_Handle.IsAllocated)
            {
                m_Handle = System.Runtime.InteropServices.GCHandle.Alloc(this);
            }
            return System.Runtime.InteropServices.GCHandle.ToIntPtr(m_Handle);
        }

        public void FreeHandle()
        {
            if (m_Handle.IsAllocated)
            {
                m_Handle.Free();
            }
        }

        public static T GetMyObject(System.IntPtr handle)
        {
            if (handle == System.IntPtr.Zero)
            {
                return null;
            }
            return System.Runtime.InteropServices.GCHandle.FromIntPtr(handle).Target as T;
        }
    }
}
