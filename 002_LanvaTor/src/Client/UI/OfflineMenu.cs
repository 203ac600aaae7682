/*
 * Picks a map for offline play: the dropdown lists map file names without extension and preselects
 * the one matching the saved map setting.
 */
using LanvaTor.Managers;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class OfflineMenu : Menu
	{
		[SerializeField]private Dropdown mapsDropdown;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);
            
            // index tracks the option position, so it matches only if the dropdown starts with no
            // options.
            var index = 0;

            foreach(var path in manager.MapFileArray())
            {
                var file = Path.GetFileNameWithoutExtension(path);

                mapsDropdown.options.Add(new Dropdown.OptionData(file));

                if(file == manager.svManager.settings.map)
                {
                    mapsDropdown.value = index;
                }

                index++;
            }

            mapsDropdown.RefreshShownValue();
        }

        public void Go()
        {
            manager.svManager.settings.map = mapsDropdown.options[mapsDropdown.value].text;

            DestroyMenu();
            
            // Runs on the manager rather than on this menu, whose GameObject DestroyMenu has just
            // destroyed.
            manager.StartCoroutine(manager.clManager.ConnectOfflineModeDelay(manager.svManager.settings.map));
        }
    }
}
