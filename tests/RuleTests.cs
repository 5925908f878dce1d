using System.Linq;
using System.Threading.Tasks;
using Siemens.VirtualPlatform.Middleware.Interfaces;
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
                Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID",
                    Details(oa, "VC_OA_ENDSESSION", new[] { "VC_OA_CMD_PARAM_SESSIONID", "string", "1" }));
                Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID",
                    Details(oa, "VC_OA_REGISTERJOBLIST", new[] { "VC_OA_CMD_PARAM_SESSIONID", "uint32", "1" }));
                Assert.Equal("VC_CMD_RETDETAILS_INTERNAL_ERROR",
                    Details(oa, "VC_OA_ENDSESSION", new[] { "VC_OA_CMD_PARAM_SESSIONID", "uint32", "77" }));
                Assert.Equal("VC_CMD_RET_FAIL", OAClient.Value(MiddlewareFixture.Oa(oa, "VC_OA_NOSUCHCOMMAND"), "VC_CMD_PARAM_RETURN_RESULT"));
            }
        }

        [Fact]
        public void Versions_OfEveryFormCompareAndInvalidOnesAreRefused()
        {
            Assert.True(new MWDisplayVersion("4.7 HF3").CompareTo(new MWDisplayVersion("4.7 SP1")) < 0);
            VMxVersion version = new VMxVersion();
            Assert.False(version.Parse("4.7.2"));
            Assert.Equal(string.Empty, version.ToVersionString);
            Assert.True(version.Parse("10.1 SP2"));
            Assert.Equal("10.1 SP2", version.ToVersionString);
            Assert.True(new VMxOAVersion("1.3") > new VMxOAVersion("1.2"));
            Assert.False(new VMxOAVersion("2.0") > new VMxOAVersion("1.9"));
        }

        [Fact]
        public void Tickets_AreReusedAndReturnedOnlyOnce()
        {
            VMxTicketDispenser tickets = new VMxTicketDispenser();
            uint first = tickets.GetTicket().Value;
            uint second = tickets.GetTicket().Value;
            Assert.True(tickets.ReturnTicket(first));
            Assert.False(tickets.ReturnTicket(first));
            Assert.False(tickets.ReturnTicket(second + 1));
            Assert.Equal(first, tickets.GetTicket().Value);
        }

        [Fact]
        public void Tickets_ConcurrentWaitsAllFinish()
        {
            Task<bool>[] sends = Enumerable.Range(1, 8).Select(i => Task.Run(() =>
                _mw.Provider.EventService.SendEventAndWaitForProcessing(VMxEventTypeEnum.VCPageLoaded, (uint)i, 0))).ToArray();
            Assert.True(Task.WaitAll(sends, 20000));
            Assert.All(sends, s => Assert.True(s.Result));
        }
    }
}
