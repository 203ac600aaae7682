/*
 * Server-side handlers for a player's item and money actions: storage, safes, searching restrained
 * players, shops, trades with players and NPCs, dropping and collecting, consuming, ATM banking,
 * apartments and furniture, guests, and requests to the mayor. Most public handlers follow one
 * path. They find the entity by ID and check range, mobility and relationship. They clamp the
 * amount with Available and check weight with CanCarry, then move goods with TransferItem or
 * TransferMoney. player.otherEntity is the shared state: OpenInventory and StartTrade set it, and
 * SvStopInventory clears it together with the trading flag and lockedTrade. Trades change both
 * sides, so several methods write the partner's fields or call its SvPlayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Server.LiteDB.Models;
using LanvaTor.Utility;
using LanvaTor.Utility.AI;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Networking;
using Events = LanvaTor.API.Events;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Items and money: storage, search, shops, trades, the bank, property and requests. Items
    /// move through ShEntity.TransferItem, which tells the clients concerned.
    /// </summary>
    public partial class SvPlayer
    {
        /// <summary>
        /// Changed only by SvDeposit and SvWithdraw; withdrawals are capped at it, so it never
        /// drops below zero.
        /// </summary>
        private int bankBalance;
        /// <summary>
        /// The ATM last opened; deposit and withdraw check range to it on every request, so walking
        /// away ends banking without any close message.
        /// </summary>
        private ShEntity atm;
        /// <summary>
        /// True from StartTrade until SvStopInventory; it tells a trade partner in otherEntity
        /// apart from a searched player.
        /// </summary>
        private bool trading;
        /// <summary>
        /// The player who last asked this one to trade; a new request overwrites it, so only the
        /// latest asker is remembered.
        /// </summary>
        private ShPlayer tradeRequest;
        /// <summary>
        /// Players this owner invited; ApartmentPlaceFor looks here to let them into the owner's
        /// copies, and SvKickOut removes them.
        /// </summary>
        private readonly HashSet<ShPlayer> guests = new HashSet<ShPlayer>();
        /// <summary>
        /// The price paid for each owned apartment, used for the refund and the save; where an
        /// entry is missing, the current value is used instead.
        /// </summary>
        private readonly Dictionary<ShApartment, int> purchasePrices = new Dictionary<ShApartment, int>();

        #region Checks
        /// <summary>
        /// The entity this player is dealing with, still in reach.
        /// </summary>
        private bool Dealing(ShEntity other)
        {
            // All three must hold: the entity exists, it is the one this player opened, and it is
            // still in reach.
            return other && player.otherEntity == other && InRange(other);
        }

        /// <summary>
        /// The amount there is to move, at most what was asked.
        /// </summary>
        private int Available(byte deltaType, int itemIndex, int amount, ShEntity other)
        {
            // A zero or negative request moves nothing, so a negative amount never reaches a
            // transfer.
            if (amount <= 0) return 0;

            switch (deltaType)
            {
                case DeltaInv.MeToOther:
                case DeltaInv.MeToTrade:
                    // Example: asking to give 10 while holding 3 moves 3.
                    return Mathf.Min(amount, player.MyItemCount(itemIndex));
                case DeltaInv.OtherToMe:
                case DeltaInv.StealFromOther:
                    return Mathf.Min(amount, other.MyItemCount(itemIndex));
                case DeltaInv.TradeToMe:
                    // Taking back counts only this player's own table items, never the partner's.
                    return Mathf.Min(amount, player.ItemCount(player.tradeItems, itemIndex));
                default:
                    // Any other direction gives 0, so every caller stops.
                    return 0;
            }
        }

        /// <summary>
        /// Refused when the load would pass the player's weight limit.
        /// </summary>
        private bool CanCarry(int itemIndex, int amount)
        {
            ShItem item = ShManager.GetEntity<ShItem>(itemIndex);
            // An unknown item index skips the check. Example: weight 40 plus 3 items of 5 is 55,
            // which a limit of 50 refuses.
            if (item && player.weight + item.weight * amount > player.weightLimit)
            {
                SendGameMessage("Too heavy");
                return false;
            }
            return true;
        }

        private bool CanCarryAll(Dictionary<int, InventoryItem> items)
        {
            // Total weight of a whole offer; entries without an item count as zero.
            float weight = items.Values.Sum(x => x.item ? x.item.weight * x.count : 0f);
            if (player.weight + weight > player.weightLimit)
            {
                SendGameMessage("Too heavy");
                return false;
            }
            return true;
        }
        #endregion

        #region View, search and shops
        /// <summary>
        /// The client gets the entity's items (as ShEntity.SerializeShop) and the player becomes
        /// one of its viewers.
        /// </summary>
        private void OpenInventory(ShEntity other, SendOpcodes packet)
        {
            // Closes any earlier view or trade first, so the player is a viewer of one entity at
            // most.
            SvStopInventory(false);
            player.otherEntity = other;
            other.viewers.Add(player);
            // The listing goes only to this player.
            Send(SvSendType.Self, Channel.Fragmented, (byte)packet, other.ID, other.SerializeShop());
        }

        /// <summary>
        /// Storage near by; safes are robbed instead.
        /// </summary>
        public void SvView(int entityID)
        {
            ShEntity entity = EntityCollections.FindByID(entityID);
            // Shops, players and safes have their own handlers (SvShop, SvSearch, SvRob), so they
            // are refused here.
            if (!entity || !entity.hasInventory || entity.shop || entity is ShPlayer || entity is ShSafe || !InRange(entity) || !player.IsMobile())
                return;

            OpenInventory(entity, SendOpcodes.View);
        }

        /// <summary>
        /// Opening a safe: a robbery.
        /// </summary>
        public void SvRob(int entityID)
        {
            ShSafe safe = EntityCollections.FindByID<ShSafe>(entityID);
            if (!safe || !safe.hasInventory || !InRange(safe) || !player.IsMobile())
                return;

            // The crime is recorded before the safe opens, with no victim player.
            SvAddCrime(CrimeIndex.Robbery, null);
            OpenInventory(safe, SendOpcodes.View);
        }

        public void SvTransferView(byte deltaType, int itemIndex, int amount)
        {
            ShEntity other = player.otherEntity;
            // Only plain storage reaches this point: MeToOther puts items in and OtherToMe takes
            // them out.
            if (!Dealing(other) || other is ShPlayer || other.shop || deltaType != DeltaInv.MeToOther && deltaType != DeltaInv.OtherToMe)
                return;

            amount = Available(deltaType, itemIndex, amount, other);
            // Only taking out adds weight, so only that direction is checked.
            if (amount <= 0 || deltaType == DeltaInv.OtherToMe && !CanCarry(itemIndex, amount))
                return;

            player.TransferItem(deltaType, itemIndex, amount, true);
            // Run after the own inventory changes, as the other handlers here do.
            CheckHeldItems();
        }

        /// <summary>
        /// A restrained player near by; the searched player's client is told who searches it.
        /// </summary>
        public void SvSearch(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player || !target.IsRestrained() || !InRange(target) || !player.IsMobile())
                return;

            OpenInventory(target, SendOpcodes.Search);
            // The searched player's client learns who is searching it.
            target.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Searched, player.ID);
        }

        /// <summary>
        /// Taking from the searched player; outside law enforcement that is theft.
        /// </summary>
        public void SvTransferSearch(byte deltaType, int itemIndex, int amount)
        {
            // Restraint is checked again on every transfer, not only when the search opened.
            if (deltaType != DeltaInv.StealFromOther || !(player.otherEntity is ShPlayer target) || !Dealing(target) || !target.IsRestrained())
                return;

            amount = Available(deltaType, itemIndex, amount, target);
            if (amount <= 0 || !CanCarry(itemIndex, amount))
                return;

            player.TransferItem(deltaType, itemIndex, amount, true);
            // The target lost items, so its held items are checked, not this player's.
            target.svPlayer.CheckHeldItems();
            // A law-enforcement search takes items without a crime.
            if (player.job.info.groupIndex != GroupIndex.LawEnforcement)
                SvAddCrime(CrimeIndex.Theft, target);
        }

        public void SvShop(int entityID)
        {
            ShEntity shop = EntityCollections.FindByID(entityID);
            if (!shop || !shop.shop || !InRange(shop) || !player.IsMobile())
                return;

            // Any earlier view or trade is closed before the shop opens.
            SvStopInventory(false);
            shop.svEntity.Shop(player);
        }

        /// <summary>
        /// Buying (OtherToMe) pays the marked-up value at the shop's stock, as the shop list
        /// shows; selling (MeToOther) is paid the plain value from the shop's cash. An item with a
        /// licence needs the licence to be bought.
        /// </summary>
        public void SvTransferShop(byte deltaType, int itemIndex, int amount)
        {
            ShEntity shop = player.otherEntity;
            ShItem item = ShManager.GetEntity<ShItem>(itemIndex);
            int moneyIndex = player.manager.money.index;
            // Money itself can never be bought or sold as an item.
            if (!Dealing(shop) || !shop.shop || !item || itemIndex == moneyIndex)
                return;

            amount = Available(deltaType, itemIndex, amount, shop);
            if (amount <= 0) return;

            if (deltaType == DeltaInv.OtherToMe)
            {
                // Example: if GetValue gives 12 at the current stock, buying 5 costs 60.
                int price = item.GetValue(shop.MyItemCount(itemIndex), true) * amount;
                if (player.MyMoneyCount() < price)
                {
                    SendGameMessage("Not enough funds");
                    return;
                }
                // The licence is checked after funds, so a buyer short of both hears only "Not
                // enough funds".
                if (item.license && !player.HasItem(item.license.index))
                {
                    SendGameMessage("Need a " + item.license.itemName);
                    return;
                }
                if (!CanCarry(itemIndex, amount)) return;

                // The item and money move only after all three checks pass; MeToOther pays the
                // shop.
                player.TransferItem(DeltaInv.OtherToMe, itemIndex, amount, true);
                player.TransferMoney(DeltaInv.MeToOther, price, true);
            }
            else if (deltaType == DeltaInv.MeToOther)
            {
                // The sale value uses the stock as it will be after the sale, the current count
                // plus amount.
                int price = item.GetValue(shop.MyItemCount(itemIndex) + amount, false) * amount;
                // The shop's cash is the money items it holds.
                if (shop.MyItemCount(moneyIndex) < price)
                {
                    SendGameMessage("The shop cannot afford it");
                    return;
                }

                player.TransferItem(DeltaInv.MeToOther, itemIndex, amount, true);
                player.TransferMoney(DeltaInv.OtherToMe, price, true);
                // The own inventory shrank, so held items are checked.
                CheckHeldItems();
            }
        }

        /// <summary>
        /// What the shop open now pays for one, or the plain value without a shop.
        /// </summary>
        public void SvGetItemValue(int itemIndex)
        {
            ShItem item = ShManager.GetEntity<ShItem>(itemIndex);
            if (!item) return;

            ShEntity shop = player.otherEntity;
            // Uses stock + 1, the same count SvTransferShop uses for selling one.
            int value = shop && shop.shop ? item.GetValue(shop.MyItemCount(itemIndex) + 1, false) : item.GetValue(1, false);
            SendGameMessage(item.itemName + " value: $" + value);
        }

        public void SvGetEntityValue(int entityID)
        {
            ShEntity entity = EntityCollections.FindByID(entityID);
            // Out of range, nothing is sent.
            if (entity && InRange(entity))
                SendGameMessage("Price: $" + entity.value);
        }

        /// <summary>
        /// Closes what the player deals with. A trade is called off (both get their items back
        /// and both menus close); a searched player's menu closes. With sendToSelf the player's
        /// own menu is closed too.
        /// </summary>
        public void SvStopInventory(bool sendToSelf)
        {
            ShEntity other = player.otherEntity;
            // A pending request to this player is dropped whatever else happens.
            tradeRequest = null;

            if (other)
            {
                other.viewers.Remove(player);
                if (trading)
                {
                    // The own items go back to the inventory before otherEntity is cleared.
                    ReturnTradeItems();
                    ShPlayer otherPlayer = (ShPlayer)other;
                    // The own state is cleared before calling the partner. The partner's own
                    // SvStopInventory then finds this player no longer pointing back and does not
                    // call here again.
                    player.otherEntity = null;
                    trading = false;
                    // Only a partner still pointing back at this player is closed too.
                    if (otherPlayer.otherEntity == player)
                    {
                        if (otherPlayer.isHuman)
                        {
                            otherPlayer.svPlayer.SvStopInventory(true);
                        }
                        else
                        {
                            // An NPC's table money was created by UpdateOffer, so it is cleared
                            // instead of handed back.
                            otherPlayer.tradeItems.Clear();
                            otherPlayer.otherEntity = null;
                            otherPlayer.lockedTrade = false;
                        }
                    }
                }
                else if (other is ShPlayer searched && searched.isHuman)
                {
                    // A searched human's client closes its view of being searched.
                    searched.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.StopInventory);
                }
            }

            // Reset in every case, also when nothing was open.
            player.otherEntity = null;
            trading = false;
            player.lockedTrade = false;
            if (sendToSelf)
                Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.StopInventory);
        }
        #endregion

        #region Trade
        /// <summary>
        /// Asking a human who asked first starts the trade; otherwise the other is asked. An NPC
        /// trades as a buyer of one kind of item (SvManager.buyerTypes) and says which.
        /// </summary>
        public void SvTradeRequest(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            // This player must be free; both players must be mobile and in reach.
            if (!target || target == player || !InRange(target) || player.otherEntity || !player.IsMobile() || !target.IsMobile())
                return;
            if (target.otherEntity)
            {
                SendGameMessage(target.username + " is busy");
                return;
            }

            if (!target.isHuman)
            {
                // For an NPC, a null buyer type means it buys nothing; only its message is shown.
                BuyerType buyer = BuyerOf(target);
                SendGameMessage(buyer.buyMessage);
                if (buyer.type != null)
                    StartTrade(target);
                return;
            }

            // A mutual request: the target asked first, so asking back starts the trade.
            if (tradeRequest == target)
            {
                tradeRequest = null;
                StartTrade(target);
                return;
            }

            // Overwrites any earlier request the target had.
            target.svPlayer.tradeRequest = player;
            target.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.TradeRequest, player.ID);
            SendGameMessage("Trade request sent");
        }

        private BuyerType BuyerOf(ShPlayer npc)
        {
            // Example: with 4 buyer types, NPC ID 10 gets index 2; the same NPC always gets the
            // same type.
            return svManager.buyerTypes[npc.ID % svManager.buyerTypes.Length];
        }

        private void StartTrade(ShPlayer other)
        {
            player.otherEntity = other;
            other.otherEntity = player;
            // Both sides start unconfirmed.
            player.lockedTrade = false;
            other.lockedTrade = false;
            trading = true;
            // An NPC's trading flag stays false; only a human partner's is set.
            if (other.isHuman)
                other.svPlayer.trading = true;

            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Trade, other.ID);
            other.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Trade, player.ID);
        }

        /// <summary>
        /// Offering (MeToTrade) or taking back (TradeToMe) while not confirmed; a change undoes
        /// the other side's confirmation. An NPC buyer takes only its kind of item and offers
        /// their value in money.
        /// </summary>
        public void SvTransferTrade(byte deltaType, int itemIndex, int amount)
        {
            // Both must point at each other and be in reach, and a side that confirmed cannot
            // change its offer.
            if (!trading || !(player.otherEntity is ShPlayer other) || !Dealing(other) || other.otherEntity != player || player.lockedTrade)
                return;
            if (deltaType != DeltaInv.MeToTrade && deltaType != DeltaInv.TradeToMe)
                return;

            amount = Available(deltaType, itemIndex, amount, other);
            // Money cannot be offered to an NPC buyer, since that side pays in money itself.
            if (amount <= 0 || itemIndex == player.manager.money.index && !other.isHuman)
                return;

            if (!other.isHuman && deltaType == DeltaInv.MeToTrade)
            {
                BuyerType buyer = BuyerOf(other);
                // IsInstanceOfType returns false for null, so an unknown item index is refused
                // with the buy message.
                if (!buyer.type.IsInstanceOfType(ShManager.GetEntity<ShItem>(itemIndex)))
                {
                    SendGameMessage(buyer.buyMessage);
                    return;
                }
            }

            player.TransferItem(deltaType, itemIndex, amount, true);
            CheckHeldItems();

            if (other.isHuman)
            {
                // Any change clears the partner's confirmation, so it never stands behind an offer
                // it has not seen.
                if (other.lockedTrade)
                    SetTradeLock(other, false);
            }
            else
            {
                UpdateOffer(other);
            }
        }

        /// <summary>
        /// The NPC's money on the table follows the plain value of what the player offers, and
        /// it confirms whenever it offers anything.
        /// </summary>
        private void UpdateOffer(ShPlayer npc)
        {
            int moneyIndex = player.manager.money.index;
            // Example: 3 items each valued 20 give an offer of 60.
            int offer = player.tradeItems.Values.Sum(x => x.item.GetValue(x.count, false) * x.count);
            // Compares the offer with the money already on the NPC's table. With 45 there, an
            // offer of 60 adds 15; an offer of 30 takes 15 back.
            int delta = offer - npc.ItemCount(npc.tradeItems, moneyIndex);
            if (delta > 0)
            {
                // The money is created in the NPC's inventory first, then moved to its table.
                npc.TransferItem(DeltaInv.AddToMe, moneyIndex, delta, false);
                npc.TransferItem(DeltaInv.MeToTrade, moneyIndex, delta, true);
            }
            else if (delta < 0)
            {
                // The surplus goes back to the NPC's inventory and is then removed.
                npc.TransferItem(DeltaInv.TradeToMe, moneyIndex, -delta, true);
                npc.TransferItem(DeltaInv.RemoveFromMe, moneyIndex, -delta, false);
            }
            // The NPC confirms while the offer is above zero and unconfirms when it drops to zero.
            SetTradeLock(npc, offer > 0);
        }

        private void SetTradeLock(ShPlayer trader, bool locked)
        {
            trader.lockedTrade = locked;
            ShPlayer other = (ShPlayer)trader.otherEntity;
            // Both clients get the same message with the trader's ID, so each can tell which side
            // changed.
            trader.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ConfirmTrade, trader.ID, locked);
            other.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ConfirmTrade, trader.ID, locked);
        }

        public void SvConfirmTrade()
        {
            // Confirming twice does nothing.
            if (trading && player.otherEntity is ShPlayer && !player.lockedTrade)
                SetTradeLock(player, true);
        }

        /// <summary>
        /// With both sides confirmed and room for what comes in, the offers change hands.
        /// </summary>
        public void SvFinalizeTrade()
        {
            if (!trading || !(player.otherEntity is ShPlayer other) || !Dealing(other) || other.otherEntity != player)
                return;
            if (!player.lockedTrade || !other.lockedTrade)
                return;
            // Each side must be able to carry what it receives; an NPC side is not checked.
            if (!CanCarryAll(other.tradeItems) || other.isHuman && !other.svPlayer.CanCarryAll(player.tradeItems))
                return;

            // Each side's items go from the table to its inventory, then MeToOther passes them to
            // its otherEntity.
            GiveTradeItems(player);
            GiveTradeItems(other);
            CheckHeldItems();
            if (other.isHuman)
            {
                other.svPlayer.CheckHeldItems();
                other.svPlayer.SendGameMessage("Trade complete");
            }
            SendGameMessage("Trade complete");
            // The tables are already empty, so this only ends the trade state and menus on both
            // sides.
            SvStopInventory(true);
        }

        /// <summary>
        /// Back from the table to the trader, then over to the other side.
        /// </summary>
        private static void GiveTradeItems(ShPlayer trader)
        {
            // Iterates a copy, because TransferItem changes tradeItems and a Dictionary must not
            // change while it is being enumerated.
            foreach (var invItem in trader.tradeItems.ToArray())
            {
                int count = invItem.Value.count;
                trader.TransferItem(DeltaInv.TradeToMe, invItem.Key, count, true);
                trader.TransferItem(DeltaInv.MeToOther, invItem.Key, count, true);
            }
        }

        private void ReturnTradeItems()
        {
            foreach (var invItem in player.tradeItems.ToArray())
                player.TransferItem(DeltaInv.TradeToMe, invItem.Key, invItem.Value.count, true);
        }
        #endregion

        #region Drop and collect
        /// <summary>
        /// One of the held item goes down in front of the player, to be collected again.
        /// </summary>
        public void SvDrop()
        {
            ShEquipable held = player.curEquipable;
            // The player must hold the item and still own one, and must not be mounted.
            if (!held || !player.IsMobile() || player.curMount || !player.HasItem(held.index))
                return;

            ShItem prefab = ShManager.GetEntity<ShItem>(held.index);
            // One unit in front of the player and one unit up.
            Vector3 position = player.GetPosition() + player.GetPositionT().forward + Vector3.up;
            if (svManager.AddNewEntity(prefab, player.GetPlace(), position, player.GetRotation(), false))
            {
                // One item is removed only when the spawn succeeded.
                player.TransferItem(DeltaInv.RemoveFromMe, held.index, 1, true);
                CheckHeldItems();
            }
        }

        public void SvCollect(int entityID)
        {
            ShEntity entity = EntityCollections.FindByID(entityID);
            // Collecting reaches twice the normal use range.
            if (!entity || entity is ShPlayer || !InRange(entity, useRange * 2f) || !player.IsMobile())
                return;
            // Furniture only from the collector's own apartment.
            if (entity is ShFurniture && !player.InOwnApartment())
                return;

            ShItem item = entity.GetCollectedItem();
            if (!item || !CanCarry(item.index, 1))
                return;

            // The item is given before the world entity is destroyed.
            player.TransferItem(DeltaInv.AddToMe, item.index, 1, true);
            entity.Destroy();
        }

        /// <summary>
        /// Eating, drinking or taking drugs: health, the four stats (kept within 0 and 1), and
        /// addiction brings intoxication.
        /// </summary>
        public void SvConsume(int itemIndex)
        {
            ShConsumable consumable = ShManager.GetEntity<ShConsumable>(itemIndex);
            if (!consumable || !player.HasItem(itemIndex) || !player.IsUp())
                return;

            player.TransferItem(DeltaInv.RemoveFromMe, itemIndex, 1, true);
            if (consumable.healthBoost > 0f)
                Heal(consumable.healthBoost);

            if (consumable.statBoost != null)
            {
                // Loops over the shorter of the two arrays; each stat is clamped, so 0.9 + 0.3
                // gives 1.
                for (int i = 0; i < stats.Length && i < consumable.statBoost.Length; i++)
                    stats[i] = Mathf.Clamp01(stats[i] + consumable.statBoost[i]);
                // A positive fourth boost starts intoxication.
                if (consumable.statBoost.Length > 3 && consumable.statBoost[3] > 0f)
                    player.StartEffect(EffectIndex.Intoxicated);
            }

            SendStats();
            CheckHeldItems();
        }
        #endregion

        #region Bank
        public void SvAccessATM(int atmID)
        {
            ShATM machine = EntityCollections.FindByID<ShATM>(atmID);
            if (!machine || !InRange(machine)) return;

            // Stored only when the ATM is found and in reach.
            atm = machine;
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ATM, bankBalance);
        }

        public void SvDeposit(int amount)
        {
            // Range is measured to the stored ATM on every request.
            if (!InRange(atm) || amount <= 0) return;

            // Capped at cash: depositing 500 with 120 in hand deposits 120.
            amount = Mathf.Min(amount, player.MyMoneyCount());
            if (amount <= 0)
            {
                SendGameMessage("Not enough funds");
                return;
            }

            player.TransferMoney(DeltaInv.RemoveFromMe, amount, true);
            bankBalance += amount;
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ATM, bankBalance);
        }

        public void SvWithdraw(int amount)
        {
            if (!InRange(atm) || amount <= 0) return;

            // Capped at the balance: withdrawing 500 from 80 withdraws 80.
            amount = Mathf.Min(amount, bankBalance);
            if (amount <= 0)
            {
                SendGameMessage("Not enough funds in account");
                return;
            }

            bankBalance -= amount;
            player.TransferMoney(DeltaInv.AddToMe, amount, true);
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ATM, bankBalance);
        }
        #endregion

        #region Property
        public void SvBuyTransport(int transportID)
        {
            ShTransport transport = EntityCollections.FindByID<ShTransport>(transportID);
            // Only transport that is unowned and for sale.
            if (!transport || transport.state != EntityState.ForSale || transport.owner || !InRange(transport))
                return;

            // The owner is set only when BuyEntity returns true.
            if (transport.svTransport.BuyEntity(player))
                transport.svTransport.SvSetTransportOwner(player);
        }

        /// <summary>
        /// The buyer gets its own copy of the interior (SvApartment.SvSetApartmentOwner).
        /// </summary>
        public void SvBuyApartment(int apartmentID)
        {
            ShApartment apartment = EntityCollections.FindByID<ShApartment>(apartmentID);
            // An apartment already owned cannot be bought again.
            if (!apartment || player.ownedApartments.ContainsKey(apartment) || !InRange(apartment))
                return;

            if (apartment.svApartment.BuyEntity(player))
            {
                // The current value is recorded as the purchase price before ownership is set.
                purchasePrices[apartment] = apartment.value;
                apartment.svApartment.SvSetApartmentOwner(player);
            }
        }

        /// <summary>
        /// The purchase price back, and the furniture back as items.
        /// </summary>
        public void SvSellApartment(int apartmentID)
        {
            ShApartment apartment = EntityCollections.FindByID<ShApartment>(apartmentID);
            if (!apartment || !player.ownedApartments.TryGetValue(apartment, out Place place))
                return;

            // Raised before the release, so handlers still see the apartment as owned.
            GameSourceHandler.Call(Events.Player.OnSellApartment, player, apartment);
            int refund = purchasePrices.TryGetValue(apartment, out int price) ? price : apartment.value;
            // Furniture comes back as items.
            ReleaseApartment(apartment, place, true);
            player.TransferMoney(DeltaInv.AddToMe, refund, true);
        }

        /// <summary>
        /// Players inside go out the front door, placed entities go (optionally back to the owner
        /// as items), and the copy's slot is free again. The copy itself stays, empty, so the
        /// places after it keep their indices.
        /// </summary>
        private void ReleaseApartment(ShApartment apartment, Place place, bool returnItems)
        {
            Transform exit = apartment.spawnPoint ? apartment.spawnPoint : apartment.GetPositionT();
            var inside = new List<ShEntity>();
            // Entities are gathered into a list first, so the children are not walked while they
            // are moved or destroyed.
            foreach (Transform child in place.mTransform)
            {
                ShEntity entity = child.GetComponent<ShEntity>();
                // Only entities still registered are handled.
                if (entity && EntityCollections.Entities.Contains(entity))
                    inside.Add(entity);
            }

            foreach (ShEntity entity in inside)
            {
                if (entity is ShPlayer occupant)
                {
                    // Occupants go to the exit, in the place of the apartment's door.
                    occupant.svPlayer.SvReset(exit.position, exit.rotation, apartment.GetPlaceIndex());
                }
                else if (!entity.svEntity.respawnable)
                {
                    // Only entities whose index is an item come back to the owner.
                    if (returnItems && ShManager.GetEntity<ShItem>(entity.index))
                        player.TransferItem(DeltaInv.AddToMe, entity.index, 1, true);
                    entity.Destroy();
                }
            }

            player.ownedApartments.Remove(apartment);
            purchasePrices.Remove(apartment);
            // The loop breaks right after Remove, because a Dictionary changed during enumeration
            // throws on the next step.
            foreach (var clone in apartment.svApartment.clones)
            {
                if (clone.Value == place)
                {
                    apartment.svApartment.clones.Remove(clone.Key);
                    break;
                }
            }

            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.RemoveApartment, apartment.ID);
        }

        /// <summary>
        /// Each apartment, keyed by its interior's place index, with the entities placed in the
        /// copy where they stand in it.
        /// </summary>
        private List<ApartmentSave> SaveApartments()
        {
            var saves = new List<ApartmentSave>();
            foreach (var owned in player.ownedApartments)
            {
                // Keyed by the place index of the door's other side, which LoadApartments looks up
                // in svManager.apartments.
                var save = new ApartmentSave(owned.Key.svDoor.other.GetPlaceIndex(),
                    purchasePrices.TryGetValue(owned.Key, out int price) ? price : owned.Key.value);
                foreach (Transform child in owned.Value.mTransform)
                {
                    ShEntity entity = child.GetComponent<ShEntity>();
                    // Skips the same entities that ReleaseApartment leaves alone.
                    if (!entity || entity is ShPlayer || entity.svEntity.respawnable || !EntityCollections.Entities.Contains(entity))
                        continue;

                    // Position and rotation are local to the copy, so a different copy on load
                    // puts the entity in the same spot.
                    var saved = new ApartmentEntity(entity.index, entity.GetPositionT().localPosition, entity.GetPositionT().localRotation);
                    // Contents are stored as counts per item index.
                    foreach (var invItem in entity.myItems)
                        saved.Inventory[invItem.Key] = invItem.Value.count;
                    save.Entities.Add(saved);
                }
                saves.Add(save);
            }
            return saves;
        }

        private void LoadApartments(List<ApartmentSave> saves)
        {
            foreach (var save in saves)
            {
                // Unknown indices and apartments already owned are skipped, so loading twice does
                // not duplicate anything.
                if (!svManager.apartments.TryGetValue(save.Index, out ShApartment apartment) || player.ownedApartments.ContainsKey(apartment))
                    continue;

                // A fresh copy of the interior for this owner.
                Place place = apartment.svApartment.SvSetApartmentOwner(player);
                purchasePrices[apartment] = save.PurchasePrice;
                foreach (var saved in save.Entities)
                {
                    ShEntity prefab = ShManager.GetEntity(saved.Index);
                    if (!prefab) continue;

                    // TransformPoint and the rotation product turn the saved local values back
                    // into world values for this copy.
                    Vector3 position = place.mTransform.TransformPoint(saved.Position);
                    Quaternion rotation = place.mTransform.rotation * saved.Rotation;
                    ShEntity entity = svManager.AddNewEntity(prefab, place, position, rotation, false);
                    if (!entity) continue;
                    // Refills the saved contents.
                    foreach (var invItem in saved.Inventory)
                        entity.TransferItem(DeltaInv.AddToMe, invItem.Key, invItem.Value, true);
                }
            }
        }

        /// <summary>
        /// Furniture for the apartment the owner stands in, paid and given as an item to place.
        /// </summary>
        public void SvBuyFurniture(int itemIndex)
        {
            // Only items in the furniture collection, and only inside the player's own apartment.
            if (!SceneManager.Instance.furnitureCollection.TryGetValue(itemIndex, out ShFurniture furniture) || !player.InOwnApartment())
                return;
            // The apartment's count limit is checked first, then funds, then weight, before
            // paying.
            if (player.CurrentInteriorItemCount() >= player.manager.apartmentLimit)
            {
                SendGameMessage("Apartment is full");
                return;
            }
            if (player.MyMoneyCount() < furniture.value)
            {
                SendGameMessage("Not enough funds");
                return;
            }
            if (!CanCarry(itemIndex, 1)) return;

            player.TransferMoney(DeltaInv.RemoveFromMe, furniture.value, true);
            player.TransferItem(DeltaInv.AddToMe, itemIndex, 1, true);
        }

        /// <summary>
        /// The owner sells a placed entity of the apartment it stands in, for its value.
        /// </summary>
        public void SvRemoveFurniture(int entityID)
        {
            ShEntity entity = EntityCollections.FindByID(entityID);
            // Only a non-player, non-respawnable entity in the same place, while the player stands
            // in an apartment it owns.
            if (!entity || entity is ShPlayer || !player.InOwnApartment() || entity.GetPlace() != player.GetPlace() || entity.svEntity.respawnable)
                return;

            // The owner is paid the entity's value.
            player.TransferMoney(DeltaInv.AddToMe, entity.value, true);
            entity.Destroy();
        }

        /// <summary>
        /// An invited player may enter the owner's apartments by their front doors.
        /// </summary>
        public void SvInvite(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            // Only humans in reach can be invited.
            if (!target || target == player || !InRange(target) || !target.isHuman)
                return;
            if (player.ownedApartments.Count == 0)
            {
                SendGameMessage("You own no apartment");
                return;
            }

            // A HashSet, so inviting twice keeps one entry.
            guests.Add(target);
            target.svPlayer.SendGameMessage(player.username + " invited you to their apartment");
            SendGameMessage("Invited " + target.username);
        }

        /// <summary>
        /// The invitation ends, and a guest inside one of the owner's apartments is put outside.
        /// </summary>
        public void SvKickOut(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player) return;

            // The invitation ends even when the guest is not inside.
            guests.Remove(target);
            foreach (var owned in player.ownedApartments)
            {
                // Checks only this owner's copies.
                if (target.GetPlace() == owned.Value)
                {
                    Transform exit = owned.Key.spawnPoint ? owned.Key.spawnPoint : owned.Key.GetPositionT();
                    target.svPlayer.SvReset(exit.position, exit.rotation, owned.Key.GetPlaceIndex());
                    target.svPlayer.SendGameMessage("Kicked out by " + player.username);
                    break;
                }
            }
        }

        /// <summary>
        /// The apartment whose copy of the interior the place is; null for other places.
        /// </summary>
        private ShApartment ApartmentOfCopy(Place place)
        {
            // Searches every apartment's copies and returns the first match.
            foreach (ShApartment apartment in svManager.apartments.Values)
            {
                if (apartment.svApartment.clones.ContainsValue(place))
                    return apartment;
            }
            return null;
        }

        /// <summary>
        /// The copy of the apartment this player may enter: its own, or that of an owner who
        /// invited it.
        /// </summary>
        private Place ApartmentPlaceFor(ShApartment apartment)
        {
            // The own copy comes first, then copies of owners who invited this player.
            if (player.ownedApartments.TryGetValue(apartment, out Place own))
                return own;

            // Only humans are searched; the first inviting owner found wins.
            foreach (ShPlayer owner in EntityCollections.Humans)
            {
                if (owner.svPlayer.guests.Contains(player) && owner.ownedApartments.TryGetValue(apartment, out Place place))
                    return place;
            }
            return null;
        }
        #endregion

        #region Requests to the mayor
        /// <summary>
        /// Asks the mayor for a requestable item (one pending request per player); an NPC mayor
        /// answers at once: yes to those not wanted.
        /// </summary>
        public void RequestAdd(int requestIndex)
        {
            ShPlayer mayor = svManager.mayor;
            if (!mayor)
            {
                SendGameMessage("There is no mayor");
                return;
            }
            // A bad request index is ignored silently, and the mayor cannot ask itself.
            if (requestIndex < 0 || requestIndex >= player.manager.requestableItems.Length || mayor == player)
                return;
            // One pending request per player, whatever the item.
            if (mayor.requests.Exists(x => x.Key == player))
            {
                SendGameMessage("Request already pending");
                return;
            }

            mayor.requests.Add(new KeyValuePair<ShPlayer, RequestItem>(player, new RequestItem(player.manager, requestIndex)));
            if (!mayor.isHuman)
            {
                // An NPC mayor answers at once: not wanted is accepted, otherwise denied. The
                // request was added first because both answers look it up through TakeRequest.
                if (player.wantedLevel == 0)
                    mayor.svPlayer.SvAcceptRequest(player.ID);
                else
                    mayor.svPlayer.SvDenyRequest(player.ID);
                return;
            }

            // A human mayor's client gets the request to answer.
            mayor.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.AddRequest, player.ID, requestIndex);
            SendGameMessage("Request sent to the mayor");
        }

        private bool TakeRequest(int requesterID, out ShPlayer requester, out RequestItem request)
        {
            // Entries whose requester no longer exists are skipped.
            int i = player.requests.FindIndex(x => x.Key && x.Key.ID == requesterID);
            requester = null;
            request = null;
            if (i < 0) return false;

            requester = player.requests[i].Key;
            request = player.requests[i].Value;
            player.requests.RemoveAt(i);
            // Removed from the list and from the mayor's client before it is answered, so each
            // request is answered once.
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.RemoveRequest, requesterID);
            return true;
        }

        /// <summary>
        /// The requester pays the item's value to the mayor and receives it.
        /// </summary>
        public void SvAcceptRequest(int requesterID)
        {
            if (!TakeRequest(requesterID, out ShPlayer requester, out RequestItem request))
                return;

            // Raised before the funds check, so it fires even when acceptance fails.
            GameSourceHandler.Call(Events.Player.OnAcceptRequest, player, requester, request.item);
            // The request is already gone here, so a requester short of money must ask again.
            if (requester.MyMoneyCount() < request.item.value)
            {
                requester.svPlayer.SendGameMessage("Not enough funds for " + request.item.itemName);
                return;
            }

            // Money moves from the requester to the mayor, then the item goes to the requester.
            requester.TransferMoney(DeltaInv.RemoveFromMe, request.item.value, true);
            player.TransferMoney(DeltaInv.AddToMe, request.item.value, true);
            requester.TransferItem(DeltaInv.AddToMe, request.item.index, 1, true);
            requester.svPlayer.SendGameMessage("Request for " + request.item.itemName + " accepted");
        }

        public void SvDenyRequest(int requesterID)
        {
            if (!TakeRequest(requesterID, out ShPlayer requester, out RequestItem request))
                return;

            // Raised before the requester is told.
            GameSourceHandler.Call(Events.Player.OnDenyRequest, player, requester, request.item);
            requester.svPlayer.SendGameMessage("Request for " + request.item.itemName + " denied");
        }
        #endregion
    }
}
