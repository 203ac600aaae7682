/*
 * These end-to-end tests cover buying, banking, trading, robbing, searching, property, furniture,
 * jobs, phones and processing. Each test starts its own single-player server process in batch mode
 * and joins it with the game's client, sometimes adding bare network peers as further players. The
 * helpers at the top act as a player would: they pick the visible entry of an entity's or item
 * button's action menu, type into menu fields and wait for log lines. Every check polls until the
 * server's reply reaches the client. The client log, and often the server output, is the failure
 * message.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LanvaTor.Client.Buttons;
using LanvaTor.Client.UI;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    public class InventoryTests
    {
        /// <summary>
        /// Both prefab indices are looked up once by name and then used as item indices for counts
        /// and for choosing a button.
        /// </summary>
        private static readonly int pistol = "Pistol".GetPrefabIndex(), toolkit = "Toolkit".GetPrefabIndex();

        /// <summary>Runs the action of that label that its menu shows (its test passes).</summary>
        private static void Act(ClActionable target, Translation label)
        {
            // A null testMethod counts as passing, so that action always shows. Single throws
            // unless exactly one shown action carries the label, so a missing or duplicated entry
            // fails the test.
            target.actions.Single(x => x.translation == label && (x.testMethod?.Invoke() ?? true)).actionMethod();
        }

        /// <summary>The action of that label on the item's button in the open inventory menu.</summary>
        private static void ActOnItem(GameClient client, int itemIndex, Translation label, bool mine)
        {
            // Buyable and Others buttons hold the other party's items (shop, safe or searched
            // player), so mine false picks those and mine true picks the player's own. The button
            // must also match the item index, and First throws if none does.
            var button = ((InventoryMenu)client.Cl.currentMenu).GetComponentsInChildren<ClItemButton>()
                .First(x => x.itemInfo.invItem.item.index == itemIndex && (x.itemInfo.type == ButtonType.Buyable || x.itemInfo.type == ButtonType.Others) != mine);
            // Opening the button's action menu points the client's action menu at that button, and
            // Act then runs the labelled action on that target.
            button.ShowActionMenu();
            Act(ClientDriver.Field<ActionMenu>(client.Cl, "actionMenu").target, label);
        }

        [Fact]
        public void BuyingAndSellingAtTheShopMoveItemAndPrice()
        {
            // Every test gets a fresh server and client, and the using declaration disposes the
            // client when the test ends.
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Buyer");
            var shop = client.Entity<ShEntity>(x => x.shop);

            Act(shop.clEntity, ClManager.entityButtons.shop);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ShoppingMenu), client.Log);
            // The values are taken before buying: money is the money item's index, stock and cash
            // are the shop's pistol and money counts, and price is one pistol's current value.
            int money = client.manager.money.index, stock = shop.MyItemCount(pistol), cash = shop.MyItemCount(money), price = shop.myItems[pistol].currentValue;
            ActOnItem(client, pistol, ClManager.itemButtons.buyOne, false);
            // The purchase is counted only when the player has the pistol and the shop's cash has
            // grown by exactly the price.
            Assert.True(client.RunUntil(() => player.MyItemCount(pistol) == 1 && shop.MyItemCount(money) == cash + price), client.Log);
            // The extra half second lets later updates arrive before the exact equalities, which
            // the wait condition did not cover for the player's own money.
            client.Run(0.5f);
            // A new player carries 1000, so a price of 300, for instance, would leave 700.
            Assert.Equal(1000 - price, Money(client));
            Assert.Equal(stock - 1, shop.MyItemCount(pistol));
            Assert.Equal(1, player.MyItemCount(pistol));

            // sold back at the plain value for the stock it joins
            int paid = ShManager.GetEntity<ShItem>(pistol).GetValue(stock, false);
            ActOnItem(client, pistol, ClManager.itemButtons.sellOne, true);
            // After both trades the shop's cash is cash + price - paid. For example, cash 500,
            // price 300 and paid 250 give 550.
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

        /// <summary>
        /// This writes straight into the ATM menu's private amount field through reflection,
        /// setting the amount the next Deposit or Withdraw uses as if it were typed.
        /// </summary>
        private static void Type(ATMMenu menu, int amount) =>
            ((InputField)typeof(ATMMenu).GetField("amountInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu)).text = amount.ToString();

        /// <summary>
        /// The log must contain the whole line "[CLT] message" ending in a newline (CR optional).
        /// "Not enough funds" therefore does not match "Not enough funds in account", and times
        /// waits for that many occurrences.
        /// </summary>
        private static void WaitMessage(GameClient client, string message, int times = 1) =>
            Assert.True(client.RunUntil(() => Regex.Matches(client.Log, Regex.Escape("[CLT] " + message) + "\\r?\\n").Count >= times), client.Log);

        [Fact]
        public void ShopAndBankMoveNoMoreThanTheMoneyThere()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Saver");
            var shop = client.Entity<ShEntity>(x => x.shop);

            // all the pistols cost more than the 1000 a new player has
            Act(shop.clEntity, ClManager.entityButtons.shop);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ShoppingMenu), client.Log);
            // Buying every pistol is refused for lack of funds, and no pistol arrives.
            ActOnItem(client, pistol, ClManager.itemButtons.buyAll, false);
            WaitMessage(client, "Not enough funds");
            Assert.Equal(0, player.MyItemCount(pistol));
            ((ShoppingMenu)client.Cl.currentMenu).CloseMenu();

            // the bank takes what is carried and gives back what the account holds
            Act(client.Entity<ShATM>().clEntity, ClManager.atmButtons.access);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ATMMenu), client.Log);
            var atm = (ATMMenu)client.Cl.currentMenu;
            // The private balance label is fetched once, and the same Text is polled as the
            // server's replies rewrite it.
            var balance = (Text)typeof(ATMMenu).GetField("balanceText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(atm);
            Type(atm, 300);
            atm.Deposit();
            // Depositing 300 of the 1000 carried gives a balance of $300 and 700 in hand (Money
            // adds back anything robbed).
            Assert.True(client.RunUntil(() => balance.text == "$300" && Money(client) == 700), client.Log);
            // Asking for 5000 when the account holds 300 pays out only the 300, so the balance is
            // $0 and 1000 is in hand again.
            Type(atm, 5000);
            atm.Withdraw();
            Assert.True(client.RunUntil(() => balance.text == "$0" && Money(client) == 1000), client.Log);
            // With the account at $0, this withdrawal is refused with the account-specific
            // message.
            atm.Withdraw();
            WaitMessage(client, "Not enough funds in account");
            // all that is carried goes in (with nothing carried, Money is what robbers took)
            atm.Deposit();
            // The amount field still says 5000, yet only what is carried goes in. If robbers took
            // 50, Money is 50 and the balance reads $950.
            Assert.True(client.RunUntil(() => player.MyMoneyCount() == 0 && balance.text == "$" + (1000 - Money(client))), client.Log);
        }

        [Fact]
        public void PropertyNeedsItsWholePriceAndItemsAreCollected()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Owner");

            // Both purchases are refused, so the test waits for the funds message twice.
            Act(client.Entity<ShTransport>().clEntity, ClManager.transportButtons.buy);
            Act(client.Entity<ShApartment>().clEntity, ClManager.apartmentButtons.buy);
            WaitMessage(client, "Not enough funds", 2);
            client.Run(0.5f);
            // Neither refused purchase charged anything.
            Assert.Equal(1000, Money(client));
            Assert.Empty(player.ownedApartments);
            Assert.Equal(EntityState.ForSale, client.Entity<ShTransport>().state);

            var item = client.Entity<ShItem>(x => x.index == toolkit && x.isWorldEntity);
            Act(item.clEntity, ClManager.entityButtons.collect);
            // The negated item is true once the collected world object has been destroyed (Unity's
            // object truth test).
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
            // A bare peer on the server's offline port plays the buyer. Join returns the buyer's
            // player as the client sees it, which is false if it never appears.
            var other = new RawPlayer(server.offlinePort);
            var buyer = other.Join(client, "Buyer");
            Assert.True(buyer, client.Log + server.Output);
            Act(client.Entity<ShItem>(x => x.index == toolkit && x.isWorldEntity).clEntity, ClManager.entityButtons.collect);
            Assert.True(client.RunUntil(() => player.MyItemCount(toolkit) == 1), client.Log);
            int money = client.manager.money.index;

            // The seller asks first, and the buyer's peer must receive that request carrying the
            // seller's ID. Its own request back then opens the trade menu on the client.
            Act(buyer.clEntity, ClManager.playerButtons.tradeRequest);
            Assert.True(client.RunUntil(() => other.Received(SendOpcodes.TradeRequest).Any(r => r.ReadInt32() == player.ID)), server.Output);
            other.Send(ReceiveOpcodes.TradeRequest, player.ID);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is TradeMenu), client.Log);
            var menu = (TradeMenu)client.Cl.currentMenu;
            menu.GiveAmount(toolkit, 1);
            menu.Confirm();
            // Confirming locks the seller's side with the one offered toolkit.
            Assert.True(client.RunUntil(() => player.lockedTrade && player.ItemCount(player.tradeItems, toolkit) == 1), client.Log);

            // the buyer's offer undoes the seller's confirmation; finalized by one side alone, nothing moves
            other.Send(ReceiveOpcodes.TransferTrade, DeltaInv.MeToTrade, money, 200);
            Assert.True(client.RunUntil(() => buyer.ItemCount(buyer.tradeItems, money) == 200 && !player.lockedTrade), client.Log);
            other.Send(ReceiveOpcodes.ConfirmTrade);
            Assert.True(client.RunUntil(() => buyer.lockedTrade), client.Log);
            // Only the buyer has confirmed, so after a second the toolkit is still offered and the
            // menu stays open.
            other.Send(ReceiveOpcodes.FinalizeTrade);
            client.Run(1);
            Assert.Equal(1, player.ItemCount(player.tradeItems, toolkit));
            Assert.IsType<TradeMenu>(client.Cl.currentMenu);

            // With both confirmed, finalizing completes the trade. The buyer's peer then gets a
            // TransferItem message, read as direction byte, item index and count, for one toolkit
            // from the other side.
            menu.Confirm();
            Assert.True(client.RunUntil(() => player.lockedTrade), client.Log);
            menu.FinalizeTrade();
            Assert.True(client.RunUntil(() => player.MyItemCount(toolkit) == 0 && !(client.Cl.currentMenu is TradeMenu)
                && other.Received(SendOpcodes.TransferItem).Any(r => r.ReadByte() == DeltaInv.OtherToMe && r.ReadInt32() == toolkit && r.ReadInt32() == 1)), client.Log);
            client.Run(0.5f);
            // The 200 received brings the starting 1000 to 1200.
            Assert.Equal(1200, Money(client));
            Assert.Empty(player.tradeItems);
        }

        /// <summary>Opening a safe is a robbery; its money is taken from the view menu.</summary>
        [Fact]
        public void RobbingASafeIsARobberyAndItsMoneyIsTaken()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Robber");
            var safe = client.Entity<ShSafe>();
            int money = client.manager.money.index;

            // Robbing the safe opens a view of its contents, which must hold money.
            Act(safe.clEntity, ClManager.safeButtons.rob);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ViewMenu && safe.MyItemCount(money) > 0), client.Log);
            Assert.Contains(player.offenses, x => x.crimeIndex == CrimeIndex.Robbery);
            int stash = safe.MyItemCount(money);
            // The take-all action comes from the safe's side (mine false), and all its money must
            // reach the player: 1000 + stash.
            ActOnItem(client, money, ClManager.itemButtons.takeAll, false);
            Assert.True(client.RunUntil(() => safe.MyItemCount(money) == 0 && Money(client) == 1000 + stash), client.Log);
        }

        /// <summary>
        /// Only a restrained player is searched (here restrained by an admin); what the searcher
        /// takes is theft outside law enforcement.
        /// </summary>
        [Fact]
        public void OnlyARestrainedPlayerIsSearchedAndTakingIsTheft()
        {
            // The admin setup lets the client send restrain by opcode.
            var server = new GameProcess().WithAdmin().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Searcher");
            var raw = new RawPlayer(server.offlinePort);
            var other = raw.Join(client, "Searched");
            Assert.True(other, client.Log + server.Output);
            // The raw peer is serviced on every poll, and a condition counts only while that call
            // returns true.
            bool Until(System.Func<bool> condition) => client.RunUntil(() => raw.Service(ENet.EventType.Connect) && condition());
            int money = client.manager.money.index;

            // The search is sent before the restraint, so it must be refused. Exactly one Searched
            // message later proves that only the menu search after restraining reached the
            // searched player.
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Search, other.ID);
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Restrain, other.ID);
            Assert.True(Until(() => other.IsRestrained()), client.Log + server.Output);
            Act(other.clEntity, ClManager.playerButtons.search);
            Assert.True(Until(() => client.Cl.currentMenu is SearchingMenu && other.MyItemCount(money) > 0
                && raw.Received(SendOpcodes.Searched).Any()), client.Log + server.Output);
            // The Searched notice names the searcher's ID.
            Assert.Equal(player.ID, Assert.Single(raw.Received(SendOpcodes.Searched)).ReadInt32());

            int carried = other.MyItemCount(money);
            ActOnItem(client, money, ClManager.itemButtons.takeAll, false);
            // Taking all the carried money adds it to the searcher's 1000 and records a theft
            // offense.
            Assert.True(Until(() => other.MyItemCount(money) == 0 && Money(client) == 1000 + carried
                && player.offenses.Any(x => x.crimeIndex == CrimeIndex.Theft)), client.Log + server.Output);
        }

        /// <summary>
        /// Holds the item: the server refuses a switch while the last one (the hands at the spawn)
        /// lasts, so it is asked again as a player would.
        /// </summary>
        private static ShEquipable Hold(GameClient client, ShPlayer player, int index)
        {
            // The equip request is re-sent until the held item has the wanted index, and that held
            // item is returned.
            Assert.True(client.Again(() => client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TrySetEquipable, index),
                () => player.curEquipable && player.curEquipable.index == index), client.Log);
            return player.curEquipable;
        }

        /// <summary>The held item is dropped into the world, and the hands are held again.</summary>
        [Fact]
        public void DroppingTheHeldItemLeavesItInTheWorld()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Dropper");
            Act(client.Entity<ShEntity>(x => x.shop).clEntity, ClManager.entityButtons.shop);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ShoppingMenu), client.Log);
            ActOnItem(client, pistol, ClManager.itemButtons.buyOne, false);
            Assert.True(client.RunUntil(() => player.MyItemCount(pistol) == 1), client.Log);
            ((ShoppingMenu)client.Cl.currentMenu).CloseMenu();

            var held = Hold(client, player, pistol);
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Drop);
            // The entity waited for is a world pistol other than the held object, which is the
            // dropped copy.
            client.Entity<ShItem>(x => x.index == pistol && x.isWorldEntity && x != held);
            // The pistol has left the inventory and the hands are held again.
            Assert.True(client.RunUntil(() => player.MyItemCount(pistol) == 0 && player.curEquipable.index == client.manager.hands.index), client.Log);
        }

        /// <summary>Runs that entry of the player's own action menu.</summary>
        private static void ActOnSelf(GameClient client, Translation label)
        {
            // The private method that opens the player's own action menu is invoked by reflection.
            // The one button whose label matches the translated text is then clicked, and Single
            // throws if none or several match.
            typeof(ClManager).GetMethod("ShowEntityActionMenu", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client.Cl, null);
            client.Cl.GetComponentsInChildren<ActionButton>().Select(x => x.GetComponentInChildren<Button>())
                .Single(x => x.GetComponentInChildren<Text>().text == label.Text()).onClick.Invoke();
        }

        /// <summary>A carried parachute is deployed from the player's own action menu and ridden.</summary>
        [Fact]
        public void DeployingACarriedParachuteMountsIt()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Jumper");
            int parachute = "Parachute".GetPrefabIndex();
            Act(client.Entity<ShItem>(x => x.index == parachute && x.isWorldEntity).clEntity, ClManager.entityButtons.collect);
            Assert.True(client.RunUntil(() => player.MyItemCount(parachute) == 1), client.Log);

            // Deploying consumes the carried parachute and makes it the player's mount.
            ActOnSelf(client, ClManager.actionMenuButtons.deploy);
            Assert.True(client.RunUntil(() => player.curMount is ShParachute && player.MyItemCount(parachute) == 0), client.Log);
        }

        /// <summary>
        /// An apartment owner (the apartment made affordable in the map) invites a player, who
        /// then enters the owner's own copy by the front door, kicks it out again; inside, the owner
        /// buys furniture (only there), drops it and sells it, then sells the apartment back for
        /// what it paid. Inviting needs an apartment.
        /// </summary>
        [Fact]
        public void ApartmentOwnerInvitesAndKicksOutAGuestAndSellsItBack()
        {
            var server = new GameProcess();
            var map = server.Path_("Maps/Default.bpm");
            // Every "value":5000 in the map text is rewritten to 600 before the server starts and
            // loads the map, so the apartment costs 600.
            System.IO.File.WriteAllText(map, System.IO.File.ReadAllText(map).Replace("\"value\":5000", "\"value\":600"));
            server.Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Landlord");
            var raw = new RawPlayer(server.offlinePort);
            var guest = raw.Join(client, "Guest");
            Assert.True(guest, client.Log + server.Output);
            bool Until(System.Func<bool> condition) => client.RunUntil(() => raw.Service(ENet.EventType.Connect) && condition());
            // Told reports whether the guest's peer received a notification with exactly that
            // text.
            bool Told(string message) => raw.Received(SendOpcodes.Notification).Any(r => r.ReadString() == message);
            var apartment = client.Entity<ShApartment>();

            // Inviting before owning any apartment is refused with a message.
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Invite, guest.ID);
            WaitMessage(client, "You own no apartment");
            Act(apartment.clEntity, ClManager.apartmentButtons.buy);
            Assert.True(Until(() => player.ownedApartments.ContainsKey(apartment)), client.Log + server.Output);
            // The owned entry maps the apartment to the owner's own copy, which is where the guest
            // and owner must end up.
            var copy = player.ownedApartments[apartment];

            Act(guest.clEntity, ClManager.playerButtons.invite);
            Assert.True(Until(() => Told("Landlord invited you to their apartment")), client.Log + server.Output);
            // Entering by the apartment's door takes the guest into the owner's copy.
            raw.Send(ReceiveOpcodes.EnterDoor, apartment.ID);
            Assert.True(Until(() => guest.GetPlace() == copy), client.Log + server.Output);
            Act(guest.clEntity, ClManager.playerButtons.kickOut);
            // After the kick the guest is back at place index 0 and is told who kicked it.
            Assert.True(Until(() => guest.GetPlaceIndex() == 0 && Told("Kicked out by Landlord")), client.Log + server.Output);

            // in its copy (not outside) the owner buys a chair from its own action menu, drops it there and sells it
            int chair = "Chair".GetPrefabIndex();
            // This purchase is sent from outside. The later check of 250 proves it charged
            // nothing.
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.BuyFurniture, chair);
            Act(apartment.clEntity, ClManager.doorButtons.enter);
            Assert.True(Until(() => player.GetPlace() == copy), client.Log + server.Output);
            ActOnSelf(client, ClManager.actionMenuButtons.buyFurniture);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is FurnitureMenu), client.Log);
            ActOnItem(client, chair, ClManager.furnitureButtons.buy, true);
            // 1000 - 600 for the apartment leaves 400, and the 150 chair brings it to 250.
            Assert.True(Until(() => player.MyItemCount(chair) == 1 && Money(client) == 400 - 150), client.Log + server.Output);
            var held = Hold(client, player, chair);
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Drop);
            // The placed chair is a world furniture object other than the held one.
            var placed = client.Entity<ShFurniture>(x => x.isWorldEntity && x.index == chair && x != held);
            Act(placed.clEntity, ClManager.furnitureButtons.sell);
            // Selling the placed chair returns its 150 (400 again) and removes it.
            Assert.True(Until(() => !placed && player.MyItemCount(chair) == 0 && Money(client) == 400), client.Log + server.Output);

            Act(apartment.clEntity, ClManager.apartmentButtons.sell);
            // Selling the apartment back returns the 600 paid, so money is back to 1000.
            Assert.True(Until(() => !player.ownedApartments.ContainsKey(apartment) && Money(client) == 1000), client.Log + server.Output);
        }

        /// <summary>
        /// A delivery driver (hired from the map's delivery-driver NPC) is told whom
        /// to deliver to and is paid on delivery. With three humans the target is drawn from them:
        /// the third is dead, so the customer is the one valid draw.
        /// </summary>
        [Fact]
        public void ADeliveryDriverIsToldItsCustomerAndPaidOnDelivery()
        {
            var server = new GameProcess().WithAdmin().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Driver");
            // There are two extra peers: the customer and a bystander.
            RawPlayer raw = new RawPlayer(server.offlinePort), dead = new RawPlayer(server.offlinePort);
            var customer = raw.Join(client, "Customer");
            var bystander = dead.Join(client, "Bystander");
            Assert.True(customer && bystander, client.Log + server.Output);
            bool Until(System.Func<bool> condition) => client.RunUntil(() => raw.Service(ENet.EventType.Connect) && dead.Service(ENet.EventType.Connect) && condition());
            // The bystander kills itself, so the customer is the only valid target of the delivery
            // draw.
            dead.Send(ReceiveOpcodes.Suicide);
            Assert.True(Until(() => bystander.IsDead()), client.Log + server.Output);

            var employer = JobsTests.Npc(client, JobIndex.DeliveryDriver);
            // The client teleports next to each NPC or player before acting on it.
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Teleport, employer.ID);
            Act(employer.clEntity, ClManager.playerButtons.getJob);
            Assert.True(Until(() => player.job.jobIndex == JobIndex.DeliveryDriver && client.Log.Contains("[CLT] Deliver to Customer")), client.Log + server.Output);
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Teleport, customer.ID);
            Act(customer.clEntity, ClManager.playerButtons.deliverItem);
            // Delivering pays the first entry of the server's pay scale on top of the 1000.
            Assert.True(Until(() => Money(client) == 1000 + client.manager.svManager.payScale[0]), client.Log + server.Output);
        }

        /// <summary>
        /// Items asked of the mayor from the menu on it: an NPC mayor gives at once; a human mayor
        /// (hired at that NPC) accepts one request, whose item arrives, and denies the next.
        /// </summary>
        [Fact]
        public void TheMayorAnswersItemRequestsFromItsRequestsMenu()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Mayor");
            var mayor = JobsTests.Npc(client, JobIndex.Mayor);
            // ActOnFirst clicks the named cloned button in the open menu, then runs the labelled
            // action on whatever the action menu now targets.
            void ActOnFirst(string button, Translation label)
            {
                ClientDriver.Click(client.Cl.currentMenu, button);
                Act(ClientDriver.Field<ActionMenu>(client.Cl, "actionMenu").target, label);
            }

            // the first requestable item is the pistol
            Act(mayor.clEntity, ClManager.playerButtons.requestItemsMenu);
            // While the mayor is an NPC, the request is granted at once.
            ActOnFirst("RequestItemButton(Clone)", ClManager.requestItemButtonButtons.request);
            Assert.True(client.RunUntil(() => player.MyItemCount(pistol) == 1), client.Log + server.Output);

            var raw = new RawPlayer(server.offlinePort);
            Assert.True(raw.Join(client, "Requester"), client.Log + server.Output);
            // Any open menu is closed before walking to the mayor NPC.
            client.Cl.currentMenu?.CloseMenu();
            LivingWorldTests.WalkTo(client, mayor.GetPosition, 2f, () => Act(mayor.clEntity, ClManager.playerButtons.getJob));
            Assert.True(client.RunUntil(() => player.job.jobIndex == JobIndex.Mayor), client.Log);
            // The first request is accepted and the second denied. Each time the peer adds one
            // request for item 0, and the player's request list must fill and empty again.
            foreach (var answer in new[] { ClManager.requestButtonButtons.accept, ClManager.requestButtonButtons.deny })
            {
                raw.Send(ReceiveOpcodes.RequestAdd, 0);
                Assert.True(client.RunUntil(() => player.requests.Count == 1), client.Log + server.Output);
                client.Cl.ShowRequestsMenu();
                ActOnFirst("RequestButton(Clone)", answer);
                Assert.True(client.RunUntil(() => player.requests.Count == 0), client.Log + server.Output);
            }
            // The requester got a pistol added for the accepted request and a denial notice for
            // the other.
            Assert.True(client.RunUntil(() => raw.Received(SendOpcodes.TransferItem).Any(r => r.ReadByte() == DeltaInv.AddToMe && r.ReadInt32() == pistol && r.ReadInt32() == 1)
                && raw.Received(SendOpcodes.Notification).Any(r => r.ReadString() == "Request for Pistol denied")), client.Log + server.Output);
        }

        /// <summary>
        /// The equipment menu lists the bound and worn items as Equipped (before the carried ones):
        /// the police pistol is bound then unbound, the police shirt put on then taken off.
        /// </summary>
        [Fact]
        public void TheEquipmentMenuBindsAndWearsAndListsWhatIsEquipped()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Officer");
            int shirt = "PoliceShirt".GetPrefabIndex();
            var police = JobsTests.Npc(client, JobIndex.Police);
            LivingWorldTests.WalkTo(client, police.GetPosition, 2f, () => Act(police.clEntity, ClManager.playerButtons.getJob));
            Assert.True(client.RunUntil(() => player.MyItemCount(pistol) == 1 && player.MyItemCount(shirt) == 1), client.Log);
            // Equipped checks whether the open menu shows that item under an Equipped button.
            bool Equipped(int index) => client.Cl.currentMenu.GetComponentsInChildren<ClItemButton>().Any(x => x.itemInfo.type == ButtonType.Equipped && x.itemInfo.invItem.item.index == index);

            client.Cl.ShowEquipmentInventory();
            ActOnItem(client, pistol, ClManager.equipableButtons.bind, true);
            Assert.True(client.RunUntil(() => Equipped(pistol)), client.Log);
            ActOnItem(client, pistol, ClManager.equipableButtons.unbind, true);
            Assert.True(client.RunUntil(() => !Equipped(pistol)), client.Log);
            // After unbinding, every bound slot holds the hands again.
            Assert.All(player.clPlayer.equipable, x => Assert.Equal(client.manager.hands.index, x.index));

            ActOnItem(client, shirt, ClManager.wearableButtons.putOn, true);
            Assert.True(client.RunUntil(() => Equipped(shirt)), client.Log);
            ActOnItem(client, shirt, ClManager.wearableButtons.takeOff, true);
            // Taking the shirt off is checked on the worn items themselves, not on the menu.
            Assert.True(client.RunUntil(() => !player.curWearables.Any(x => x && x.index == shirt)), client.Log);
        }

        /// <summary>
        /// A phone bought, bound and held, then used, lists a call per job. With no police player the
        /// call to the police has none to answer; once the caller is police, another's call reaches him.
        /// </summary>
        [Fact]
        public void APhoneCallsThePlayersOfAJob()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Caller");
            int phone = "Phone".GetPrefabIndex();
            // The phone is bought first, then bound in the equipment menu.
            CombatTests.Buy(client, phone, 1);
            client.Cl.ShowEquipmentInventory();
            ActOnItem(client, phone, ClManager.equipableButtons.bind, true);
            client.Cl.currentMenu.CloseMenu();
            // keys are read with no menu open; a switch is refused while the spawn's runs, so the key is pressed again
            Assert.True(client.RunUntil(() => !client.Cl.currentMenu), client.Log);
            // The first equipment key is pressed again until the phone is held and usable.
            Assert.True(client.Again(() => client.Press(InputType.Equipment1), () => player.curEquipable.index == phone && player.curEquipable.CanUse()), client.Log);

            client.Press(InputType.Fire);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is PhoneMenu), client.Log);
            var calls = client.Cl.currentMenu.GetComponentsInChildren<ClPhoneCallButton>();
            // There is one call button per job, in jobInfo order, labelled with the job's name.
            Assert.Equal(client.manager.jobInfo.Select(x => x.jobName), calls.Select(x => ClientDriver.Field<Text>(x, "phoneCallLabel").text));
            calls.Single(x => x.phoneCallInfo.phoneCall.jobIndex == JobIndex.Police).ShowActionMenu();
            Act(ClientDriver.Field<ActionMenu>(client.Cl, "actionMenu").target, ClManager.phoneCallButtonButtons.call);
            // No player has the police job yet, so the call reaches no one.
            WaitMessage(client, "No Police to answer");

            var police = JobsTests.Npc(client, JobIndex.Police);
            LivingWorldTests.WalkTo(client, police.GetPosition, 2f, () => Act(police.clEntity, ClManager.playerButtons.getJob));
            Assert.True(client.RunUntil(() => player.job.jobIndex == JobIndex.Police), client.Log);
            var raw = new RawPlayer(server.offlinePort);
            Assert.True(raw.Join(client, "Dialer"), client.Log + server.Output);
            // Once the client is police, the peer's call for police shows in the client log with
            // its position.
            raw.Send(ReceiveOpcodes.SendCall, (byte)JobIndex.Police);
            Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] Dialer calls for Police at (")), client.Log + server.Output);
        }

        /// <summary>
        /// Process on the map's processor: refused without its input, a toolkit; walking away
        /// interrupts it; staying until the progress ends turns the toolkit into two lockpicks.
        /// </summary>
        [Fact]
        public void TheProcessorTurnsItsInputIntoItsOutput()
        {
            // NPCs are turned off, so none interfere with the processing or the walking.
            var server = new GameProcess().WithoutNpcs().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Maker");
            int lockpick = "Lockpick".GetPrefabIndex();
            var processor = client.Entity<ShProcessor>(x => x.isWorldEntity);
            Act(processor.clEntity, ClManager.processorButtons.process);
            WaitMessage(client, "Don't have enough Toolkit");

            CombatTests.Buy(client, toolkit, 1);
            // Progressing is true while the client's progress bar object exists.
            bool Progressing() => ClientDriver.Field<ProgressBar>(client.Cl, "progressBar");

            Act(processor.clEntity, ClManager.processorButtons.process);
            Assert.True(client.RunUntil(() => Progressing()), client.Log);
            // The target point is 20 m from the processor, straight out through the player's side,
            // and reaching it interrupts processing without spending the toolkit.
            LivingWorldTests.WalkTo(client, () => processor.GetPosition() + (player.GetPosition() - processor.GetPosition()).normalized * 20f, 1f);
            WaitMessage(client, "Interrupted");
            Assert.Equal(1, player.MyItemCount(toolkit));

            LivingWorldTests.WalkTo(client, processor.GetPosition, 2f);
            Act(processor.clEntity, ClManager.processorButtons.process);
            Assert.True(client.RunUntil(() => Progressing()), client.Log);
            // Once progress ends, the one toolkit has become two lockpicks.
            Assert.True(client.RunUntil(() => !Progressing() && player.MyItemCount(lockpick) == 2 && player.MyItemCount(toolkit) == 0), client.Log);
        }
    }
}
