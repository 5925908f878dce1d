/*
 * Drives middleware jobs through the same entry points a real client uses. OA commands go out
 * through an OAClient as a command name plus name, type and value triples, and replies are read
 * back by parameter name. Services are opened from the shared fixture, and events are caught with
 * an EventRecorder. Whether the licence is granted depends on whether a GrantingLicence is in
 * scope. The Collection attribute keeps these tests from running in parallel with the other tests
 * of the same collection, so the events and state each test sees come from its own calls.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Xunit;

namespace Siemens.VirtualPlatform.Middleware.Tests
{
    /// <summary>
    /// The jobs that need no open project, each driven through its real entry.
    /// </summary>
    [Collection("Middleware")]
    public class JobTests
    {
        /// <summary>
        /// Reply parameter holding the overall outcome, such as VC_CMD_RET_SUCCESS or
        /// VC_CMD_RET_FAIL.
        /// </summary>
        private const string Result = "VC_CMD_PARAM_RETURN_RESULT";
        /// <summary>
        /// Reply parameter holding the detail code that explains the outcome, such as
        /// VC_CMD_RETDETAILS_NO_LICENSE.
        /// </summary>
        private const string Details = "VC_CMD_PARAM_RETURN_DETAILS";
        private readonly MiddlewareFixture _mw;

        public JobTests(MiddlewareFixture mw)
        {
            _mw = mw;
        }

        /// <summary>
        /// Builds one OA command parameter as the name, type and value triple that
        /// MiddlewareFixture.Oa takes. The type text matters: a session id typed "string" instead
        /// of "uint32" is refused, as RuleTests shows.
        /// </summary>
        private static string[] P(string name, string type, string value)
        {
            return new[] { name, type, value };
        }

        [Fact]
        public void J2_LicenceIsRefusedOnAppLoadAndSessionStart()
        {
            // The recorder is created before LoadApplication, so the Unlicensed event raised
            // during the load is already being recorded.
            using (EventRecorder events = new EventRecorder(_mw))
            {
                _mw.LoadApplication();
                Assert.NotNull(events.Wait(VMxEventTypeEnum.Unlicensed));
            }
            using (OAClient oa = new OAClient())
            {
                // No GrantingLicence is in scope, so the start fails with the NO_LICENSE detail
                // even though version 1.0 is otherwise accepted.
                XElement reply = MiddlewareFixture.Oa(oa, "VC_OA_STARTSESSION", P("VC_OA_CMD_PARAM_VERSION", "string", "1.0"));
                Assert.Equal("VC_CMD_RET_FAIL", OAClient.Value(reply, Result));
                Assert.Equal("VC_CMD_RETDETAILS_NO_LICENSE", OAClient.Value(reply, Details));
            }
        }

        [Fact]
        public void J11_SessionRegistersJobListAndEnds()
        {
            // The using blocks dispose in reverse order, so the licence stays granted until the
            // client and the recorder are gone. Held lists the licences currently taken, which is
            // how the test sees that the OA licence is given back.
            using (GrantingLicence licence = new GrantingLicence())
            using (EventRecorder events = new EventRecorder(_mw))
            using (OAClient oa = new OAClient())
            {
                // Before the application is loaded the session is refused, and the OA licence
                // taken for it is given back.
                XElement refused = MiddlewareFixture.Oa(oa, "VC_OA_STARTSESSION", P("VC_OA_CMD_PARAM_VERSION", "string", "1.0"));
                Assert.Equal("VC_CMD_RETDETAILS_NO_LICENSE", OAClient.Value(refused, Details));
                Assert.DoesNotContain("cmvm_simit_connector", licence.Held);

                _mw.LoadApplication();
                XElement start = MiddlewareFixture.Oa(oa, "VC_OA_STARTSESSION", P("VC_OA_CMD_PARAM_VERSION", "string", "1.0"));
                Assert.Equal("VC_CMD_RET_SUCCESS", OAClient.Value(start, Result));
                // The session id comes back as text and is sent on as a uint32 parameter. The
                // NotifyJoblistRegistration event carries the same number in LParam.
                string id = OAClient.Value(start, "VC_CMD_PARAM_RETURN_SESSIONID");

                XElement register = MiddlewareFixture.Oa(oa, "VC_OA_REGISTERJOBLIST",
                    P("VC_OA_CMD_PARAM_SESSIONID", "uint32", id), P("VC_OA_CMD_PARAM_JOBLIST_NAME", "string", "jobs"));
                Assert.Equal("VC_CMD_RET_SUCCESS", OAClient.Value(register, Result));
                Assert.Equal(uint.Parse(id), events.Wait(VMxEventTypeEnum.NotifyJoblistRegistration).LParam);

                XElement end = MiddlewareFixture.Oa(oa, "VC_OA_ENDSESSION", P("VC_OA_CMD_PARAM_SESSIONID", "uint32", id));
                Assert.Equal("VC_CMD_RET_SUCCESS", OAClient.Value(end, Result));
                // Ending the session returns its licence, so Held no longer lists it even while
                // GrantingLicence is still alive.
                Assert.DoesNotContain("cmvm_simit_connector", licence.Held);
            }

            // A released job list id is given out again, not one that is still in use.
            IVMxOACommandServiceV1 jobLists = _mw.Open<IVMxOACommandServiceV1>();
            // Three instances are created so that releasing the first leaves a gap below ids still
            // in use. If the ids were 1, 2 and 3, releasing 1 and creating again must return 1,
            // not 4.
            uint[] ids = Enumerable.Range(0, 3).Select(i => jobLists.CreateJobListInstance("list" + i, 10).Value).ToArray();
            Assert.True(jobLists.ReleaseJobListInstance(ids[0]));
            IVCResult<uint> again = jobLists.CreateJobListInstance("again", 10);
            Assert.True(again.Succeeded);
            Assert.Equal(ids[0], again.Value);
            // Releases the remaining instances so later tests start with none held.
            foreach (uint id in ids.Skip(1).Concat(new[] { again.Value }))
            {
                Assert.True(jobLists.ReleaseJobListInstance(id));
            }
        }

        [Fact]
        public void J17_VersionFileIsReadAndCompared()
        {
            // Writes a small version document with one component to a temp file. The file is
            // deleted right after ReadVersions, before any assertion runs.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Info><Name>VMx</Name><Version>04.08.01.00.012</Version>"
                + "<Component><Name>NCK</Name><Version>6.2</Version></Component></Info>");
            IVMxVersionElementV1 info = _mw.Open<IVMxVersionServiceV1>().ReadVersions(file).Value;
            File.Delete(file);

            Assert.Equal("VMx", info.Name);
            Assert.Equal("NCK", info.Components.Single().Name);
            // The five-part text 04.08.01.00.012 must rank above the display form "4.8 SP1", while
            // ToVersionString gives the stored text back unchanged.
            MWDisplayVersion version = new MWDisplayVersion(info.Version);
            Assert.True(version.CompareTo(new MWDisplayVersion("4.8 SP1")) > 0);
            Assert.Equal("04.08.01.00.012", version.ToVersionString);
        }

        [Fact]
        public void J18_CultureIsSetOnlyIfInstalled()
        {
            IVMxApplicationSettingsServiceV1 settings = _mw.Open<IVMxApplicationSettingsServiceV1>();
            // The program's folder holds no culture folders (the tests' folder does): only its default is installed.
            Assert.True(settings.SetCultureInfo(new CultureInfo("en-US")));
            // sv-SE has no culture folder next to the program, so SetCultureInfo answers false
            // instead of throwing.
            Assert.False(settings.SetCultureInfo(new CultureInfo("sv-SE")));
        }

        [Fact]
        public void J19_RegisteredProcessIsPersistedUntilUnregistered()
        {
            // A real sleep process gives a live pid for about thirty seconds.
            using (Process child = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    IVMxEventServiceV1 events = _mw.Open<IVMxEventServiceV1>();
                    // The pid goes in the event's first parameter. The file is read straight after
                    // the call, which relies on the call waiting until the event has been
                    // processed.
                    Assert.True(events.SendEventAndWaitForProcessing(VMxEventTypeEnum.RegisterProcess, (uint)child.Id, 0));
                    Assert.Contains(child.Id, PersistedPids());
                    Assert.True(events.SendEventAndWaitForProcessing(VMxEventTypeEnum.UnregisterProcess, (uint)child.Id, 0));
                    Assert.DoesNotContain(child.Id, PersistedPids());
                }
                finally
                {
                    // Killed in finally so that a failing assertion does not leave the process
                    // running.
                    child.Kill();
                }
            }
        }

        /// <summary>
        /// Loads the persistent data file fresh on each call and returns the Pid of every
        /// ActiveProcess element at any depth. Matching on LocalName ignores any XML namespace. The
        /// int cast throws if an ActiveProcess element has no Pid attribute.
        /// </summary>
        private static int[] PersistedPids()
        {
            return XDocument.Load(VMxPathHelper.GetMWPersistentDataFilePath()).Descendants().Where(e => e.Name.LocalName == "ActiveProcess")
                .Select(p => (int)p.Attribute("Pid")).ToArray();
        }

        [Fact]
        public void J21_PerformanceSampleReachesTheMonitor()
        {
            // Raises PaceResumeHasFailed and waits until it is processed. The component service
            // must then report exactly one changed PerformanceAveragPercentage sample, with value
            // 0.
            Assert.True(_mw.Open<IVMxEventServiceV1>().SendEventAndWaitForProcessing(VMxEventTypeEnum.PaceResumeHasFailed));
            // The component service contract calls back into the client, so it is opened with a
            // callback that does nothing.
            IVMxComponentServiceV1 components = _mw.Open<IVMxComponentServiceV1>(new ComponentCallback());
            IVMxSampleDataEntryV1 sample = components.GetChangedSampleItems().Value
                .Single(s => s.SampleType == VMxSampleTypeEnum.PerformanceAveragPercentage);
            Assert.Equal(0u, sample.Value);
            // A second read returns nothing: each change is handed out once.
            Assert.Empty(components.GetChangedSampleItems().Value);
        }

        /// <summary>
        /// Empty callback for the component service; the test ignores component list updates.
        /// </summary>
        private sealed class ComponentCallback : IVMxComponentServiceCallbackV1
        {
            public void AddComponent(string name, uint id, bool isScheduled)
            {
            }

            public void ResetComponentList()
            {
            }
        }

        [Fact]
        public void J24_AppLoadFindsTheOnlineDriverSimulationOff()
        {
            // Before the load, the online driver client gives no answer at all:
            // IsSimulationStateOn fails rather than reporting on or off.
            Assert.False(new VMxS7DOSClient().IsSimulationStateOn().Succeeded);
            // With the licence granted, the load must still reach MainApplicationLoaded even
            // though the driver query fails.
            using (new GrantingLicence())
            using (EventRecorder events = new EventRecorder(_mw))
            {
                _mw.LoadApplication();
                Assert.NotNull(events.Wait(VMxEventTypeEnum.MainApplicationLoaded));
            }
        }
    }
}
