/*
 * Runs each job of PartyChat the way a game does, against the stand-in native library, whose
 * test-only exports replace the party, count live native objects and give the last logged text.
 * PartyChat and the stand-in keep static state, so the tests stay in this one class, which xunit
 * runs as one collection, one test at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Multiplayer.Tests
{
    /// <summary>
    /// Before each test the constructor calls PartyChat.Create, and xunit makes a fresh instance
    /// per test. Collect subscribes a list to view changes around an action and always unsubscribes
    /// afterwards. ViewOf requires exactly one resulting view. Settle runs a full collection and
    /// waits for finalizers so native object counts are stable before they are read. The NoInlining
    /// helpers create objects in a frame of their own, leaving the caller no strong reference, so
    /// the collector can reclaim them.
    /// </summary>
    public class PartyChatTests
    {
        /// <summary>
        /// The names are a comma list, so "ann,bob" makes two members; null means no party, which
        /// reaches view handlers as a null view.
        /// </summary>
        [DllImport("Multiplayer")]
        private static extern void Stub_SetParty(string names, [MarshalAs(UnmanagedType.U1)] bool suppressed);

        /// <summary>
        /// Tests compare this count before and after an action and never rely on its absolute
        /// value.
        /// </summary>
        [DllImport("Multiplayer")]
        private static extern int Stub_LiveObjects();

        [DllImport("Multiplayer")]
        private static extern System.IntPtr Stub_LastLog();

        public PartyChatTests()
        {
            PartyChat.Create();
        }

        [Fact]
        public void CreateRegistersOnce()
        {
            // With the constructor's call this makes three; if each registered again, one party
            // change would deliver three views instead of one.
            PartyChat.Create();
            PartyChat.Create();
            var views = Collect(() => Stub_SetParty("ann,bob", false));
            Assert.Single(views);
            Assert.Equal(2u, views[0].Members.Length);
        }

        [Fact]
        public void ViewChangedGivesNewViewOrNullWithoutParty()
        {
            var views = Collect(() => { Stub_SetParty("ann,bob,cid", false); Stub_SetParty(null, false); });
            Assert.Equal(2, views.Count);
            Assert.Equal(3u, views[0].Members.Length);
            Assert.Null(views[1]);
        }

        [Fact]
        public void ActiveAndSuppressedFlagsReachTheirThunks()
        {
            // Records both thunks in one list so the assert checks their order across
            // notifications.
            var flags = new List<string>();
            PartyChat.OnIsPartyChatActiveChangedDelegate active = b => flags.Add("active " + b);
            PartyChat.OnIsPartyChatSuppressedChangedDelegate suppressed = b =>
            {
                flags.Add("suppressed " + b);
                // Throws only on the final notification, after the flag is recorded, so the list
                // stays complete and the logged text is this exception.
                if (!b)
                {
                    throw new InvalidOperationException("last flag");
                }
            };
            PartyChat.OnIsPartyChatActiveChanged += active;
            PartyChat.OnIsPartyChatSuppressedChanged += suppressed;
            try
            {
                Stub_SetParty("ann", true);
                Stub_SetParty(null, false);
            }
            finally
            {
                // Removed in finally so a failure cannot leave handlers on static events for later
                // tests.
                PartyChat.OnIsPartyChatActiveChanged -= active;
                PartyChat.OnIsPartyChatSuppressedChanged -= suppressed;
            }
            // Each party change reports active, then suppressed: "ann" with true gives True twice,
            // then no party gives False twice.
            Assert.Equal(new[] { "active True", "suppressed True", "active False", "suppressed False" }, flags);

            Assert.StartsWith("System.InvalidOperationException: last flag\n", LastLog());

            // Unsubscribed, the handlers are skipped and nothing more is logged.
            Stub_SetParty("bob", true);
            Assert.StartsWith("System.InvalidOperationException: last flag\n", LastLog());
        }

        [Fact]
        public void RequestedViewCompletesThroughItsHandle()
        {
            Stub_SetParty("ann,bob", false);
            int calls = 0;
            // Completion may come on another thread, so the test waits on an event with a timeout
            // rather than checking at once.
            var done = new ManualResetEventSlim();
            var op = PartyChat.GetPartyChatViewAsync(o => { Interlocked.Increment(ref calls); done.Set(); });
            Assert.True(done.Wait(5000));
            Assert.True(op.IsComplete);
            Assert.True(op.Success);
            Assert.Equal(2u, op.Result.Members.Length);
            // The pause gives a second callback time to arrive before checking that exactly one
            // ran.
            Thread.Sleep(50);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void RefusedRequestCompletesAsFailedAndFreesItsHandle()
        {
            Stub_SetParty(null, false);
            var outcomes = new List<string>();
            var op = RefusedRequest(outcomes);
            Settle();
            // The op can be collected only if its GCHandle was freed, which Validate does for a
            // refused request.
            Assert.False(op.IsAlive);
            // The callback saw IsComplete true and Success false; the null Result adds nothing,
            // leaving a trailing space.
            Assert.Equal(new[] { "complete False " }, outcomes);
        }

        [Fact]
        public void MembersAreFetchedOnceAndEachMemberWrappedOnce()
        {
            var view = ViewOf("ann,bob,cid");
            // Collecting first keeps earlier garbage from being finalized between the two counts.
            Settle();
            int live = Stub_LiveObjects();
            var members = view.Members;
            Assert.Same(members, view.Members);
            Assert.Equal(3u, members.Length);
            Assert.Same(members[2], members[2]);
            // Only two native objects appear, the list and member 2, so the second Members read
            // and the repeated members[2] fetch nothing new.
            Assert.Equal(live + 2, Stub_LiveObjects());
            // Index 3 falls past the three-slot cache array.
            Assert.Throws<IndexOutOfRangeException>(() => members[3]);
        }

        [Fact]
        public void ViewListAndMemberFreeTheirHandleOnce()
        {
            var view = ViewOf("ann,bob");
            var members = view.Members;
            var member = members[0];
            Settle();
            int live = Stub_LiveObjects();
            member.Dispose();
            member.Dispose();
            members.Dispose();
            members.Dispose();
            view.Dispose();
            view.Dispose();
            // Three objects were freed, not six, so each second Dispose released nothing.
            Assert.Equal(live - 3, Stub_LiveObjects());

            // Left to the finalizers, the same three are freed too.
            AbandonView("ann");
            Settle();
            Assert.Equal(live - 3, Stub_LiveObjects());
        }

        [Fact]
        public void DisposeStopsNotifications()
        {
            // Runs only after Collect has returned, so it cannot add to views.
            new PartyChat().Dispose();
            var views = Collect(() => Stub_SetParty("ann", false));
            // The instance that Create made registered the same delegates, which Dispose removed too.
            new PartyChat();
            Assert.Empty(views);
        }

        [Fact]
        public void HandlerExceptionIsLoggedAndNextNotificationArrives()
        {
            PartyChat.OnPartyChatViewChangedDelegate thrower = v => { throw new InvalidOperationException("handler failed"); };
            PartyChat.OnPartyChatViewChanged += thrower;
            try
            {
                Stub_SetParty("ann", false);
            }
            finally
            {
                PartyChat.OnPartyChatViewChanged -= thrower;
            }
            Assert.StartsWith("System.InvalidOperationException: handler failed\n", LastLog());
            // The stack trace names this test's method, so the log carries the handler's stack
            // trace as well as its message.
            Assert.Contains(nameof(HandlerExceptionIsLoggedAndNextNotificationArrives), LastLog());
            Assert.Single(Collect(() => Stub_SetParty("bob", false)));
        }

        private static List<PartyChatView> Collect(Action action)
        {
            var views = new List<PartyChatView>();
            // Held in a variable so the same delegate instance is both added and removed.
            PartyChat.OnPartyChatViewChangedDelegate handler = views.Add;
            PartyChat.OnPartyChatViewChanged += handler;
            try
            {
                action();
            }
            finally
            {
                PartyChat.OnPartyChatViewChanged -= handler;
            }
            return views;
        }

        private static PartyChatView ViewOf(string names)
        {
            return Assert.Single(Collect(() => Stub_SetParty(names, false)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference RefusedRequest(List<string> outcomes)
        {
            var op = PartyChat.GetPartyChatViewAsync(o => outcomes.Add((o.IsComplete ? "complete " : "") + o.Success + " " + o.Result));
            // The assert requires a refused request to be complete before GetPartyChatViewAsync
            // returns.
            Assert.True(op.IsComplete);
            return new WeakReference(op);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AbandonView(string names)
        {
            // Neither the view nor the list or member outlives this method, so all three become
            // garbage for Settle.
            var members = ViewOf(names).Members;
            Assert.NotNull(members[0]);
        }

        private static void Settle()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private static string LastLog()
        {
            // The logged text is read as UTF-8.
            return Marshal.PtrToStringUTF8(Stub_LastLog());
        }
    }
}
