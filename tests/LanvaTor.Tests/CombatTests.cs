using System.IO;
using System.Linq;
using LanvaTor.Client.Buttons;
using LanvaTor.Client.UI;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanvaTor.Tests
{
    /// <summary>
    /// The player's own actions (jump, stance, held and worn items, reload, fire) as the server
    /// takes them from the game's client and hands them on to a second player, and back.
    /// </summary>
    public class CombatTests
    {
        private static readonly int pistol = "Pistol".GetPrefabIndex(), ammo = "PistolAmmo".GetPrefabIndex(),
            handcuffs = "Handcuffs".GetPrefabIndex(), vest = "Vest".GetPrefabIndex();

        private readonly GameProcess server = new GameProcess();

        /// <summary>A world with no pooled NPCs: none robs or attacks the fresh player.</summary>
        public CombatTests()
        {
            server.WithoutNpcs().Start("-batchmode -singleplayer");
        }

        /// <summary>The game's client joined as "Player" and a second player beside it: (its player, raw, the client's view of raw).</summary>
        private (ShPlayer, RawPlayer, ShPlayer) Join(GameClient client)
        {
            var player = client.Join(server, "Player");
            var raw = new RawPlayer(server.offlinePort);
            var other = raw.Join(client, "Other");
            Assert.True(other, client.Log + server.Output);
            // the client's copies start their spawn switch after the server's: once over here, the server takes items
            Assert.True(client.RunUntil(() => !player.switching && !other.switching), client.Log);
            return (player, raw, other);
        }

        private static void Send(GameClient client, ReceiveOpcodes opcode, params object[] args) =>
            client.Cl.SendToServer(Channel.Reliable, (byte)opcode, args);

        /// <summary>True once the second player got that packet about the player (its ID first).</summary>
        private static bool Got(RawPlayer raw, SendOpcodes opcode, ShPlayer about, int count = 1) =>
            raw.Received(opcode).Count(r => r.ReadInt32() == about.ID) >= count;

        private static void Act(ClActionable target, Translation label) =>
            target.actions.Single(x => x.translation == label && (x.testMethod?.Invoke() ?? true)).actionMethod();

        /// <summary>Buys from the shop through its menu, as its buy buttons do.</summary>
        internal static void Buy(GameClient client, int item, int amount)
        {
            var shop = client.Entity<ShEntity>(x => x.shop);
            var had = client.Player.MyItemCount(item);
            Act(shop.clEntity, ClManager.entityButtons.shop);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ShoppingMenu), client.Log);
            ((ShoppingMenu)client.Cl.currentMenu).TakeAmount(item, amount);
            Assert.True(client.RunUntil(() => client.Player.MyItemCount(item) == had + amount), client.Log);
            client.Cl.currentMenu.CloseMenu();
        }

        /// <summary>A held item switched for another: the switch is over on both sides.</summary>
        private static void Hold(GameClient client, int item)
        {
            Assert.True(client.Again(() => Send(client, ReceiveOpcodes.TrySetEquipable, item), () => client.Player.curEquipable.index == item && !client.Player.switching), client.Log);
        }

        /// <summary>
        /// Another player's shot reaches the client: its copy of the shooter uses the held item
        /// (the fire animation, the use sound of the item's prefab).
        /// </summary>
        [Fact]
        public void AnotherPlayersShotReachesTheClient()
        {
            using var client = new GameClient();
            var (_, raw, other) = Join(client);
            Assert.True(client.Again(() => raw.Send(ReceiveOpcodes.Fire), () => other.clPlayer.animator.GetBool("fire")), client.Log + server.Output);
            Assert.DoesNotContain("Exception:", client.Log.Replace("RequestException:", ""));
        }

        /// <summary>The jump key lifts the own body and is handed on to the others, and their jumps reach the client.</summary>
        [Fact]
        public void JumpsAreSeenByTheOthers()
        {
            using var client = new GameClient();
            var (player, raw, other) = Join(client);
            client.Press(InputType.Jump);
            Assert.True(client.RunUntil(() => player.GetPosition().y > 0f, 5));
            Assert.True(client.RunUntil(() => Got(raw, SendOpcodes.Jump, player), 20), client.Log + server.Output);
            raw.Send(ReceiveOpcodes.Jump);
            Assert.True(client.RunUntil(() => other.GetVelocity().y > 0f, 20), client.Log + server.Output);
        }

        /// <summary>The crouch key crouches and stands again, for everyone; a stance only the game sets (dead) is refused.</summary>
        [Fact]
        public void CrouchingReachesEveryoneButNotAStanceOnlyTheGameSets()
        {
            using var client = new GameClient();
            var (player, raw, _) = Join(client);
            Send(client, ReceiveOpcodes.Stance, (byte)StanceIndex.Dead);
            client.Press(InputType.Crouch);
            Assert.True(client.RunUntil(() => player.GetStanceIndex() == StanceIndex.Crouch && Got(raw, SendOpcodes.Stance, player), 20), client.Log + server.Output);
            Assert.All(raw.Received(SendOpcodes.Stance), r => { r.ReadInt32(); Assert.Equal((byte)StanceIndex.Crouch, r.ReadByte()); });
            client.Press(InputType.Crouch);
            Assert.True(client.RunUntil(() => player.GetStanceIndex() == StanceIndex.Stand, 20), client.Log + server.Output);
        }

        /// <summary>
        /// A carried item bound in the equipment menu is taken by its slot's key, and everyone sees
        /// it; the surrender and hands keys take those; an item not carried is refused.
        /// </summary>
        [Fact]
        public void SwitchingToACarriedItemOnly()
        {
            using var client = new GameClient();
            var (player, raw, _) = Join(client);
            Buy(client, pistol, 1);
            Send(client, ReceiveOpcodes.TrySetEquipable, handcuffs);
            client.Cl.ShowEquipmentInventory();
            client.Cl.currentMenu.GetComponentsInChildren<ClItemButton>().First(x => x.itemInfo.invItem.item.index == pistol).ShowActionMenu();
            Act(client.Cl.GetComponentInChildren<ButtonActionMenu>().target, ClManager.equipableButtons.bind);
            client.Cl.currentMenu.CloseMenu();
            foreach (var (key, item) in new[] { (InputType.Equipment1, pistol), (InputType.Surrender, client.manager.surrender.index), (InputType.Hands, client.manager.hands.index) })
            {
                Assert.True(client.Again(() => client.Press(key), () => player.curEquipable.index == item && !player.switching), client.Log + server.Output);
            }
            Assert.True(client.RunUntil(() => Got(raw, SendOpcodes.SetEquipable, player, 3)), client.Log + server.Output);
            Assert.Equal(pistol, raw.Received(SendOpcodes.SetEquipable).First(r => r.ReadInt32() == player.ID).ReadInt32());
        }

        /// <summary>
        /// A vest not carried cannot be worn; bought, it is put on from the equipment menu and
        /// everyone sees it worn; taken off, the empty wearable of its type is worn.
        /// </summary>
        [Fact]
        public void OnlyCarriedClothesArePutOn()
        {
            using var client = new GameClient();
            var (player, raw, _) = Join(client);
            player.clPlayer.SendWearable(vest);
            Buy(client, vest, 1);
            client.Cl.ShowEquipmentInventory();
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is InventoryMenu), client.Log);
            client.Cl.currentMenu.GetComponentsInChildren<ClItemButton>().First(x => x.itemInfo.invItem.item.index == vest).ShowActionMenu();
            Act(client.Cl.GetComponentInChildren<ButtonActionMenu>().target, ClManager.wearableButtons.putOn);
            client.Cl.currentMenu.CloseMenu();
            var type = (int)ShManager.GetEntity<ShWearable>(vest).type;
            Assert.True(client.RunUntil(() => player.curWearables[type]?.index == vest && Got(raw, SendOpcodes.SetWearable, player)), client.Log + server.Output);
            Assert.Single(raw.Received(SendOpcodes.SetWearable), r => r.ReadInt32() == player.ID);
            Assert.Equal(0.3f, player.armor, 3);

            // what the take-off action sends
            player.clPlayer.SendWearable(client.manager.nullWearable[type].index);
            Assert.True(client.RunUntil(() => player.curWearables[type].index == client.manager.nullWearable[type].index), client.Log + server.Output);
        }

        /// <summary>
        /// The client's own shot (the fire key) reaches the others; the reload key: a reload needs rounds beyond those loaded,
        /// and then the others see it.
        /// </summary>
        [Fact]
        public void ReloadNeedsRoundsBeyondThoseLoaded()
        {
            using var client = new GameClient();
            var (player, raw, _) = Join(client);
            Buy(client, pistol, 1);
            Buy(client, ammo, 12);
            Hold(client, pistol);

            // pressed again while the server's own copy still switches (it ignores the shot); each press spends a round here
            int shots = 0;
            Assert.True(client.Again(() => { client.RunUntil(() => player.curEquipable.CanUse()); client.Press(InputType.Fire); shots++; }, () => Got(raw, SendOpcodes.Fire, player)), client.Log + server.Output);
            Assert.Equal(12 - shots, player.MyItemCount(ammo));
            client.Press(InputType.Reload); // as many carried as loaded
            Buy(client, ammo, 1);
            client.Press(InputType.Reload);
            Assert.True(client.RunUntil(() => Got(raw, SendOpcodes.Reload, player), 20), client.Log + server.Output);
            client.Run(1);
            Assert.False(Got(raw, SendOpcodes.Reload, player, 2));
        }
    }
}
