/*
 * A managed wrapper around a native object handle, which it takes over through SetNativePtr.
 */
using System;

namespace UnityAOT
{
    public interface IWrappedObject
    {
        void SetNativePtr(System.IntPtr self);
    }
}
