using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LanvaTor.Client.Buttons;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    public class InventoryTests
    {
        private static readonly int pistol = "Pistol".GetPrefabIndex(), toolkit = "Toolkit".GetPrefabIndex();

        /// <summary>Runs the action of that label that its menu shows (its test passes).</summary>
        private static void Act(ClActionable target, Translation label)
        {
            target.actions.Single(x => x.translation == label && (x.testMethod?.Invoke() ?? true)).actionMethod();
        }

        /// <summary>The action of that label on the item's button in the open inventory menu.</summary>
        private static void ActOnItem(GameClient client, int itemIndex, Translation label, bool mine)
        {
            var button = ((InventoryMenu)client.Cl.currentMenu).GetComponentsInChildren<ClItemButton>()
                .First(x => x.itemInfo.invItem.item.index == itemIndex && (x.itemInfo.type == ButtonType.Buyable) != mine);
            button.ShowActionMenu();
            Act(client.Cl.GetComponentInChildren<ButtonActionMenu>().target, label);
        }

        [Fact]
        public void BuyingAndSellingAtTheShopMoveItemAndPrice()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Buyer");
            var shop = Entity<ShEntity>(client, x => x.shop);

            Act(shop.clEntity, ClManager.entityButtons.shop);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ShoppingMenu), client.Log);
            int money = client.manager.money.index, stock = shop.MyItemCount(pistol), cash = shop.MyItemCount(money), price = shop.myItems[pistol].currentValue;
            ActOnItem(client, pistol, ClManager.itemButtons.buyOne, false);
            Assert.True(client.RunUntil(() => player.MyItemCount(pistol) == 1 && shop.MyItemCount(money) == cash + price), client.Log);
            client.Run(0.5f);
            Assert.Equal(1000 - price, Money(client));
            Assert.Equal(stock - 1, shop.MyItemCount(pistol));
            Assert.Equal(1, player.MyItemCount(pistol));

            // sold back at the plain value for the stock it joins
            int paid = ShManager.GetEntity<ShItem>(pistol).GetValue(stock, false);
            ActOnItem(client, pistol, ClManager.itemButtons.sellOne, true);
            Assert.True(client.RunUntil(() => player.MyItemCount(pistol) == 0 && shop.MyItemCount(money) == cash + price - paid), client.Log);
            client.Run(0.5f);
            Assert.Equal(1000 - price + paid, Money(client));
            Assert.Equal(stock, shop.MyItemCount(pistol));
        }

        /// <summary>
        /// The money carried, with what robbers took (criminal NPCs rob whoever carries money; the
        /// victim is told how much).
        /// </summary>
        private static int Money(GameClient client) =>
            client.Player.MyMoneyCount() + Regex.Matches(client.Log, @"\[CLT\] Robbed of \$(\d+)").Sum(m => int.Parse(m.Groups[1].Value));

        /// <summary>The first entity of the kind once the server has sent it.</summary>
        private static T Entity<T>(GameClient client, System.Func<T, bool> which = null) where T : ShEntity
        {
            T found = null;
            Assert.True(client.RunUntil(() => (found = EntityCollections.Entities.OfType<T>().FirstOrDefault(x => which == null || which(x))) != null), client.Log);
            return found;
        }

        private static void Type(ATMMenu menu, int amount) =>
            ((InputField)typeof(ATMMenu).GetField("amountInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu)).text = amount.ToString();

        private static void WaitMessage(GameClient client, string message, int times = 1) =>
            Assert.True(client.RunUntil(() => Regex.Matches(client.Log, Regex.Escape("[CLT] " + message) + "\\r?\\n").Count >= times), client.Log);

        [Fact]
        public void ShopAndBankMoveNoMoreThanTheMoneyThere()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Saver");
            var shop = Entity<ShEntity>(client, x => x.shop);

            // all the pistols cost more than the 1000 a new player has
            Act(shop.clEntity, ClManager.entityButtons.shop);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ShoppingMenu), client.Log);
            ActOnItem(client, pistol, ClManager.itemButtons.buyAll, false);
            WaitMessage(client, "Not enough funds");
            Assert.Equal(0, player.MyItemCount(pistol));
            ((ShoppingMenu)client.Cl.currentMenu).CloseMenu();

            // the bank takes what is carried and gives back what the account holds
            Act(Entity<ShATM>(client).clEntity, ClManager.atmButtons.access);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ATMMenu), client.Log);
            var atm = (ATMMenu)client.Cl.currentMenu;
            var balance = (Text)typeof(ATMMenu).GetField("balanceText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(atm);
            Type(atm, 300);
            atm.Deposit();
            Assert.True(client.RunUntil(() => balance.text == "$300" && Money(client) == 700), client.Log);
            Type(atm, 5000);
            atm.Withdraw();
            Assert.True(client.RunUntil(() => balance.text == "$0" && Money(client) == 1000), client.Log);
            atm.Withdraw();
            WaitMessage(client, "Not enough funds in account");
            // all that is carried goes in (with nothing carried, Money is what robbers took)
            atm.Deposit();
            Assert.True(client.RunUntil(() => player.MyMoneyCount() == 0 && balance.text == "$" + (1000 - Money(client))), client.Log);
        }

        [Fact]
        public void PropertyNeedsItsWholePriceAndItemsAreCollected()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Owner");

            Act(Entity<ShTransport>(client).clEntity, ClManager.transportButtons.buy);
            Act(Entity<ShApartment>(client).clEntity, ClManager.apartmentButtons.buy);
            WaitMessage(client, "Not enough funds", 2);
            client.Run(0.5f);
            Assert.Equal(1000, Money(client));
            Assert.Empty(player.ownedApartments);
            Assert.Equal(EntityState.ForSale, Entity<ShTransport>(client).state);

            var item = Entity<ShItem>(client, x => x.index == toolkit && x.isWorldEntity);
            Act(item.clEntity, ClManager.entityButtons.collect);
            Assert.True(client.RunUntil(() => player.MyItemCount(toolkit) == 1 && !item), client.Log);
        }

        /// <summary>
        /// A trade with another player (asked, then asked back): the offers change hands only when
        /// both confirmed, and a change to one side's offer undoes the other side's confirmation.
        /// </summary>
        [Fact]
        public void TradeChangesHandsOnlyWhenBothConfirmed()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Seller");
            var other = new RawPlayer(server.offlinePort);
            var buyer = other.Join(client, "Buyer");
            Assert.True(buyer, client.Log + server.Output);
            Act(Entity<ShItem>(client, x => x.index == toolkit && x.isWorldEntity).clEntity, ClManager.entityButtons.collect);
            Assert.True(client.RunUntil(() => player.MyItemCount(toolkit) == 1), client.Log);
            int money = client.manager.money.index;

            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TradeRequest, buyer.ID);
            Assert.True(client.RunUntil(() => other.Received(SendOpcodes.TradeRequest).Any(r => r.ReadInt32() == player.ID)), server.Output);
            other.Send(ReceiveOpcodes.TradeRequest, player.ID);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is TradeMenu), client.Log);
            var menu = (TradeMenu)client.Cl.currentMenu;
            menu.GiveAmount(toolkit, 1);
            menu.Confirm();
            Assert.True(client.RunUntil(() => player.lockedTrade && player.ItemCount(player.tradeItems, toolkit) == 1), client.Log);

            // the buyer's offer undoes the seller's confirmation; finalized by one side alone, nothing moves
            other.Send(ReceiveOpcodes.TransferTrade, DeltaInv.MeToTrade, money, 200);
            Assert.True(client.RunUntil(() => buyer.ItemCount(buyer.tradeItems, money) == 200 && !player.lockedTrade), client.Log);
            other.Send(ReceiveOpcodes.ConfirmTrade);
            Assert.True(client.RunUntil(() => buyer.lockedTrade), client.Log);
            other.Send(ReceiveOpcodes.FinalizeTrade);
            client.Run(1);
            Assert.Equal(1, player.ItemCount(player.tradeItems, toolkit));
            Assert.IsType<TradeMenu>(client.Cl.currentMenu);

            menu.Confirm();
            Assert.True(client.RunUntil(() => player.lockedTrade), client.Log);
            menu.FinalizeTrade();
            Assert.True(client.RunUntil(() => player.MyItemCount(toolkit) == 0 && !(client.Cl.currentMenu is TradeMenu)
                && other.Received(SendOpcodes.TransferItem).Any(r => r.ReadByte() == DeltaInv.OtherToMe && r.ReadInt32() == toolkit && r.ReadInt32() == 1)), client.Log);
            client.Run(0.5f);
            Assert.Equal(1200, Money(client));
            Assert.Empty(player.tradeItems);
        }
    }
}
