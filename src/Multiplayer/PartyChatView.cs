/*
 * Wraps a native party chat view handle and exposes its members lazily as a PartyChatMemberList.
 * Instances come from the view-changed and async callbacks in PartyChat. The view handle is freed
 * at most once, through Dispose or the finalizer, and the member list keeps its own separate
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using UnityPlugin;
using UnityAOT;

namespace Multiplayer
{
    public class PartyChatView : IWrappedObject, IDisposable
    {
        private System.IntPtr m_Self;

        private PartyChatMemberList m_Members;
        public PartyChatMemberList Members
        {
            get
            {
                // The member list is fetched from native code on first access and then cached, so
                // later reads return the same list object.
                if (m_Members == null)
                {
                    m_Members = new PartyChatMemberList(PartyChatViewPlugin.PartyChatView_Members(m_Self));
                }
                return m_Members;
            }
        }

        public PartyChatView(System.IntPtr self)
        {
            SetNativePtr(self);
        }

        /// <summary>
        /// Leaves a zero handle, for which DisposeImpl does nothing until SetNativePtr supplies a
        /// real one.
        /// </summary>
        public PartyChatView()
        {
            m_Self = System.IntPtr.Zero;
        }

        public void SetNativePtr(System.IntPtr self)
        {
            m_Self = self;
        }

        ~PartyChatView()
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
            // Only the view's own handle is freed here. The cached member list is not disposed and
            // is released separately, for example by its own finalizer.
            if (m_Self != System.IntPtr.Zero)
            {
                PartyChatViewPlugin.PartyChatView_Dispose(m_Self);
                m_Self = System.IntPtr.Zero;
            }
        }
    }

    public class PartyChatViewPlugin
    {
        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern System.IntPtr PartyChatView_Members(System.IntPtr self);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern uint PartyChatView_Members_Length(System.IntPtr self);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern System.IntPtr PartyChatView_Members_GetAt(System.IntPtr self, uint idx);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChatView_Members_Dispose(System.IntPtr self);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChatView_Dispose(System.IntPtr self);
    }
}
