using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Xunit;

namespace Siemens.VirtualPlatform.Middleware.Tests
{
    /// <summary>
    /// OA events, the data dictionary with numeric values, and viewlet hosting on project open and
    /// boot. The front end's load comes first: it makes the OA station and its catalog SVCC. Every
    /// test leaves no project open and no simulation running.
    /// </summary>
    [Collection("Middleware")]
    public sealed class OATests : IDisposable
    {
        private const string Success = "VC_CMD_RET_SUCCESS";
        private const string Invalid = "VC_CMD_RETDETAILS_PARAMETER_INVALID";
        private readonly MiddlewareFixture _mw;
        private readonly OAClient _oa = new OAClient();
        private string _path;

        public OATests(MiddlewareFixture mw)
        {
            _mw = mw;
            _mw.LoadApplication();
        }

        private static string[] P(string name, string type, string value)
        {
            return new[] { name, type, value };
        }

        private static string[] Events(string list, string type = "uint64array")
        {
            return P("VC_OA_CMD_PARAM_EVENT_LIST", type, list);
        }

        /// <summary>Entry, catalog and type of a numeric value command, then its further parameters.</summary>
        private static string[][] Numeric(string entry, string type, params string[][] more)
        {
            return new[] { P("VC_OA_CMD_PARAM_ENTRYNAME", "string", entry), P("VC_OA_CMD_PARAM_CATALOGNAME", "string", "NCK_CATALOG"),
                P("VC_OA_CMD_PARAM_TYPE", "string", type) }.Concat(more).ToArray();
        }

        private static string[] Value(string value)
        {
            return P("VC_OA_CMD_PARAM_VALUE", "string", value);
        }

        private XElement Reply(string command, params string[][] parameters)
        {
            return MiddlewareFixture.Oa(_oa, command, parameters);
        }

        /// <summary>The reply's detail code, else its result.</summary>
        private string Oa(string command, params string[][] parameters)
        {
            XElement reply = Reply(command, parameters);
            return OAClient.Outcome(reply);
        }

        private string Id(string entry)
        {
            return Oa("VC_OA_GETDICTIONARYID", P("VC_OA_CMD_PARAM_ENTRYNAME", "string", entry));
        }

        private void OpenProject(bool boot = true)
        {
            _path = MiddlewareFixture.OpenProject(_oa, boot);
        }

        [Fact]
        public void J12_RegisteredEventHoldsTheSimulationUntilTheClientContinues()
        {
            OpenProject();
            // Named semaphores are process-local under Mono, so only a client in this process can
            // take part in the handshake. The PLC stand-in raises no events (its Events stay 0), so
            // only NCK events (IPO = 1, every cycle) occur.
            using (VCSemaphore waitForEvents = new VCSemaphore("VC_OA_WAIT_FOR_EVENTS"))
            using (VCSemaphore continueSimulation = new VCSemaphore("VC_OA_CONTINUE_SIMULATION"))
            {
                Assert.True(waitForEvents.Create(0, 1) && continueSimulation.Create(0, 1));
                Assert.Equal(Success, Oa("VC_OA_REGISTERFOREVENTS", Events("1,256")));
                Assert.Equal(Success, Oa("VC_OA_WAITFOREVENTS"));
                Assert.True(waitForEvents.GetWaitHandle().WaitOne(20000));
                Assert.Equal(new ulong[] { 1 }, _mw.Provider.DataDictionaryAccessService.GetValue<ulong[]>("SVCC", "EventContainer").Value);

                Assert.Equal(Success, Oa("VC_OA_CONTINUESIMULATION"));
                Assert.True(continueSimulation.Release());
                Assert.True(waitForEvents.GetWaitHandle().WaitOne(20000), "the simulation did not continue");

                // Unregistering frees the simulation that waits for the client again.
                Assert.Equal(Success, Oa("VC_OA_UNREGISTEREVENTS"));
                Assert.True(Task.Run(() => _mw.Provider.EventService.SendEventAndWaitForProcessing(VMxEventTypeEnum.VCPageLoaded)).Wait(20000));
                Assert.Equal("VC_CMD_RETDETAILS_NO_EVENTS", Oa("VC_OA_WAITFOREVENTS"));
            }
        }

        [Fact]
        public void J13_DictionaryFindsAPatternEntryAndItsValueIsWrittenAndRead()
        {
            OpenProject();
            XElement record = Reply("VC_OA_GETDICTIONARYID", P("VC_OA_CMD_PARAM_ENTRYNAME", "string", "NCK.R[7]"));
            Assert.Equal(Success, OAClient.Value(record, "VC_CMD_PARAM_RETURN_RESULT"));
            Assert.Equal("NCK.R[7]", OAClient.Value(record, "VC_CMD_PARAM_RETURN_ENTRYNAME"));
            Assert.Equal("NCK_CATALOG", OAClient.Value(record, "VC_CMD_PARAM_RETURN_SHMNAME"));
            Assert.Equal("Double", OAClient.Value(record, "VC_CMD_PARAM_RETURN_TYPE"));

            Assert.Equal(Success, Oa("VC_OA_WRITENUMERICVALUE", Numeric("NCK.R[7]", "SignedInt64", Value("42"))));
            Assert.Equal("42", OAClient.Value(Reply("VC_OA_READNUMERICVALUE", Numeric("NCK.R[7]", "SignedInt64")), "VC_CMD_PARAM_RETURN_VALUE"));
        }

        [Fact]
        public void J23_ProjectOpensAndBootsWithoutAViewletWindow()
        {
            // No viewlet window is loaded (there is no window system), so embedding it on open
            // succeeds trivially and the keyboard hook of the boot is refused without failing it.
            Assert.NotNull(_mw.Provider.ViewletHostingService);
            OpenProject();
            Assert.False(_mw.Provider.ViewletHostingService.SetKeybordHook());
            Assert.True(_mw.Provider.BackendServiceProvider.SchedulingService.IsActive);
        }

        [Fact]
        public void Oa_EventAndValueCommandsNeedAProjectAndARunningSimulation()
        {
            Assert.Equal("VC_CMD_RETDETAILS_NO_PROJECT_OPEN", Id("NCK.R[1]"));
            Assert.Equal("VC_CMD_RETDETAILS_NO_PROJECT_OPEN", Oa("VC_OA_REGISTERFOREVENTS", Events("1")));
            Assert.Equal("VC_CMD_RETDETAILS_NO_PROJECT_OPEN", Oa("VC_OA_WAITFOREVENTS"));
            Assert.Equal(Invalid, Oa("VC_OA_REGISTERFOREVENTS"));

            OpenProject(false);
            Assert.Equal("VC_CMD_RETDETAILS_SIM_NOT_RUNNING", Oa("VC_OA_READNUMERICVALUE", Numeric("NCK.R[1]", "Double")));
            Assert.Equal("VC_CMD_RETDETAILS_SIM_NOT_RUNNING", Oa("VC_OA_WRITENUMERICVALUE", Numeric("NCK.R[1]", "Double", Value("1"))));
            Assert.Equal("VC_CMD_RETDETAILS_SIM_NOT_RUNNING", Oa("VC_OA_WAITFOREVENTS"));
            Assert.Equal("VC_CMD_RETDETAILS_SIM_NOT_RUNNING", Oa("VC_OA_CONTINUESIMULATION"));
        }

        [Fact]
        public void Oa_BadEventsEntriesAndValuesGetTheirDetails()
        {
            OpenProject();
            Assert.Equal("VC_CMD_RETDETAILS_NO_EVENTS", Oa("VC_OA_WAITFOREVENTS"));
            Assert.Equal("VC_CMD_RETDETAILS_UNKNOWN_EVENT", Oa("VC_OA_REGISTERFOREVENTS", Events("1,3")));
            Assert.Equal(Invalid, Oa("VC_OA_REGISTERFOREVENTS", Events("1", "string")));

            Assert.Equal("VC_CMD_RETDETAILS_UNKNOWN_ELEMENT", Id("NCK.NOSUCH"));
            // Matches the pattern NCK.R[n], but the kernel has no such R-parameter.
            Assert.Equal("VC_CMD_RETDETAILS_UNKNOWN_ELEMENT", Id("NCK.R[99999]"));

            Assert.Equal(Success, Oa("VC_OA_WRITENUMERICVALUE", Numeric("NCK.R[1]", "SignedInt64", Value("5"))));
            // A missing value, a misnamed type before a good value, an unknown catalog: refused
            // before the component is asked, nothing is written.
            Assert.Equal(Invalid, Oa("VC_OA_WRITENUMERICVALUE", Numeric("NCK.R[1]", "SignedInt64")));
            string[][] misnamed = Numeric("NCK.R[1]", "SignedInt64", Value("6"));
            misnamed[2][0] = "VC_OA_CMD_PARAM_KIND";
            Assert.Equal(Invalid, Oa("VC_OA_WRITENUMERICVALUE", misnamed));
            string[][] otherCatalog = Numeric("NCK.R[1]", "SignedInt64", Value("6"));
            otherCatalog[1][2] = "NO_CATALOG";
            Assert.Equal(Invalid, Oa("VC_OA_WRITENUMERICVALUE", otherCatalog));
            Assert.Equal("5", OAClient.Value(Reply("VC_OA_READNUMERICVALUE", Numeric("NCK.R[1]", "SignedInt64")), "VC_CMD_PARAM_RETURN_VALUE"));
            // The component refuses an unknown entry.
            Assert.Equal(Invalid, Oa("VC_OA_READNUMERICVALUE", Numeric("NCK.NOSUCH", "SignedInt64")));
        }

        public void Dispose()
        {
            _mw.CloseProject(_oa, _path);
            _oa.Dispose();
        }
    }
}
