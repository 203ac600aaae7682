/*
 * Holds the translated label for the safe's rob action.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class SafeButtons : ActionableButtons
    {
        public Translation rob;
    }
}
