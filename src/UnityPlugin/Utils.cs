/*
 * Turns an exception caught in a native callback into the text that MultiplayerLog hands to native
 * code: its type, message and stack trace.
 */
namespace UnityPlugin {
    internal class Utils {
        public static string FormatException(System.Exception exception) {
            return exception.GetType().FullName + ": " + exception.Message + "\n" + exception.StackTrace;
        }
    }
}
