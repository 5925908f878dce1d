/*
 * Runs the program's entry point in this process: one start serves until an OA stop command and
 * then exits with 0, while invalid starts return 1 at once. The assembly attribute turns off
 * parallel runs, so these tests and the middleware tests never run at the same time.
 */
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Siemens.VirtualPlatform.Middleware.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_StartsServesAndStopsOnStopApplication()
        {
            // Main blocks while it serves, so it runs on a task while the test sends the stop
            // command.
            Task<int> run = Task.Run(() => Program.Main(new[] { "BlackBox", "RunMyVirtualMachine" }));
            using (OAClient client = new OAClient())
            {
                var reply = client.Send("VC_OA_STOPAPPLICATION");
                Assert.Equal("VC_CMD_RET_SUCCESS", OAClient.Value(reply, "VC_CMD_PARAM_RETURN_RESULT"));
            }
            // A 20 s bound turns a hang after the stop into a failure.
            Assert.True(run.Wait(20000));
            Assert.Equal(0, run.Result);
        }

        [Fact]
        public void J1_RefusesAnInvalidStart()
        {
            // A third argument is refused in this mode, as is an unknown mode.
            Assert.Equal(1, Program.Main(new[] { "BlackBox", "RunMyVirtualMachine", "some.vcp" }));
            Assert.Equal(1, Program.Main(new[] { "NoSuchMode", "RunMyVirtualMachine" }));
        }
    }
}
