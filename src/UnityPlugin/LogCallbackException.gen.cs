/*
 * Sends a formatted callback exception message to the native logger as a wide string.
 */
using System.Runtime.InteropServices;
namespace UnityPlugin {
    internal class MultiplayerLog {
        [DllImport(@"Multiplayer")]
        public static extern void LogCallbackException([MarshalAs(UnmanagedType.LPWStr)]string message);
    }
}
