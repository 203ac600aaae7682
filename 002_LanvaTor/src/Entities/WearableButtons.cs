/*
 * Holds the putOn and takeOff Translations that ClWearable builds its actions with.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class WearableButtons : ActionableButtons
    {
		public Translation putOn;
        public Translation takeOff;
    }
}
