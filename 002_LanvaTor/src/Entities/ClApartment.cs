/*
 * Client-side apartment door that adds preview, buy and sell actions to the door's enter action.
 * Each action is gated by whether the local player's ownedApartments already has this apartment as
 * a key.
 */
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ClApartment : ClDoor
    {
        [SerializeField] protected ShApartment apartment;

        /// <summary>
        /// The base runs first, so the inherited enter action is listed before these three. Because
        /// enter uses the overridden EnterDoorTest, it shows only for owners, while preview reuses
        /// the same enter request for non-owners.
        /// </summary>
        public override void RefreshActions()
        {
            base.RefreshActions();

            actions.Add(new Utility.Action(ClManager.apartmentButtons.preview,
                PreviewTest,
                EnterDoorAction));

            actions.Add(new Utility.Action(ClManager.apartmentButtons.buy,
                BuyEntityTest,
                BuyApartmentAction));

            actions.Add(new Utility.Action(ClManager.apartmentButtons.sell,
                EnterDoorTest,
                SellApartmentAction));
        }

        protected override bool BuyEntityTest()
        {
            return !clManager.myPlayer.ownedApartments.ContainsKey(apartment);
        }

        protected void BuyApartmentAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte) ReceiveOpcodes.BuyApartment, entity.ID);
        }

        /// <summary>
        /// Calls base.EnterDoorTest to skip the ownership override, so a non-owner who is not
        /// mounted can preview.
        /// </summary>
        protected bool PreviewTest()
        {
            return base.EnterDoorTest() && !clManager.myPlayer.ownedApartments.ContainsKey(apartment);
        }

        /// <summary>
        /// Owners who are not mounted pass this test, which also gates the sell action.
        /// </summary>
        protected override bool EnterDoorTest()
        {
            return base.EnterDoorTest() && clManager.myPlayer.ownedApartments.ContainsKey(apartment);
        }
        
        protected void SellApartmentAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte) ReceiveOpcodes.SellApartment, entity.ID);
        }
    }
}
