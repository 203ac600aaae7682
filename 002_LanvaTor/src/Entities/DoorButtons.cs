/*
 * Holds the translated label for the door's enter action.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class DoorButtons : ActionableButtons
    {
        public Translation enter;
    }
}
