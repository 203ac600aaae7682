/*
 * Property-only data classes describing a server for listing. ServerData holds the name, version,
 * address, capacity, difficulty and tags, plus map details and a ServerInfo with description,
 * asset bundles and plugins. Lists and nested objects start as empty instances rather than null,
 * so they can be read or appended to without a null check.
 */
using System.Collections.Generic;

namespace LanvaTor.Utility.Networking
{
    public class ServerData
    {
        public string Name { get; set; }
        public string ServerVersion { get; set; }
        public string Ip { get; set; }
        public ushort Port { get; set; }
        public bool Whitelisted { get; set; }
        public bool Official { get; set; }
        public int PlayerCount { get; set; }
        public uint MaxPlayers { get; set; }
        public float Difficulty { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public FileDetails Map { get; set; } = new FileDetails();
        public ServerInfo ServerInfo { get; set; } = new ServerInfo();
    }

    public class ServerInfo
    {
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public List<FileDetails> AssetBundles { get; set; } = new List<FileDetails>();
        public List<PluginDetails> Plugins { get; set; } = new List<PluginDetails>();
    }

    public class FileDetails
    {
        public FileDetails() { }

        /// <summary>
        /// Filesize is a long, so files past 2 GB fit without overflow.
        /// </summary>
        public FileDetails(string name, string hash, long fileSize)
        {
            Name = name;
            Hash = hash;
            Filesize = fileSize;
        }

        public string Name { get; set; }
        public string Hash { get; set; }
        public long Filesize { get; set; }
    }
}
