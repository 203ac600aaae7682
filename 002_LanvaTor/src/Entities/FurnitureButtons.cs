using LanvaTor.Client.Buttons;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities {
	// Can be bought and sold.
	public class FurnitureButtons : ActionableButtons
	{
		/// <summary>
		/// Translated labels for selling and buying furniture.
		/// </summary>
		public Translation sell;
		public Translation buy;
	}
}
