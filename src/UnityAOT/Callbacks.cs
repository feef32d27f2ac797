/*
 * The native callback shapes that PartyChat registers with the Multiplayer library: a status code,
 * the result (a one-byte bool or an object pointer) and the userData given at registration.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityAOT
{
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GenericBoolCallback(uint result, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool lresult, System.IntPtr userData);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ObjectResultCallback(uint result, System.IntPtr lresult, System.IntPtr userData);
}
