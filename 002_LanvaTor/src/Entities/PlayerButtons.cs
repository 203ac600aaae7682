/*
 * Holds one translatable label per player action, from item delivery and job changes to trades,
 * searches, restraints, jailing and embarking, on top of the shared actionable-button base, with
 * no logic of its own.
 */
using LanvaTor.Client;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class PlayerButtons : ActionableButtons
    {
        public Translation deliverItem;
        public Translation requestItemsMenu;
        public Translation invite;
        public Translation kickOut;
        public Translation getJob;
        public Translation quitJob;
        public Translation tradeRequest;
        public Translation handsUp;
        public Translation search;
        public Translation restrict;
        public Translation unrestrict;
        public Translation free;
        public Translation showCrimes;
        public Translation embark;
        public Translation disembark;
        public Translation placeInJail;
        public Translation drugTest;
    }
}
