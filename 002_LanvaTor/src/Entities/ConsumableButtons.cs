/*
 * Holds the consume Translation that ClConsumable builds its action with.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities {
    public class ConsumableButtons : ActionableButtons 
    {
		public Translation consume;
	}
}
