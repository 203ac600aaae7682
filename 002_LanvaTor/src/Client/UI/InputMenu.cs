/*
 * Closing any input menu also resets the client's typing state to None.
 */
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
	public class InputMenu : Menu {
        public override void DestroyMenu()
        {
            manager.clManager.typingState = TypingState.None;
            base.DestroyMenu();
        }
    }
}
