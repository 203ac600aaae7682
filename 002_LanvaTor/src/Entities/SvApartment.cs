/*
 * Server apartment door that registers itself under its paired door's place index. It gives each
 * buyer their own clone of the interior, tracked by clone slot.
 */
using UnityEngine;
using System.Collections.Generic;
using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class SvApartment : SvDoor
    {
        public ShApartment apartment;

        public Dictionary<int, Place> clones = new Dictionary<int, Place>();

        public override void Initialize()
        {
            svManager.apartments[other.GetPlaceIndex()] = apartment;

            base.Initialize();
        }

        public Place SvSetApartmentOwner(ShPlayer buyer)
        {
            // Picks the lowest free clone slot: with slots 0, 1 and 3 taken, i becomes 2.
            int i = 0;
            while (clones.ContainsKey(i))
                i++;

            int cloneParentIndex = SceneManager.Instance.mTransform.childCount;

            // Clients are told to clone first, using the same place index, parent index and slot
            // that the server then uses locally.
            Send(SvSendType.All, Channel.Reliable, (byte) SendOpcodes.CloneApartment, other.GetPlaceIndex(),
                cloneParentIndex, i);

            var clone = entity.manager.CloneInterior(apartment.svDoor.other.GetPlaceIndex(), cloneParentIndex, i);
            clones[i] = clone;
            buyer.ownedApartments[apartment] = clone;

            // Only the buyer is sent UnlockObject for this door.
            buyer.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte) SendOpcodes.UnlockObject, entity.ID,
                cloneParentIndex);

            return clone;
        }
    }
}
