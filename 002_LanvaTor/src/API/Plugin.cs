using LanvaTor.API.Types;
using System.Collections.Generic;

namespace LanvaTor.API
{
    public abstract class Plugin
    {
        public CustomData CustomData { get; set; } = new CustomData();

        protected Plugin() { }

        /// <summary>
        /// Info has no default and stays null until set, which is why the getters below use ?.
        /// </summary>
        public PluginInfo Info { get; set; }

        /// <summary>
        /// A null safe method that returns your plugin's name.
        /// </summary>
        /// <returns>Your plugin's name or null.</returns>
        public string GetPluginName()
        {
            return Info?.Name;
        }

        /// <summary>
        /// A null safe method that returns your plugin's target
        /// LanvaTor version.
        /// </summary>
        public string GetPluginTargetVersion()
        {
            return Info?.TargetVersion;
        }

        /// <summary>
        /// A null safe method that returns your plugin's description.
        /// </summary>
        /// <returns>Your plugin's description or null.</returns>
        public string GetPluginDescription()
        {
            return Info?.Description;
        }

        /// <summary>
        /// A null safe method that returns your plugin's group namespace 
        /// </summary>
        public string GetPluginGroupNamespace()
        {
            return Info?.GroupNamespace;
        }

        /// <summary>
        /// A null safe method that returns your plugin's authors.
        /// </summary>
        /// <returns>You plugin's authors or null.</returns>
        public List<PluginAuthor> GetPluginAuthors()
        {
            return Info?.Authors;
        }
    }

    public class PluginAuthor
    {
        public PluginAuthor(string name, string function = "Developer")
        {
            Name = name;
            Function = function;
        }

        public string Name { get; set; }

        public string Function { get; set; }

        public override string ToString()
        {
            // With the default function this gives "Name: Developer".
            return $"{Name}: {Function}";
        }
    }

    internal class PluginData
    {
        public PluginData(Plugin plugin, List<IScript> scripts)
        {
            Plugin = plugin;
            Scripts = scripts;
        }

        public Plugin Plugin { get; }

        public List<IScript> Scripts { get; }
    }

    public class PluginInfo
    {
        public PluginInfo(string name, string groupNamespace)
        {
            Name = name;
            GroupNamespace = groupNamespace;
        }

        public PluginInfo(string name, string groupNamespace, PluginAuthor author) : this(name, groupNamespace)
        {
            // A null author leaves Authors as the empty list from its initializer.
            if (author == null) return;

            Authors.Add(author);
        }

        public PluginInfo(string name, string groupNamespace, List<PluginAuthor> authors) : this(name, groupNamespace)
        {
            // Null or empty input keeps the fresh empty list, so these constructors never leave
            // Authors null.
            if (authors == null || authors.Count == 0) return;

            // The caller's list is kept by reference, so later changes to it show up here.
            Authors = authors;
        }

        public string Name { get; }

        public string GroupNamespace { get; }

        public string TargetVersion { get; set; }

        public string Description { get; set; }

        public string Website { get; set; }

        public string Git { get; set; }

        public List<PluginAuthor> Authors { get; set; } = new List<PluginAuthor>();

        public override string ToString()
        {
            // Without a name there is nothing to show, so null is returned rather than an empty
            // string.
            if (Name == null) return null;

            // Name "Foo" with Description "Bar" gives "Foo: Bar"; with no description, just "Foo".
            return Name + (Description != null ? $": {Description}" : "");
        }
    }

    public static class Plugins
    {
        public static bool HasPluginLoaded(string name)
        {
            return API.Instance.Plugins.ContainsKey(name);
        }

        public static PluginInfo GetPluginInfo(string name)
        {
            return GetPlugin(name)?.Info;
        }

        public static Plugin GetPlugin(string name)
        {
            // Returns null when no plugin is loaded under that name.
            return API.Instance.Plugins.TryGetValue(name, out var plugin) ? plugin.Plugin : null;
        }

        public static int GetPluginCount()
        {
            return API.Instance.Plugins.Count;
        }
    }
}
