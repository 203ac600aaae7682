/*
 * Holds the process Translation that ClProcessor builds its action with.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ProcessorButtons : ActionableButtons
    {
		public Translation process;
	}
}
