/*
 * Key strings for saved player settings, used for lookup. Changing a string stops lookups matching
 * values stored under the old one. Sensitivity is stored per axis under separate X and Y keys.
 */
namespace LanvaTor.Utility
{
    public static class PrefsKey
    {
        public const string usernameKey = "Username";
        public const string xSensitivityKey = "SensitivityX";
        public const string ySensitivityKey = "SensitivityY";
        public const string masterVolumeKey = "MasterVolume";
        public const string musicVolumeKey = "MusicVolume";
        public const string voiceVolumeKey = "VoiceVolume";
        public const string offlineConsoleKey = "OfflineConsole";
        public const string languageKey = "Language";
        public const string shaderKey = "Shader";
        public const string dontAskKey = "DontAsk";
    }
}
