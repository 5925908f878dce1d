/*
 * Checks the rules the jobs rely on, one at a time. These cover the order in which OA validation
 * reports its detail codes, how the version classes parse and order text, and the ticket
 * dispenser's reuse. They also cover component teardown order, the scheduler's answer to a state
 * request when its loop ends, and event fan-out past a failing client, plus the file locker and
 * concurrent event waits. Most tests build the class under test directly; only the OA and
 * concurrency tests go through the shared fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Xunit;

namespace Siemens.VirtualPlatform.Middleware.Tests
{
    /// <summary>
    /// The rules the jobs rest on: OA parameter checks and detail codes, versions, tickets.
    /// </summary>
    [Collection("Middleware")]
    public class RuleTests
    {
        private readonly MiddlewareFixture _mw;

        public RuleTests(MiddlewareFixture mw)
        {
            _mw = mw;
        }

        /// <summary>
        /// Returns only the reply's detail code, so each assertion names the reason the command was
        /// refused.
        /// </summary>
        private static string Details(OAClient oa, string command, params string[][] parameters)
        {
            return OAClient.Value(MiddlewareFixture.Oa(oa, command, parameters), "VC_CMD_PARAM_RETURN_DETAILS");
        }

        private static string[] Version(string value)
        {
            return new[] { "VC_OA_CMD_PARAM_VERSION", "string", value };
        }

        [Fact]
        public void Oa_StartSessionChecksTheVersionBeforeTheLicence()
        {
            using (OAClient oa = new OAClient())
            {
                // No version, a non-numeric one, and a minor part of 99999999999 (too large for a
                // 32-bit integer) are all PARAMETER_INVALID. 2.0 changes the major version and
                // gets INCOMPATIBLE_VERSION. None of these reach the licence check.
                Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID", Details(oa, "VC_OA_STARTSESSION"));
                Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID", Details(oa, "VC_OA_STARTSESSION", Version("one.0")));
                Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID", Details(oa, "VC_OA_STARTSESSION", Version("1.99999999999")));
                Assert.Equal("VC_CMD_RETDETAILS_INCOMPATIBLE_VERSION", Details(oa, "VC_OA_STARTSESSION", Version("2.0")));
                // A newer minor version is compatible, so the (refused) licence is asked next.
                Assert.Equal("VC_CMD_RETDETAILS_NO_LICENSE", Details(oa, "VC_OA_STARTSESSION", Version("1.1")));
            }
        }

        [Fact]
        public void Oa_SessionCommandsCheckTheSessionParameter()
        {
            using (OAClient oa = new OAClient())
            {
                // A session id typed as string is invalid. REGISTERJOBLIST with a well-typed id is
                // still invalid here, because it is missing its job list name.
                Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID",
                    Details(oa, "VC_OA_ENDSESSION", new[] { "VC_OA_CMD_PARAM_SESSIONID", "string", "1" }));
                Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID",
                    Details(oa, "VC_OA_REGISTERJOBLIST", new[] { "VC_OA_CMD_PARAM_SESSIONID", "uint32", "1" }));
                // A well-formed id of a session that does not exist gets INTERNAL_ERROR, not a
                // parameter error.
                Assert.Equal("VC_CMD_RETDETAILS_INTERNAL_ERROR",
                    Details(oa, "VC_OA_ENDSESSION", new[] { "VC_OA_CMD_PARAM_SESSIONID", "uint32", "77" }));
                // An unknown command name gets FAIL as its result.
                Assert.Equal("VC_CMD_RET_FAIL", OAClient.Value(MiddlewareFixture.Oa(oa, "VC_OA_NOSUCHCOMMAND"), "VC_CMD_PARAM_RETURN_RESULT"));
            }
        }

        [Fact]
        public void Versions_OfEveryFormCompareAndInvalidOnesAreRefused()
        {
            // HF3 of 4.7 ranks below SP1 of 4.7.
            Assert.True(new MWDisplayVersion("4.7 HF3").CompareTo(new MWDisplayVersion("4.7 SP1")) < 0);
            // A short form parsed into an instance that held a long one keeps none of its parts.
            MWDisplayVersion reused = new MWDisplayVersion("04.07.02.01.005");
            Assert.True(reused.Parse("4.8"));
            Assert.Equal(0, reused.CompareTo(new MWDisplayVersion("4.8")));
            VMxVersion version = new VMxVersion();
            // VMxVersion refuses the three-part form 4.7.2 and is left with an empty version
            // string. It accepts 10.1 SP2 and gives it back in the same form.
            Assert.False(version.Parse("4.7.2"));
            Assert.Equal(string.Empty, version.ToVersionString);
            Assert.True(version.Parse("10.1 SP2"));
            Assert.Equal("10.1 SP2", version.ToVersionString);
            // > is true for 1.3 over 1.2 but false for 2.0 over 1.9, in line with STARTSESSION
            // treating another major version as incompatible.
            Assert.True(new VMxOAVersion("1.3") > new VMxOAVersion("1.2"));
            Assert.False(new VMxOAVersion("2.0") > new VMxOAVersion("1.9"));
        }

        [Fact]
        public void Tickets_AreReusedAndReturnedOnlyOnce()
        {
            // A returned ticket is handed out again before a new one. Returning it twice, or
            // returning second + 1, which was never issued, is refused.
            VMxTicketDispenser tickets = new VMxTicketDispenser();
            uint first = tickets.GetTicket().Value;
            uint second = tickets.GetTicket().Value;
            Assert.True(tickets.ReturnTicket(first));
            Assert.False(tickets.ReturnTicket(first));
            Assert.False(tickets.ReturnTicket(second + 1));
            Assert.Equal(first, tickets.GetTicket().Value);
        }

        [Fact]
        public void Components_AreTornDownInTheExactReverseOfTheirStartOrder()
        {
            VMxComponentContainer components = new VMxComponentContainer();
            // A and B share load order 1, and C has 2. Ascending order keeps A before B as added,
            // and descending is its exact mirror, so components of equal order are torn down in
            // reverse of how they started.
            foreach (var (name, loadOrder) in new[] { ("A", 1), ("B", 1), ("C", 2) })
            {
                components.Add(new VMxComponent(null, new MWComponentInfo(null) { Name = name, LoadOrder = loadOrder, Path = name + ".none" }, null));
            }
            Assert.Equal(new[] { "A", "B", "C" }, Names(components.GetAscendingLoadOrderIterator()));
            Assert.Equal(new[] { "C", "B", "A" }, Names(components.GetDescendingLoadOrderIterator()));
        }

        /// <summary>
        /// Walks the enumerator by hand, because the container hands out an IEnumerator rather than
        /// an enumerable, and collects names in visit order.
        /// </summary>
        private static string[] Names(IEnumerator<IMWComponent> iterator)
        {
            List<string> names = new List<string>();
            while (iterator.MoveNext())
            {
                names.Add(iterator.Current.Info.Name);
            }
            return names.ToArray();
        }

        [Fact]
        public void Scheduler_AnswersAStateRequestThatTheEndingLoopNoLongerReaches()
        {
            using (FailingCycle cycle = new FailingCycle())
            using (VMxEventService events = new VMxEventService(null))
            {
                // The worker runs DoWork with the failing strategy. Once the first cycle is
                // running, a Pause request is sent on its own long-running task and given half a
                // second to block. The cycle is then failed, ending the loop, and the request must
                // still be answered, with false.
                VMxSchedulerThread scheduler = new VMxSchedulerThread(cycle, events, null);
                Thread worker = new Thread(scheduler.DoWork);
                worker.Start();
                Assert.True(cycle.Running.Wait(5000));
                Task<bool> pause = Task.Factory.StartNew(() => scheduler.RequestState(VMxSchedulerState.Pause), TaskCreationOptions.LongRunning);
                Thread.Sleep(500);
                cycle.Fail.Set();
                Assert.True(pause.Wait(5000), "the request was never answered");
                Assert.False(pause.Result);
                worker.Join();
            }
        }

        /// <summary>A scheduling strategy whose first cycle fails once the test lets it.</summary>
        private sealed class FailingCycle : IMWSchedulerStrategy, IDisposable
        {
            /// <summary>
            /// Set by the first DoScheduling call, so the test knows the loop has started.
            /// </summary>
            public readonly ManualResetEventSlim Running = new ManualResetEventSlim();
            /// <summary>
            /// Set by the test to make DoScheduling return false. If it is not set within ten
            /// seconds, the wait times out and the cycle returns true.
            /// </summary>
            public readonly ManualResetEventSlim Fail = new ManualResetEventSlim();

            public IMWComponent CurrentScheduledElement => null;

            public bool Setup() => true;

            public bool TearDown() => true;

            public bool DoScheduling()
            {
                Running.Set();
                return !Fail.Wait(10000);
            }

            public void Dispose()
            {
                Running.Dispose();
                Fail.Dispose();
            }
        }

        [Fact]
        public void Events_AFailingWcfClientDoesNotKeepTheEventFromTheOthers()
        {
            // The first handler throws CommunicationException, as a WCF call to a gone client
            // would. OnVCEvent must still deliver the event to the second handler, exactly once.
            VMxEventListener listener = new VMxEventListener();
            List<VMxEventTypeEnum> received = new List<VMxEventTypeEnum>();
            listener.WCFClientRegisterForEvents((sender, args) => throw new CommunicationException("client gone"));
            listener.WCFClientRegisterForEvents((sender, args) => received.Add(args.Event.EventType));
            listener.OnVCEvent(null, new VMxEventArgs(new VMxEvent(0, VMxEventTypeEnum.VCPageLoaded, 0, 0, false)));
            Assert.Equal(VMxEventTypeEnum.VCPageLoaded, Assert.Single(received));
        }

        [Fact]
        public void FileLocker_LocksTheFileItIsGiven()
        {
            // Both temp files are locked by one locker, and writing the second must then throw
            // IOException. The files are deleted only after the locker is disposed.
            string first = Path.GetTempFileName();
            string second = Path.GetTempFileName();
            try
            {
                using (VMxFileLocker locker = new VMxFileLocker())
                {
                    Assert.True(locker.Lock(first, true));
                    Assert.True(locker.Lock(second, true));
                    Assert.Throws<IOException>(() => File.OpenWrite(second).Dispose());
                }
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }

        [Fact]
        public void Tickets_ConcurrentWaitsAllFinish()
        {
            // Eight tasks send VCPageLoaded at once, each with its own first parameter from 1 to
            // 8, straight to the provider's event service. All must finish within twenty seconds
            // and report success.
            Task<bool>[] sends = Enumerable.Range(1, 8).Select(i => Task.Run(() =>
                _mw.Provider.EventService.SendEventAndWaitForProcessing(VMxEventTypeEnum.VCPageLoaded, (uint)i, 0))).ToArray();
            Assert.True(Task.WaitAll(sends, 20000));
            Assert.All(sends, s => Assert.True(s.Result));
        }
    }
}
