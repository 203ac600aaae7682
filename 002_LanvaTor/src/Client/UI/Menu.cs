/*
 * Base for every client menu. Initialize stores the manager, and DestroyMenu hides the cursor,
 * clears clManager.currentMenu and destroys the object. CloseMenu defaults to DestroyMenu so
 * subclasses can add steps.
 */
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    public class Menu : MonoBehaviour
    {
        protected ShManager manager;

        public virtual void Initialize(ShManager manager, params object[] args)
        {
            this.manager = manager;
        }

        public virtual void DestroyMenu()
        {
            manager.clManager.ClientCursor = false;
            manager.clManager.currentMenu = null;
            Destroy(gameObject);
        }

        public virtual void CloseMenu()
        {
            DestroyMenu();
        }

        public void ShowMainMenu()
        {
            // Returns to the pause menu during a game, otherwise to the main menu.
            if (ShManager.gameStarted)
            {
                manager.clManager.ShowPauseMenu();
            }
            else
            {
                manager.clManager.ShowMainMenu();
            }
        }
    }
}
