/*
 * Does the game's part: listens for party chat view changes, starts PartyChat, asks for the view
 * and reads its members. The party comes from the native library (the stand-in reads
 * MULTIPLAYER_PARTY).
 */
using System;
using Multiplayer;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            PartyChat.OnPartyChatViewChanged += delegate (PartyChatView view)
            {
                if (view == null)
                {
                    System.Console.WriteLine("View changed: no view");
                    return;
                }
                System.Console.WriteLine("View changed: {0} members", view.Members.Length);
                Release(view);
            };
            PartyChat.Create();

            var op = PartyChat.GetPartyChatViewAsync(delegate { System.Console.WriteLine("Request callback ran"); });
            System.Threading.SpinWait.SpinUntil(() => op.IsComplete, 5000);
            if (!op.Success)
            {
                System.Console.WriteLine("Request failed");
                return;
            }
            System.Console.WriteLine("Request succeeded: {0} members", op.Result.Members.Length);
            Release(op.Result);
        }

        // Frees what the view handed out (members, member list), then the view itself.
        private static void Release(PartyChatView view)
        {
            var members = view.Members;
            for (int i = 0; i < members.Length; i++)
            {
                members[i].Dispose();
            }
            members.Dispose();
            view.Dispose();
        }
    }
}
