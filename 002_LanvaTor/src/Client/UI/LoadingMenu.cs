/*
 * Shows load progress by scaling the bar's width by the loaded fraction, so 0.25 gives a
 * quarter-wide bar. Exit reloads the game.
 */
using UnityEngine;

namespace LanvaTor.Client.UI
{
	public class LoadingMenu : Menu
	{
        [SerializeField]private RectTransform bar;

        public void Refresh()
        {
            float p = manager.clManager.LoadedFraction();
            bar.localScale = new Vector3(p, 1, 1);
        }

        public void Exit()
        {
            manager.clManager.ReloadGame();
        }
    }
}
