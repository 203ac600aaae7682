using System;
using System.IO;
using System.Linq;
using LanvaTor.Client.Buttons;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using Xunit;

namespace LanvaTor.Tests
{
    /// <summary>
    /// Transports as their users run them: the game's client beside a second player on a bare peer
    /// (its requests, and what the others near by are sent).
    /// </summary>
    public class TransportTests
    {
        private static readonly int car = "Car".GetPrefabIndex(), policeCar = "PoliceCar".GetPrefabIndex();

        /// <summary>
        /// The single-player server whose map has the police car (Prefab/Transports/PoliceCar) beside
        /// the spawn too, every player ("OFF") an admin.
        /// </summary>
        private static GameProcess Server(Action<GameProcess> setup = null)
        {
            var server = new GameProcess();
            File.AppendAllText(server.Path_("Maps/Default.bpm"), "{\"index\":" + policeCar +
                ",\"placeIndex\":0,\"position\":{\"x\":-5,\"y\":0,\"z\":-5},\"rotation\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1}}\n");
            server.WithAdmin();
            setup?.Invoke(server);
            return server.Start("-batchmode -singleplayer");
        }

        /// <summary>The map's transport of that prefab once the client sees it.</summary>
        private static T Transport<T>(GameClient client, int index) where T : ShTransport
        {
            T found = null;
            Assert.True(client.RunUntil(() => found = EntityCollections.Entities.OfType<T>().FirstOrDefault(x => x.index == index && x.isWorldEntity)), client.Log);
            return found;
        }

        private static void Act(ClActionable target, Translation label) =>
            target.actions.Single(x => x.translation == label && (x.testMethod?.Invoke() ?? true)).actionMethod();

        /// <summary>Frames (the second player's peer serviced) until the condition holds.</summary>
        private static bool Until(GameClient client, RawPlayer raw, Func<bool> condition) =>
            client.RunUntil(() => raw.Service(ENet.EventType.Connect) && condition());

        /// <summary>The second player, connected (given time on a busy machine) and joined.</summary>
        private static ShPlayer Second(GameClient client, GameProcess server, string username, out RawPlayer raw)
        {
            var peer = raw = new RawPlayer(server.offlinePort);
            Assert.True(client.RunUntil(() => peer.Service(ENet.EventType.Connect)), client.Log + server.Output);
            var player = raw.Join(client, username);
            Assert.True(player, client.Log + server.Output);
            return player;
        }

        /// <summary>What the second player sent before this is handled once its chat line comes back.</summary>
        private static void Handled(GameClient client, RawPlayer raw, string marker)
        {
            raw.Send(ReceiveOpcodes.GlobalChatMessage, marker);
            Assert.True(Until(client, raw, () => client.Log.Contains(": " + marker)), client.Log);
        }

        /// <summary>
        /// The buyer's car comes locked: another player can neither unlock nor mount it; once its
        /// owner unlocks it, the other mounts it.
        /// </summary>
        [Fact]
        public void OwnerUnlocksItsCarAndOnlyThenOthersMountIt()
        {
            // a car a new player can pay
            var server = Server(s => File.WriteAllText(s.Path_("LanvaTor_Data/Resources/Prefab/Transports/Car.json"),
                File.ReadAllText(s.Path_("LanvaTor_Data/Resources/Prefab/Transports/Car.json")).Replace("\"value\": 3000", "\"value\": 500")));
            using var client = new GameClient();
            var player = client.Join(server, "Owner");
            var other = Second(client, server, "Other", out var raw);
            var transport = Transport<ShTransport>(client, car);

            Act(transport.clEntity, ClManager.transportButtons.buy);
            Assert.True(Until(client, raw, () => transport.owner == player && transport.state == EntityState.Locked), client.Log + server.Output);
            raw.Send(ReceiveOpcodes.TransportState, transport.ID, false);
            raw.Send(ReceiveOpcodes.MountPrimary, transport.ID);
            Handled(client, raw, "locked out");
            Assert.False(other.curMount);
            Assert.Equal(EntityState.Locked, transport.state);

            Act(transport.clEntity, ClManager.transportButtons.unlock);
            Assert.True(Until(client, raw, () => transport.state == EntityState.Unlocked && raw.Received(SendOpcodes.TransportState)
                .Any(r => r.ReadInt32() == transport.ID && r.ReadByte() == EntityState.Unlocked)), client.Log);
            raw.Send(ReceiveOpcodes.MountPrimary, transport.ID);
            Assert.True(Until(client, raw, () => other.curMount == transport && transport.occupants[0] == other), client.Log + server.Output);
        }

        /// <summary>
        /// An officer puts a restrained player into the back seat of the police car and takes it
        /// out again.
        /// </summary>
        [Fact]
        public void ARestrainedPlayerIsEmbarkedAndDisembarked()
        {
            var server = Server();
            using var client = new GameClient();
            client.Join(server, "Officer");
            var suspect = Second(client, server, "Suspect", out var raw);
            var police = Transport<ShEmergencyVehicle>(client, policeCar);

            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Restrain, suspect.ID);
            Assert.True(Until(client, raw, () => suspect.IsRestrained()), client.Log + server.Output);
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Embark, police.ID, suspect.ID);
            Assert.True(Until(client, raw, () => suspect.curMount == police && police.occupants[1] == suspect), client.Log + server.Output);

            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Disembark, suspect.ID);
            Assert.True(Until(client, raw, () => !suspect.curMount && !police.occupants[1]), client.Log + server.Output);
            Assert.True(suspect.IsRestrained());
        }

        /// <summary>The client at the wheel of the police car, another player beside it.</summary>
        private static ShEmergencyVehicle DrivePoliceCar(GameClient client, GameProcess server, out RawPlayer raw)
        {
            var player = client.Join(server, "Driver");
            Second(client, server, "Bystander", out raw);
            var police = Transport<ShEmergencyVehicle>(client, policeCar);
            Act(police.clEntity, ClManager.mountableButtons.mount);
            Assert.True(Until(client, raw, () => player.curMount == police && player.IsDriving()), client.Log + server.Output);
            return police;
        }

        /// <summary>
        /// The driver turns the siren on (lights for everyone near by) and off; a player who does not
        /// drive cannot turn it off.
        /// </summary>
        [Fact]
        public void TheDriverSwitchesTheSiren()
        {
            var server = Server();
            using var client = new GameClient();
            var police = DrivePoliceCar(client, server, out var raw);
            var lights = police.clEmergencyVehicle.policeLightsObject;

            Act(police.clEntity, ClManager.emergencyVehicleButtons.sirenOn);
            Assert.True(Until(client, raw, () => police.siren && lights.activeSelf && raw.Received(SendOpcodes.SetSiren)
                .Any(r => r.ReadInt32() == police.ID && r.ReadBoolean())), $"siren {police.siren}, lights {lights.activeSelf}\n" + client.Log + server.Output);
            raw.Send(ReceiveOpcodes.SetSiren, false);
            Handled(client, raw, "siren off");
            Assert.True(police.siren);

            Act(police.clEntity, ClManager.emergencyVehicleButtons.sirenOff);
            Assert.True(Until(client, raw, () => !police.siren && !lights.activeSelf), client.Log);
        }

        /// <summary>The driver's horn (the alert key) is heard by the others near by.</summary>
        [Fact]
        public void TheDriversHornReachesOthers()
        {
            var server = Server();
            using var client = new GameClient();
            var police = DrivePoliceCar(client, server, out var raw);

            client.Press(InputType.Alert);
            Assert.True(Until(client, raw, () => raw.Received(SendOpcodes.Horn).Any(r => r.ReadInt32() == police.ID)), client.Log + server.Output);
        }
    }
}
