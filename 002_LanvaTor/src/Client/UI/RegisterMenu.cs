using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// Shown once the server accepted the client: register a new character (name and skin) or
    /// log in to the saved one. args[0] tells whether the server holds an account for this client.
    /// </summary>
    public class RegisterMenu : InputMenu
    {
        [SerializeField] private InputField usernameInput;
        [SerializeField] private Dropdown skinDropdown;
        [SerializeField] private Button loginButton;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);

            loginButton.interactable = (bool)args[0];
            usernameInput.text = PlayerPrefs.GetString(PrefsKey.usernameKey, string.Empty);
            foreach (var skin in manager.skinPrefabs)
            {
                skinDropdown.options.Add(new Dropdown.OptionData(skin.name));
            }
            skinDropdown.RefreshShownValue();
        }

        /// <summary>
        /// The name is kept for the next registration; the server checks its length.
        /// </summary>
        public void Register()
        {
            PlayerPrefs.SetString(PrefsKey.usernameKey, usernameInput.text);
            manager.clManager.Register(usernameInput.text, (byte)skinDropdown.value, new byte[0]);
        }

        public void Login()
        {
            manager.clManager.Login();
        }
    }
}
