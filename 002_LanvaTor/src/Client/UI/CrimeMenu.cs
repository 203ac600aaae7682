/*
 * Lists a player's criminal offenses as buttons and shows the combined fine and jail time for all
 * of them. Initialize stores the player from args[0] before the base call, because
 * ListMenu.Initialize immediately calls FillButtons, which reads player. Refill can pass a crime
 * index so that only that offense's buttons are removed and recreated. An index of 0 means every
 * offense.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class CrimeMenu : ListMenu
	{
		[SerializeField]protected Text fineText;
	    [SerializeField]protected Text jailtimeText;
    
        [System.NonSerialized]public ShPlayer player;

        public override void ClearButtons(params object[] args)
        {
            // args[0] = Specific Offense

            byte index;
            if (args.Length > 0)
            {
                // args[0] must be a boxed byte; unboxing an int or any other type throws
                // InvalidCastException.
                index = (byte)args[0];
            }
            else
            {
                index = 0;
            }

            // Walks backwards so RemoveAt never shifts an entry that has not been visited yet.
            for (int i = buttonList.Count - 1; i >= 0; i--)
            {
                var button = buttonList[i];

                if (index != 0)
                {
                    var crimeButton = button as ClCrimeButton;
                    // When filtering, buttons that are not crime buttons, or that belong to
                    // another crime index, are kept.
                    if (crimeButton == false || crimeButton.crimeInfo.offense.crimeIndex != index)
                    {
                        continue;
                    }
                }

                Destroy(button.gameObject);
                buttonList.RemoveAt(i);
            }
        }

        public override void FillButtons(params object[] args)
        {
            // args[0] = Specific Offense

            byte index;
            if (args.Length > 0)
            {
                index = (byte)args[0];
            }
            else
            {
                index = 0;
            }

            foreach (var offense in player.offenses)
            {
                if (index == 0 || offense.crimeIndex == index)
                {
                    CreateButton(new CrimeInfo(manager, contentPanel, player, offense));
                }
            }

            // The totals cover every offense, not only the filtered index.
            int fine = 0;
            float jailtime = 0;

            foreach (var offense in player.offenses)
            {
                var crime = offense.GetCrime();
                fine += crime.fine;
                jailtime += crime.jailtime;
            }

            fineText.text = "$" + fine;

            // Only the Minutes and Seconds parts are passed, so 3725 seconds (1 h 2 min 5 s) is
            // shown with 2 and 5.
            var jail = System.TimeSpan.FromSeconds(jailtime);
            jailtimeText.text = string.Format(Util.timeFormat, jail.Minutes, jail.Seconds);
        }

        public override void Initialize(ShManager manager, params object[] args)
        {
            player = (ShPlayer)args[0];

            base.Initialize(manager, args);
        }
    }
}
