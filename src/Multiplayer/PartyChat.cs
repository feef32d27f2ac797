/*
 * Bridges native party chat notifications into managed code. Create builds one instance, and its
 * constructor registers three static thunks with the native plugin. Dispose unregisters those same
 * delegate instances. Native code later calls the thunks, which turn raw results into a bool or a
 * PartyChatView and hand them to the static handlers. GetPartyChatViewAsync passes an operation
 * handle as userData, and the matching thunk uses that handle to find and complete the operation.
 */
using System;
using UnityPlugin;
using UnityAOT;

namespace Multiplayer
{
    public class PartyChat : IDisposable
    {
        // Provide managed callbacks to our DLL
        private static GenericBoolCallback gEventIsPartyChatActiveChangedThunk = new GenericBoolCallback(PartyChat.EventIsPartyChatActiveChangedThunk);
        private static GenericBoolCallback gEventIsPartyChatSuppressedChangedThunk = new GenericBoolCallback(PartyChat.EventIsPartyChatSuppressedChangedThunk);
        private static ObjectResultCallback gEventPartyChatViewChangedThunk = new ObjectResultCallback(PartyChat.EventPartyChatViewChangedThunk);
        private static ObjectResultCallback gObjectGetPartyChatViewAsyncThunk = new ObjectResultCallback(PartyChat.ObjectGetPartyChatViewAsyncThunk);

        // Messy stuff to allow a singleton to event to static methods
        private static PartyChat gInstance;
        /// <summary>
        /// Static events that the two bool thunks raise only when subscribed, passing on the
        /// raw flag from native code.
        /// </summary>
        public static event OnIsPartyChatActiveChangedDelegate OnIsPartyChatActiveChanged;
        public static event OnIsPartyChatSuppressedChangedDelegate OnIsPartyChatSuppressedChanged;

        // Delegate and event for OnPartyChatViewChanged
        public delegate void OnPartyChatViewChangedDelegate(PartyChatView payload);
        /// <summary>
        /// Raised from the native view-changed callback with a new PartyChatView wrapper, or with
        /// null when the native pointer is zero.
        /// </summary>
        public static event OnPartyChatViewChangedDelegate OnPartyChatViewChanged;

        // Delegate for OnIsPartyChatActiveChanged
        public delegate void OnIsPartyChatActiveChangedDelegate(bool payload);

        // Delegate for OnIsPartyChatSuppressedChanged
        public delegate void OnIsPartyChatSuppressedChangedDelegate(bool payload);

        // API calls

        public PartyChat()
        {
            // IntPtr.Zero is passed as userData because these thunks read everything they need
            // from static fields rather than from userData.
            PartyChatPlugin.PartyChat_RegisterForIsPartyChatActiveChanged(PartyChat.gEventIsPartyChatActiveChangedThunk, System.IntPtr.Zero);
            PartyChatPlugin.PartyChat_RegisterForIsPartyChatSuppressedChanged(PartyChat.gEventIsPartyChatSuppressedChangedThunk, System.IntPtr.Zero);
            PartyChatPlugin.PartyChat_RegisterForPartyChatViewChanged(PartyChat.gEventPartyChatViewChangedThunk, System.IntPtr.Zero);
        }

        public void Dispose()
        {
            // Unregistration passes the same static delegates that the constructor registered.
            PartyChatPlugin.PartyChat_UnRegisterForIsPartyChatActiveChanged(PartyChat.gEventIsPartyChatActiveChangedThunk);
            PartyChatPlugin.PartyChat_UnRegisterForIsPartyChatSuppressedChanged(PartyChat.gEventIsPartyChatSuppressedChangedThunk);
            PartyChatPlugin.PartyChat_UnRegisterForPartyChatViewChanged(PartyChat.gEventPartyChatViewChangedThunk);
        }

        public static void Create()
        {
            // Only the first call constructs and registers. Later calls do nothing while gInstance
            // is set, so the callbacks are registered once.
            if (PartyChat.gInstance == null)
            {
                PartyChat.gInstance = new PartyChat();
            }
        }

        public static GetObjectAsyncOp<PartyChatView> GetPartyChatViewAsync(GetObjectAsyncOp<PartyChatView>.GetObjectAsyncCallback callback = null)
        {
            // The operation's handle goes to native code as userData and comes back to
            // ObjectGetPartyChatViewAsyncThunk, which uses it to find this op.
            var op = new GetObjectAsyncOp<PartyChatView>(callback);
            // The native call's bool result is handed to Validate, and Validate's return value is
            // what the caller receives.
            return op.Validate(PartyChatPlugin.PartyChat_GetPartyChatViewAsync(PartyChat.gObjectGetPartyChatViewAsyncThunk, op.GetHandle()));
        }

        // Callback methods

        [MonoPInvokeCallback(typeof(GenericBoolCallback))]
        public static void EventIsPartyChatActiveChangedThunk(uint result, bool lresult, System.IntPtr userData)
        {
            // Every exception is caught and logged through native code, so none escapes into the
            // native caller. The status code in result is not read here.
            try
            {
                if (PartyChat.OnIsPartyChatActiveChanged != null)
                {
                    PartyChat.OnIsPartyChatActiveChanged(lresult);
                }
            }
            catch (System.Exception exception)
            {
                MultiplayerLog.LogCallbackException(UnityPlugin.Utils.FormatException(exception));
            }
        }

        [MonoPInvokeCallback(typeof(GenericBoolCallback))]
        public static void EventIsPartyChatSuppressedChangedThunk(uint result, bool lresult, System.IntPtr userData)
        {
            // Follows the same pattern as the active-changed thunk, forwarding the suppressed flag
            // instead.
            try
            {
                if (PartyChat.OnIsPartyChatSuppressedChanged != null)
                {
                    PartyChat.OnIsPartyChatSuppressedChanged(lresult);
                }
            }
            catch (System.Exception exception)
            {
                MultiplayerLog.LogCallbackException(UnityPlugin.Utils.FormatException(exception));
            }
        }

        [MonoPInvokeCallback(typeof(ObjectResultCallback))]
        public static void EventPartyChatViewChangedThunk(uint result, System.IntPtr lresult, System.IntPtr userData)
        {
            try
            {
                // A zero pointer means there is no view and yields null. Otherwise each
                // notification builds a new wrapper, which frees its native handle when disposed
                // or finalized.
                var payload = lresult == System.IntPtr.Zero ? null : new PartyChatView(lresult);
                if (PartyChat.OnPartyChatViewChanged != null)
                {
                    PartyChat.OnPartyChatViewChanged(payload);
                }
            }
            catch (System.Exception exception)
            {
                MultiplayerLog.LogCallbackException(UnityPlugin.Utils.FormatException(exception));
            }
        }

        [MonoPInvokeCallback(typeof(ObjectResultCallback))]
        public static void ObjectGetPartyChatViewAsyncThunk(uint result, System.IntPtr lresult, System.IntPtr userData)
        {
            try
            {
                // GetMyObject maps the userData handle back to the op. A null result skips
                // completion entirely.
                var op = AsyncOp<GetObjectAsyncOp<PartyChatView>>.GetMyObject(userData);
                if (op != null)
                {
                    // Complete receives the status and the raw pointer first, and then FreeHandle
                    // releases the handle that tied the native request to this op.
                    op.Complete(result, lresult);
                    op.FreeHandle();
                }
            }
            catch (System.Exception exception)
            {
                MultiplayerLog.LogCallbackException(UnityPlugin.Utils.FormatException(exception));
            }
        }
    }
}
