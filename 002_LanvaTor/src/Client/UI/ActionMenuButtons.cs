/*
 * Translated labels for the fixed entries of the player's own action menu, adding to the ones
 * inherited from ActionableButtons.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class ActionMenuButtons : ActionableButtons
    {
        public Translation dismount;
        public Translation deploy;
        public Translation buyFurniture;
        public Translation requestsMenu;
        public Translation equipment;
        public Translation myCrimes;
    }
}
