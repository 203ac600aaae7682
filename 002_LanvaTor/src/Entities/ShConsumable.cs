using LanvaTor.Utility.Networking;
using LanvaTor.Entities;
using UnityEngine;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities 
{
    /// <summary>
    /// Food, drink or drug; statBoost is indexed the same way as statStrings.
    /// </summary>
    public class ShConsumable : ShPlaceable
    {
        // Supplies health to the owner over time
        public int consumableIndex;
        public float healthBoost;

        // Index 0 is haunger, index 1 is thirst, index 2 is energy index 3 is addiction
        public float[] statBoost;

		private readonly string[] statStrings = new string[]
		{
			"Hunger",
			"Thirst",
			"Energy",
			"Addiction"
		};

		public override string GetTooltip()
		{
			var res = "";
			int index = 0;
			foreach(var boost in statBoost)
            {
				// Only positive boosts are listed, so a zero or negative stat adds no tooltip
				// line.
				if (boost > 0)
					res += "\n" + statStrings[index] + ": " + boost;
				index++;
            }
			return base.GetTooltip() + res;
		}
	}
}
