/*
 * Input menu aimed at the one player given in args[0], titled with that player's username.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class PlayerMenu : InputMenu
	{
        [SerializeField]private Text title;
        protected ShPlayer targetPlayer;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);

            // An argument that is not an ShPlayer gives null, and the next line then throws
            // NullReferenceException.
            targetPlayer = args[0] as ShPlayer;
            title.text = targetPlayer.username;
        }

        protected void Update()
        {
            // Closes the menu through CloseMenu once the target object has been destroyed.
            if (!targetPlayer)
            {
                CloseMenu();
            }
        }
    }
}
