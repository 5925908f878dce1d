/*
 * Drives an open project's simulation through the OA command channel and the middleware provider
 * of the shared fixture, and checks machine states, events and execution counters. Each test that
 * opens a project keeps its path in _path, and Dispose closes it, so a test that fails halfway
 * still leaves no project open for the next one. Commands go through Oa, which reduces a reply to
 * one outcome string, while Numeric builds the parameter sets for catalog reads and writes.
 * CyclesPerSecond samples the kernel's cycle counter one second apart, and Executed reads how
 * often a named component ran, the yardstick of the scheduler tests.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Xunit;

namespace Siemens.VirtualPlatform.Middleware.Tests
{
    /// <summary>
    /// The simulation of an open project: boot and shutdown, speed, reset and the reboot procedure,
    /// event service clients, realtime synchronisation, tool data. Every test leaves no project open
    /// and no simulation running.
    /// </summary>
    [Collection("Middleware")]
    public sealed class SimulationTests : IDisposable
    {
        /// <summary>
        /// Outcome strings that Oa results are compared against.
        /// </summary>
        private const string Success = "VC_CMD_RET_SUCCESS";
        private const string NotRunning = "VC_CMD_RETDETAILS_SIM_NOT_RUNNING";
        private readonly MiddlewareFixture _mw;
        private readonly OAClient _oa = new OAClient();
        /// <summary>
        /// Set by each test that opens a project and handed to CloseProject in Dispose; it stays
        /// null in a test that opens none.
        /// </summary>
        private string _path;

        public SimulationTests(MiddlewareFixture mw)
        {
            _mw = mw;
            // Makes the OA station and its mailbox catalog, which numeric writes go through.
            _mw.LoadApplication();
        }

        /// <summary>
        /// The machine state as the session controller holds it, read fresh on every access.
        /// </summary>
        private MWMachineStateEnum State => _mw.Provider.SessionStateController.MachineState;

        /// <summary>The reply's detail code, else its result.</summary>
        private string Oa(string command, params string[][] parameters)
        {
            var reply = MiddlewareFixture.Oa(_oa, command, parameters);
            return OAClient.Outcome(reply);
        }

        private static string[] Speed(string value)
        {
            // One parameter is a name, type, value triple; the speed goes out as uint32 text.
            return new[] { "VC_OA_CMD_PARAM_SIM_SPEED", "uint32", value };
        }

        private static string[][] Numeric(string entry, string type, string value = null)
        {
            // The value triple is built only for writes; Where drops the null, so a read sends
            // three parameters and a write four.
            return new[] { new[] { "VC_OA_CMD_PARAM_ENTRYNAME", "string", entry }, new[] { "VC_OA_CMD_PARAM_CATALOGNAME", "string", "NCK_CATALOG" },
                new[] { "VC_OA_CMD_PARAM_TYPE", "string", type }, value == null ? null : new[] { "VC_OA_CMD_PARAM_VALUE", "string", value } }.Where(p => p != null).ToArray();
        }

        /// <summary>The cycles the NC kernel counts in its catalog entry CycleCounter, over one second.</summary>
        private double CyclesPerSecond()
        {
            // Reads CycleCounter as UnsignedInt64 from the NCK catalog and parses the reply's
            // return value.
            Func<ulong> cycles = () => ulong.Parse(OAClient.Value(MiddlewareFixture.Oa(_oa, "VC_OA_READNUMERICVALUE",
                Numeric("CycleCounter", "UnsignedInt64")), "VC_CMD_PARAM_RETURN_VALUE"));
            ulong first = cycles();
            Stopwatch watch = Stopwatch.StartNew();
            Thread.Sleep(1000);
            // Dividing by the measured time rather than by 1 absorbs Sleep overrunning: 510 cycles
            // over 1.02 s give 500 per second.
            return (cycles() - first) / watch.Elapsed.TotalSeconds;
        }

        private long Executed(string component)
        {
            // ExecuteCount counts the component's executions and is read without stopping the
            // scheduler, so two reads may differ by the cycles in between.
            return ((VMxComponent)_mw.Provider.ComponentService.GetComponentList().GetComponentByName(component)).ExecuteCount.Count;
        }

        [Fact]
        public void J8_BootCyclesTheComponentsInOrderAndShutdownStopsThem()
        {
            // Opened without booting, as the NotRunning replies after the same call in
            // Simulation_CommandsAreRefusedOutsideTheirStates show, so the boot below is the one
            // measured.
            _path = MiddlewareFixture.OpenProject(_oa, false);
            // Read at the end of each cycle, on the scheduler's thread: the NCK ran in every cycle,
            // the PLC (period 2) in every second one.
            var counts = new ConcurrentQueue<long[]>();
            EventHandler<IVMxEventArgsV1> cycleDone = (sender, args) =>
            {
                // The sample stops at 1000 entries; the check and Enqueue run on the one scheduler
                // thread, so the queue never grows past that.
                if (args.Event.EventType == VMxEventTypeEnum.SchedulerCycleFinished && counts.Count < 1000)
                {
                    counts.Enqueue(new[] { Executed("simNCK"), Executed("PLCSimAdv") });
                }
            };
            using (EventRecorder events = new EventRecorder(_mw))
            {
                _mw.Provider.EventService.RegisterForEvents(cycleDone);
                try
                {
                    Assert.Equal(Success, Oa("VC_OA_BOOT"));
                    Assert.NotNull(events.Wait(VMxEventTypeEnum.NcuIsStarted));
                    // The one second of sampling also gives the handler time to collect its 1000
                    // cycles before it is unregistered.
                    Assert.True(CyclesPerSecond() > 0);
                }
                finally
                {
                    // Unregistered in finally so the handler never stays on the event service that
                    // later tests share.
                    _mw.Provider.EventService.UnregisterForEvents(cycleDone);
                }
                Assert.Equal(Success, Oa("VC_OA_SHUTDOWN"));
                // The controllers' events keep pace with the cycles, so the shutdown's come at once.
                Assert.NotNull(events.Wait(VMxEventTypeEnum.NcuIsStopped));
            }
            // Exactly 1000 proves the cap was reached, so enough cycles ran while the handler was
            // registered.
            Assert.Equal(1000, counts.Count);
            // Integer division keeps the PLC at half the NCK rounded down: after 7 NCK runs the
            // PLC has run 3 times, and 7 / 2 is 3.
            Assert.All(counts, c => Assert.Equal(c[0] / 2, c[1]));
            // Shutdown stops the scheduling service but leaves the project open.
            Assert.False(_mw.Provider.BackendServiceProvider.SchedulingService.IsActive);
            Assert.Equal(MWMachineStateEnum.Open, State);
        }

        [Fact]
        public void J9_RealTimeSpeedPacesTheCyclesAndFullSpeedLiftsThePace()
        {
            _path = MiddlewareFixture.OpenProject(_oa);
            // 100 asks for real time, the pace the next measurement is checked against.
            Assert.Equal(Success, Oa("VC_OA_SET_SIM_SPEED", Speed("100")));
            double realTime = CyclesPerSecond();
            // MD10050 of the NCK is 2 ms: 500 cycles a second, measured as 100 %.
            Assert.InRange(realTime, 250, 550);
            // The reported speed may fall short of the requested 100 when cycles lag, hence the
            // lower bound of 80.
            Assert.InRange(uint.Parse(OAClient.Value(MiddlewareFixture.Oa(_oa, "VC_OA_GETSIMULATIONSPEED"), "VC_OA_GETSIMULATIONSPEED")), 80u, 100u);
            // The largest uint32 value, the request this test's name calls full speed.
            Assert.Equal(Success, Oa("VC_OA_SET_SIM_SPEED", Speed("4294967295")));
            // Full speed must at least double the cycle rate measured at real time.
            Assert.True(CyclesPerSecond() > 2 * realTime);
            Assert.True(uint.Parse(OAClient.Value(MiddlewareFixture.Oa(_oa, "VC_OA_GETSIMULATIONSPEED"), "VC_OA_GETSIMULATIONSPEED")) > 100);
        }

        [Fact]
        public void J10_ResetAndTheRebootEventRunTheRebootProcedure()
        {
            _path = MiddlewareFixture.OpenProject(_oa);
            using (EventRecorder events = new EventRecorder(_mw))
            {
                // A reset stops the NCU and starts it again.
                Assert.Equal(Success, Oa("VC_OA_RESET"));
                Assert.NotNull(events.Wait(VMxEventTypeEnum.NcuIsStopped));
                Assert.NotNull(events.Wait(VMxEventTypeEnum.NcuIsStarted));
                // NcuRebootEvent of vmxbackend.xml: the same procedure, requested by a controller.
                Assert.True(_mw.Open<IVMxEventServiceV1>().SendEventAndWaitForProcessing(VMxEventTypeEnum.NCUReboot));
                Assert.NotNull(events.Wait(VMxEventTypeEnum.NcuIsStopped));
                Assert.NotNull(events.Wait(VMxEventTypeEnum.NcuIsStarted));
                // The state change that closes the procedure reports a reset in its LParam.
                Assert.Equal((uint)VMxStateChangeEnum.E_RESETED, events.Wait(VMxEventTypeEnum.VMxStateChanged).LParam);
            }
            // After both reboots the machine runs again with its scheduler active.
            Assert.Equal(MWMachineStateEnum.Run, State);
            Assert.True(_mw.Provider.BackendServiceProvider.SchedulingService.IsRunning);

            // A procedure that suspends the scheduling and then fails still lets the simulation go on.
            VCProcedureProcessor processor = new VCProcedureProcessor(new FailingProcedure(),
                new VMxProcedureTools(_mw.Provider.ComponentService, _mw.Provider.BackendServiceProvider.SchedulingService, _mw.Provider.OACommService),
                _mw.Provider.ComponentService, _mw.Provider.StateOperationManager, _mw.Provider.NCUPerformanceService);
            // The action boots a component no list contains, so the procedure reports failure.
            Assert.False(processor.ExecuteProcedure("Failing"));
            // The scheduling the procedure suspended is running again although the procedure
            // failed.
            Assert.True(_mw.Provider.BackendServiceProvider.SchedulingService.IsRunning);
        }

        /// <summary>One procedure that suspends the scheduling and boots a component that is not there.</summary>
        private sealed class FailingProcedure : IMWProcedureProvider
        {
            public IVCResult<IMWXmlProcedureElement> GetProcedure(string procedureName)
            {
                // A fresh queue on every call, with the requested name echoed back, so any name
                // yields the same single failing action.
                VMxXmlActionQueue actions = new VMxXmlActionQueue();
                actions.Enqueue(new VMxXmlAction { ModuleName = "NoSuchComponent", Function = "Boot" });
                return new VCResult<IMWXmlProcedureElement>(new VMxXmlProcedureElement { Name = procedureName, SuspendScheduling = true, Actions = actions }, true);
            }

            /// <summary>
            /// Every name counts as known, so the processor never rejects the procedure before
            /// running it.
            /// </summary>
            public bool IsKnownProcedure(string procedureName) => true;
        }

        [Fact]
        public void J14_SubscribedClientGetsTheEventsThatAreNotInternalWhileTheSimulationRuns()
        {
            EventCallback client = new EventCallback();
            ChannelFactory<IVMxEventServiceV1> factory = MiddlewareFixture.Factory<IVMxEventServiceV1>(client);
            try
            {
                // Subscribed before the project opens, so the client also receives the events of
                // opening it.
                factory.CreateChannel().Subscribe();
                _path = MiddlewareFixture.OpenProject(_oa);
                IVMxEventServiceV1 events = _mw.Open<IVMxEventServiceV1>();
                Assert.True(events.SendEventAndWaitForProcessing(VMxEventTypeEnum.Alarm_Start));
                Assert.True(events.SendEventAndWaitForProcessing(VMxEventTypeEnum.VCGuiCommand, 7, 8));
                IVMxEventV1 received;
                // Drains whatever arrives until the GUI command, checking that no internal event
                // was passed on; each wait gives up after 5 s.
                do
                {
                    Assert.True(client.Events.TryTake(out received, 5000));
                    // Internal: alarms and the running scheduler's cycle events.
                    Assert.DoesNotContain(received.EventType, new[] { VMxEventTypeEnum.Alarm_Start, VMxEventTypeEnum.SchedulerCycleStart,
                        VMxEventTypeEnum.SchedulingComponentCycleDone, VMxEventTypeEnum.SchedulerCycleFinished });
                }
                while (received.EventType != VMxEventTypeEnum.VCGuiCommand);
                // The two numbers passed with the command arrive as LParam and WParam.
                Assert.Equal(7u, received.LParam);
                Assert.Equal(8u, received.WParam);

                // A client gone without Unsubscribe: its subscription is dropped, the middleware goes on.
                factory.Abort();
                // Sending on a task bounds a middleware that hangs on the dead callback to 10 s
                // instead of blocking the test run.
                Task<bool> sent = Task.Run(() => events.SendEventAndWaitForProcessing(VMxEventTypeEnum.VCGuiCommand)
                    && events.SendEventAndWaitForProcessing(VMxEventTypeEnum.VCGuiCommand));
                Assert.True(sent.Wait(10000) && sent.Result, "the middleware stopped answering");
            }
            finally
            {
                factory.Abort();
            }
        }

        /// <summary>
        /// Callbacks are not posted to the caller's synchronisation context, so they arrive on
        /// channel threads while the test thread blocks in TryTake.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        private sealed class EventCallback : IVMxEventServiceCallbackV1
        {
            /// <summary>
            /// A blocking collection lets the test wait for each event with a timeout.
            /// </summary>
            public readonly BlockingCollection<IVMxEventV1> Events = new BlockingCollection<IVMxEventV1>();

            public void OnVCEvent(VMxEvent vcEvent)
            {
                Events.Add(vcEvent);
            }
        }

        [Fact]
        public void J15_RealtimeClientHoldsEachCycleOfItsComponentUntilItTransacts()
        {
            _path = MiddlewareFixture.OpenProject(_oa);
            IVMxRealtimeEventServiceV1 realtime = _mw.Open<IVMxRealtimeEventServiceV1>();
            // Registration names a module; an unknown one is refused rather than creating a sync
            // pair.
            Assert.False(realtime.RegisterForRealtimeEvents("NoSuchModule", "T1").Succeeded);
            IVMxRealtimeEventSyncronisationV1 sync = realtime.RegisterForRealtimeEvents("PLCSimAdv", "T1").Value;
            // The client's side, in the middleware's process: named semaphores do not cross processes under Mono.
            VCSemaphore executeDone = new VCSemaphore(sync.SyncElementExecuteDoneName);
            VCSemaphore transactDone = new VCSemaphore(sync.SyncElementTransactDoneName);
            bool serving = true;
            try
            {
                // Both semaphores must exist before the first wait on their handles.
                Assert.True(executeDone.Create(0, 1) && transactDone.Create(0, 1));
                long[] counts = new long[3];
                for (int cycle = 0; cycle < counts.Length; cycle++)
                {
                    // The execute signal marks the component's cycle as done and now held for the
                    // client.
                    Assert.True(executeDone.GetWaitHandle().WaitOne(5000));
                    counts[cycle] = Executed("PLCSimAdv");
                    Thread.Sleep(100);
                    // After 100 ms the count has not moved: the component does not run again until
                    // the client releases the transaction.
                    Assert.Equal(counts[cycle], Executed("PLCSimAdv"));
                    transactDone.Release();
                }
                // Each release lets exactly one more cycle through, so the three counts rise by
                // one.
                Assert.Equal(new[] { counts[0], counts[0] + 1, counts[0] + 2 }, counts);
            }
            finally
            {
                // Served until shut down: a cycle waits for the client as long as it is registered.
                Task served = Task.Run(() =>
                {
                    while (serving)
                    {
                        // The null-conditional call copes with a handle already gone, and
                        // WaitOne(100) lets the loop see serving turn false within 100 ms.
                        if (executeDone.GetWaitHandle()?.WaitOne(100) == true)
                        {
                            transactDone.Release();
                        }
                    }
                });
                // Closing runs while the helper task keeps answering, so shutdown is never held at
                // a waiting cycle.
                _mw.CloseProject(_oa, _path);
                Assert.True(realtime.UnregisterForRealtimeEvents("PLCSimAdv", "T1"));
                // Cleared only after unregistering, when no cycle waits for the client any more.
                serving = false;
                served.Wait();
                // Disposed only after the helper task has ended, so no wait runs on a disposed
                // handle.
                executeDone.Dispose();
                transactDone.Dispose();
            }
        }

        [Fact]
        public void J20_ChangedToolOffsetIsUploadedAsTO_INI()
        {
            _path = MiddlewareFixture.OpenProject(_oa);
            var toolData = ((VMxBackendServiceProvider)_mw.Provider.BackendServiceProvider).ToolDataService;
            // A new directory per run under the temp path, so runs never share or overwrite the
            // copy.
            string copy = Path.Combine(Path.GetTempPath(), "mw-" + Guid.NewGuid().ToString("N"), "TO_INI.INI");
            using (var uploaded = new ManualResetEventSlim())
            {
                // The upload event fires after the tool offset write has been written out to
                // TO_INI.
                EventHandler onUploaded = (sender, args) => uploaded.Set();
                toolData.TO_INIUpdatedEvent += onUploaded;
                try
                {
                    // The write targets the tool offset that the check below reads back from
                    // TO_INI.
                    Assert.Equal(Success, Oa("VC_OA_WRITENUMERICVALUE", Numeric("NCK.TC_DP1[2,1]", "SignedInt64", "12")));
                    Assert.True(uploaded.Wait(5000));
                }
                finally
                {
                    toolData.TO_INIUpdatedEvent -= onUploaded;
                }
            }
            // Copying creates the target directory, which does not exist yet.
            Assert.True(toolData.CreateDirectoryAndCopyTO_INIToDestination(copy));
            // The entry must appear as its own CRLF-terminated line with the written value.
            Assert.Contains("$TC_DP1[2,1]=12\r\n", File.ReadAllText(copy));
            // Removes the temp directory together with the copy.
            Directory.Delete(Path.GetDirectoryName(copy), true);
        }

        [Fact]
        public void Simulation_CommandsAreRefusedOutsideTheirStates()
        {
            // Without a project, boot and speed commands fail before any state check.
            Assert.Equal("VC_CMD_RETDETAILS_NO_PROJECT_OPEN", Oa("VC_OA_BOOT"));
            Assert.Equal("VC_CMD_RETDETAILS_NO_PROJECT_OPEN", Oa("VC_OA_SET_SIM_SPEED", Speed("100")));
            _path = MiddlewareFixture.OpenProject(_oa, false);
            // Opened but not booted: shutdown, reset and the speed query all need a running
            // simulation.
            Assert.Equal(NotRunning, Oa("VC_OA_SHUTDOWN"));
            Assert.Equal(NotRunning, Oa("VC_OA_RESET"));
            Assert.Equal(NotRunning, Oa("VC_OA_GETSIMULATIONSPEED"));
            Assert.Equal(Success, Oa("VC_OA_BOOT"));
            // A second boot is refused while the first one runs.
            Assert.Equal("VC_CMD_RETDETAILS_SIM_RUNNING", Oa("VC_OA_BOOT"));
            // 50 is refused, as is a speed command with no speed parameter at all.
            Assert.Equal("VC_CMD_RETDETAILS_SIM_SPEED_INVALID", Oa("VC_OA_SET_SIM_SPEED", Speed("50")));
            Assert.Equal("VC_CMD_RETDETAILS_SIM_SPEED_INVALID", Oa("VC_OA_SET_SIM_SPEED"));
        }

        public void Dispose()
        {
            // xUnit disposes the test class after every test, failed or not; the project is closed
            // before the OA client it is closed through is disposed.
            _mw.CloseProject(_oa, _path);
            _oa.Dispose();
        }
    }
}
