/*
 * Declares the native entry points in the Multiplayer library, all using the stdcall convention,
 * that PartyChat uses to register callbacks and to request the view.
 */
using System;
using System.Runtime.InteropServices;
using UnityPlugin;
using UnityAOT;

namespace Multiplayer
{
    public class PartyChatPlugin
    {
        /// <summary>
        /// The bool result is marshalled as a single byte (U1).
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool PartyChat_GetPartyChatViewAsync(ObjectResultCallback callback, System.IntPtr userData);

        /// <summary>
        /// Registration takes a userData pointer, which PartyChat sets to IntPtr.Zero for events
        /// and to an op handle for the async request. Unregistration takes only the callback, so
        /// callers pass the delegate instance they registered.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChat_RegisterForIsPartyChatActiveChanged(GenericBoolCallback callback, System.IntPtr userData);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChat_RegisterForIsPartyChatSuppressedChanged(GenericBoolCallback callback, System.IntPtr userData);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChat_RegisterForPartyChatViewChanged(ObjectResultCallback callback, System.IntPtr userData);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChat_UnRegisterForIsPartyChatActiveChanged(GenericBoolCallback callback);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChat_UnRegisterForIsPartyChatSuppressedChanged(GenericBoolCallback callback);

        [System.Runtime.InteropServices.DllImport("Multiplayer", CallingConvention = CallingConvention.StdCall)]
        public static extern void PartyChat_UnRegisterForPartyChatViewChanged(ObjectResultCallback callback);
    }
}
