/*
 * Wraps one native party chat member pointer and frees it at most once, through either Dispose or
 * the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using UnityPlugin;
using UnityAOT;

namespace Multiplayer
{
    public class PartyChatMember : IWrappedObject, IDisposable
    {
        private System.IntPtr m_Self;

        public PartyChatMember(System.IntPtr self)
        {
            SetNativePtr(self);
        }

        public void SetNativePtr(System.IntPtr self)
        {
            m_Self = self;
        }

        ~PartyChatMember()
        {
            DisposeImpl();
        }

        public void Dispose()
        {
            DisposeImpl();
            System.GC.SuppressFinalize(this);
        }

        private void DisposeImpl()
        {
            // Setting the pointer to zero after freeing makes repeated calls no-ops.
            // SuppressFinalize in Dispose stops the finalizer from freeing it again later.
            if (m_Self != System.IntPtr.Zero)
            {
                PartyChatMemberPlugin.PartyChatMember_Dispose(m_Self);
                m_Self = System.IntPtr.Zero;
            }
        }
    }

    public class PartyChatMemberPlugin
    {
        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChatMember_Dispose(System.IntPtr self);
    }
}
