/*
 * Launches the game as a server process and checks its console output and exit in three cases: a
 * single-player server loads the map and quits by itself when nobody joins, a prefab name held by
 * two folders is reported while the map still loads, and a dedicated server without an accepted
 * EULA stops before serving. Each test waits up to 60 seconds for the process to end before
 * reading its output.
 */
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

            // True only if the process ended within 60 seconds, which for single player means it
            // quit with no client.
            Assert.True(game.WaitForExit(60), game.Output);
            Assert.Contains("[SRV] Ready to serve clients", game.Output);
            Assert.Contains("[SRV] Map: Default", game.Output);
            // The server must also have written server.tmp into its folder.
            Assert.True(File.Exists(game.Path_("server.tmp")));
        }

        /// <summary>A prefab of the same name in a second folder is skipped; the prefabs after it still load the map.</summary>
        [Fact]
        public void MapLoadsWhenTwoFoldersHoldAPrefabOfOneName()
        {
            var game = new GameProcess();
            Directory.CreateDirectory(game.Path_("LanvaTor_Data/Resources/Prefab/Extra"));
            // Copies Chair into a second folder so two prefabs share one name.
            File.Copy(game.Path_("LanvaTor_Data/Resources/Prefab/Furniture/Chair.json"), game.Path_("LanvaTor_Data/Resources/Prefab/Extra/Chair.json"));
            game.Start("-batchmode -singleplayer");

            Assert.True(game.WaitForExit(60), game.Output);
            Assert.Contains("[SM] Duplicate Prefab in collection: Chair", game.Output);
            Assert.Contains("[SRV] Ready to serve clients", game.Output);
            // No missing-prefab line means loading went on past the skipped duplicate.
            Assert.DoesNotContain("[SM] Cannot find prefab", game.Output);
        }

        [Fact]
        public void DedicatedServerWithoutTheEulaRefusesAndQuits()
        {
            // Without -singleplayer the server runs as dedicated and needs the EULA.
            var game = new GameProcess().Start("-batchmode");

            Assert.True(game.WaitForExit(60), game.Output);
            Assert.Contains("EULA has not been accepted", game.Output);
            Assert.DoesNotContain("Ready to serve clients", game.Output);
            // The refusal must end the process without a NullReferenceException on the way out.
            Assert.DoesNotContain("NullReferenceException", game.Output);
        }
    }
}
