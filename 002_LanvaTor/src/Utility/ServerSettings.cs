/*
 * Server configuration as nested serializable classes: Settings holds the general options and owns
 * one HttpSettings and one SteamSettings, each created with its field defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Utility
{
    [System.Serializable]
    public sealed class Settings
    {
        public string serverName = "Unconfigured Server";
        public uint players = 32;
        public bool whitelist;
        public bool eula;
        public string hostName = "";

        public string map = "Default";
        public bool debug;
        public float dayLength = 1440;
        public float difficulty = 0.5f;
        public bool cef = true;

        public string shortDescription;
        /// <summary>
        /// Neither tags nor shortDescription has an initializer, so both stay null unless set,
        /// while http and steam start non-null.
        /// </summary>
        public List<string> tags;

        public HttpSettings http = new HttpSettings();
        public SteamSettings steam = new SteamSettings();

        /// <summary>
        /// As a ushort, this port is limited to 0 to 65535; the HTTP port is a separate int field
        /// in HttpSettings.
        /// </summary>
        public ushort port = 5557;
        public bool allowFileWatchers = true;
    }

    [System.Serializable]
    public sealed class SteamSettings
    {
        public string webkey;
        public bool spoofID;
    }

    [System.Serializable]
    public sealed class HttpSettings
    {
        public bool https;
        public int port = 8080;
        public string internalHost = "*";
    }
}
