/*
 * Copies client settings into form fields when opened. On Confirm it parses them back, applies
 * each to the manager, the camera or static client state, writes it to PlayerPrefs, saves, and
 * returns to the main menu. The resolution list holds two buttons per available screen resolution,
 * one for each value of the final ResolutionInfo flag. processToggles is matched by position with
 * MainCamera's processOptions, so the two arrays must stay in the same order.
 */
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Utility;
using LanvaTor.Managers;
using System;
using System.Collections;

namespace LanvaTor.Client.UI
{
    public class SettingsMenu : ListMenu
    {
        [SerializeField] private InputField xSensitivityField;
        [SerializeField] private InputField ySensitivityField;
        [SerializeField] private InputField masterVolumeField;
        [SerializeField] private InputField musicVolumeField;
        [SerializeField] private InputField voiceVolumeField;
        [SerializeField] private Toggle[] processToggles;
        [SerializeField] private Toggle consoleToggle;
        [SerializeField] private Dropdown languageDropdown;
        [SerializeField] private Dropdown shaderDropdown;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);

            xSensitivityField.text = manager.xSensitivity.ToStringSafe();
            ySensitivityField.text = manager.ySensitivity.ToStringSafe();
            masterVolumeField.text = manager.clManager.MasterVolume.ToStringSafe();
            musicVolumeField.text = manager.clManager.MusicVolume.ToStringSafe();
            voiceVolumeField.text = manager.clManager.VoiceVolume.ToStringSafe();
            // Toggle i shows option i, so the camera needs at least as many options as there are
            // toggles.
            for (int i = 0; i < processToggles.Length; i++)
            {
                processToggles[i].isOn = MainCamera.Instance.processOptions[i].model.enabled;
            }
            consoleToggle.isOn = ClManager.offlineConsole;

            // Options are appended to whatever the dropdown already holds; Confirm relies on
            // dropdown position i meaning manager.languages[i].
            foreach (var language in manager.languages)
            {
                languageDropdown.options.Add(new Dropdown.OptionData(language.code));
            }
            // Sets the selection from the current language's index field, which assumes that index
            // equals its position in manager.languages.
            languageDropdown.value = ShManager.language.index;

            shaderDropdown.value = ClManager.ShaderLevel;
        }

        public override void FillButtons(params object[] args)
        {
            foreach (var resolution in Screen.resolutions)
            {
                // Each resolution gives two buttons that differ only in the final boolean
                // argument.
                CreateButton(new ResolutionInfo(manager, contentPanel, resolution.width, resolution.height, resolution.refreshRate, true));
                CreateButton(new ResolutionInfo(manager, contentPanel, resolution.width, resolution.height, resolution.refreshRate, false));
            }
        }

        /// <summary>
        /// Refill runs on the frame after the coroutine starts, not on the frame that starts it.
        /// </summary>
        public IEnumerator DelayedRefill()
        {
            yield return null;
            Refill();
        }

        public void Confirm()
        {
            manager.xSensitivity = xSensitivityField.text.TryParseFloat();
            PlayerPrefs.SetFloat("SensitivityX", manager.xSensitivity);

            manager.ySensitivity = ySensitivityField.text.TryParseFloat();
            PlayerPrefs.SetFloat("SensitivityY", manager.ySensitivity);

            // Volumes are read back through clManager after assignment, so PlayerPrefs receives
            // whatever the property holds once its setter has run.
            manager.clManager.MasterVolume = masterVolumeField.text.TryParseFloat();
            PlayerPrefs.SetFloat("MasterVolume", manager.clManager.MasterVolume);

            manager.clManager.MusicVolume = musicVolumeField.text.TryParseFloat();
            PlayerPrefs.SetFloat("MusicVolume", manager.clManager.MusicVolume);

            manager.clManager.VoiceVolume = voiceVolumeField.text.TryParseFloat();
            PlayerPrefs.SetFloat("VoiceVolume", manager.clManager.VoiceVolume);

            for (int i = 0; i < processToggles.Length; i++)
            {
                MainCamera.Instance.processOptions[i].model.enabled = processToggles[i].isOn;
                // Each toggle is stored as 1 or 0 under its own option's key.
                PlayerPrefs.SetInt(MainCamera.Instance.processOptions[i].key, Convert.ToInt32(processToggles[i].isOn));
            }

            ClManager.offlineConsole = consoleToggle.isOn;
            PlayerPrefs.SetInt("OfflineConsole", ClManager.offlineConsole ? 1 : 0);

            // The dropdown position indexes manager.languages directly, but the stored value is
            // the language's own index field.
            ShManager.language = manager.languages[languageDropdown.value];
            PlayerPrefs.SetInt("Language", ShManager.language.index);

            ClManager.ShaderLevel = shaderDropdown.value;
            PlayerPrefs.SetInt("Shader", ClManager.ShaderLevel);

            // Writes all the keys set above to disk before the menu switches.
            PlayerPrefs.Save();

            ShowMainMenu();
        }
    }
}
