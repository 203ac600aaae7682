/*
 * Loads plugin assemblies from a folder, creates each one's Plugin and script classes, and sends
 * chat commands to the Command objects that scripts register. The constructor must run first. It
 * sets the static Instance, passes the server manager on and loads the DLLs in ordinal file-name
 * order. RegisterPlugins then walks them in that same order and raises OnAPIReady once at the end.
 * The static constructor subscribes OnCommand before any instance exists, and OnCommand reaches
 * the command list through Instance. A failure while loading or registering one assembly is logged
 * and skips only that assembly.
 */
using LanvaTor.API.Types;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LanvaTor.API
{
    /// <summary>
    /// Plugin host. The constructor loads every Plugins/*.dll; RegisterPlugins creates each
    /// assembly's Plugin and scripts. Plugins are keyed by assembly name.
    /// </summary>
    public class API
    {
        /// <summary>
        /// A chat line starting with this runs a command.
        /// </summary>
        public const string commandPrefix = "/";

        /// <summary>
        /// Set by the constructor; OnCommand reads the command list through it, so an API must have
        /// been constructed before any command arrives.
        /// </summary>
        public static API Instance { get; private set; }

        /// <summary>
        /// Keyed by the assembly's simple name; a later assembly with the same name overwrites the
        /// earlier entry through the indexer.
        /// </summary>
        internal Dictionary<string, PluginData> Plugins { get; } = new Dictionary<string, PluginData>();

        /// <summary>
        /// Commands that scripts add; Events.Player.OnCommand runs the one a chat line names.
        /// </summary>
        public List<Command> Commands { get; } = new List<Command>();

        /// <summary>
        /// Filled by the constructor and read by RegisterPlugins; files that failed to load are not
        /// in it.
        /// </summary>
        private readonly List<Assembly> assemblies = new List<Assembly>();

        /// <summary>
        /// Runs once, before the first use of the type; the handler is static, so one subscription
        /// serves whichever instance is current.
        /// </summary>
        static API()
        {
            GameSourceHandler.Add(Events.Player.OnCommand, new Action<ShPlayer, string>(OnCommand));
        }

        public API(string pluginsPath, SvManager svManager)
        {
            Instance = this;
            // Scripts may use API.Server while they are created.
            Server.SetSvManagerInstance(svManager);

            // CreateDirectory does nothing when the folder exists, so a missing folder gives zero
            // plugins instead of an exception from GetFiles.
            Directory.CreateDirectory(pluginsPath);
            // Ordinal sorting gives the same load and registration order everywhere; for example
            // "B.dll" comes before "a.dll" because uppercase letters sort first.
            foreach (var file in Directory.GetFiles(pluginsPath, Paths.wildcard + Paths.pluginExtension).OrderBy(x => x, StringComparer.Ordinal))
            {
                try
                {
                    // Each file is loaded in its own try, so one bad DLL does not stop the others.
                    assemblies.Add(Assembly.LoadFrom(file));
                }
                catch (Exception e)
                {
                    Debug.LogError($"[API] Cannot load {Path.GetFileName(file)}: {e.Message}");
                }
            }
        }

        public void RegisterPlugins()
        {
            foreach (var assembly in assemblies)
            {
                var name = assembly.GetName().Name;
                try
                {
                    // If a type cannot load, GetTypes throws and the catch below skips the whole
                    // assembly.
                    var types = assembly.GetTypes().Where(x => x.IsClass && !x.IsAbstract).ToList();
                    // Only the first concrete Plugin subclass is used; any others in the assembly
                    // are never created.
                    var pluginType = types.FirstOrDefault(x => typeof(Plugin).IsAssignableFrom(x));
                    if (pluginType == null)
                    {
                        Debug.LogWarning($"[API] {name} has no Plugin class, skipped");
                        continue;
                    }

                    // The plugin is registered before its scripts exist, so they can look it up.
                    var scripts = new List<IScript>();
                    // Needs a public parameterless constructor; an exception thrown inside it
                    // arrives wrapped in TargetInvocationException, which the catch unwraps for
                    // the log.
                    var plugin = (Plugin)Activator.CreateInstance(pluginType);
                    Plugins[name] = new PluginData(plugin, scripts);
                    // Every concrete class implementing IScript gets one instance, in the order
                    // GetTypes returns them.
                    foreach (var scriptType in types.Where(x => typeof(IScript).IsAssignableFrom(x)))
                    {
                        scripts.Add((IScript)Activator.CreateInstance(scriptType));
                    }

                    // Falls back to the assembly name when Info is null.
                    Debug.Log($"[API] Registered {plugin.Info?.ToString() ?? name} ({scripts.Count} scripts)");
                }
                catch (Exception e)
                {
                    // Drops the entry added above, so an assembly whose script constructor threw
                    // is not left half registered.
                    Plugins.Remove(name);
                    Debug.LogError($"[API] Cannot register {name}: {(e is TargetInvocationException ? e.InnerException : e)}");
                }
            }

            // Raised once after every assembly has been tried, even when none registered.
            GameSourceHandler.Call(Events.General.OnAPIReady);
        }

        private static void OnCommand(ShPlayer player, string message)
        {
            // The prefix is optional here: "/give a" and "give a" both give the words ["give",
            // "a"].
            var text = message.StartsWith(commandPrefix) ? message.Substring(commandPrefix.Length) : message;
            // RemoveEmptyEntries collapses repeated spaces; a message that is only the prefix or
            // spaces gives no words and is ignored.
            var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            var name = words[0];
            // Any alias matches, ignoring case; if two commands share an alias, the one added
            // first wins.
            var command = Instance.Commands.FirstOrDefault(x => x.Commands.Any(y => string.Equals(y, name, StringComparison.OrdinalIgnoreCase)));
            if (command == null)
            {
                player.SendChatMessage("Unknown command: " + name, true);
                return;
            }

            // Only TargetInvocationException is caught, and its inner exception is logged; other
            // exception types propagate to whoever raised OnCommand.
            try
            {
                // The remaining words become the arguments, and the alias as typed is passed
                // along.
                command.Invoke(player, words.Skip(1).ToArray(), name);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
