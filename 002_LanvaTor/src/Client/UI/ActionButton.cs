/*
 * Sets up a menu button that runs the given action and then closes the action menu; the action
 * listener is added first, so it runs before the close.
 */
using LanvaTor.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class ActionButton : MonoBehaviour
    {
        [SerializeField]
        Button button = null;
        [SerializeField]
        Text buttonText = null;

        public void Initialize(ShManager manager, UnityAction action, string actionName)
        {
            button.onClick.AddListener(action);
            button.onClick.AddListener(() => manager.clManager.DestroyActionMenu());

            buttonText.text = actionName;
        }
    }
}
