using System.IO;
using Xunit;

namespace LanvaTor.Tests
{
    public class ServerStartTests
    {
        [Fact]
        public void SinglePlayerServerServesTheMapThenQuitsWhenNoClientJoins()
        {
            var game = new GameProcess().Start("-batchmode -singleplayer");

            Assert.True(game.WaitForExit(60), game.Output);
            Assert.Contains("[SRV] Ready to serve clients", game.Output);
            Assert.Contains("[SRV] Map: Default", game.Output);
            Assert.True(File.Exists(game.Path_("server.tmp")));
        }

        [Fact]
        public void DedicatedServerWithoutTheEulaRefusesAndQuits()
        {
            var game = new GameProcess().Start("-batchmode");

            Assert.True(game.WaitForExit(60), game.Output);
            Assert.Contains("EULA has not been accepted", game.Output);
            Assert.DoesNotContain("Ready to serve clients", game.Output);
            Assert.DoesNotContain("NullReferenceException", game.Output);
        }
    }
}
