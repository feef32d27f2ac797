/*
 * Presents a view's native member collection as a cached list, reading its length and wrapping
 * each element on demand.
 */
using System;
using UnityPlugin;
using UnityAOT;

namespace Multiplayer
{
    public class PartyChatMemberList : WrappedCachedList<PartyChatMember>
    {
        public PartyChatMemberList(System.IntPtr self) : base(self)
        {
        }

        ~PartyChatMemberList()
        {
            DisposeChild();
        }

        override protected void SetupLength()
        {
            // m_Self here is the handle that PartyChatView_Members returned for this list.
            Length = PartyChatViewPlugin.PartyChatView_Members_Length(m_Self);
        }

        override protected void DisposeChild()
        {
            if (m_Self != System.IntPtr.Zero)
            {
                PartyChatViewPlugin.PartyChatView_Members_Dispose(m_Self);
                m_Self = System.IntPtr.Zero;
            }
        }

        override protected PartyChatMember CreateIthElement(int i)
        {
            // The int index is cast to uint for the native lookup, and each call wraps the
            // returned pointer in a new PartyChatMember.
            return new PartyChatMember(PartyChatViewPlugin.PartyChatView_Members_GetAt(m_Self, (uint)i));
        }
    }
}
