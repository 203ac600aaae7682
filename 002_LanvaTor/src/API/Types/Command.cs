/*
 * Wraps a delegate as a chat command. Invoke runs a fixed sequence of gates: a permission check,
 * the optional TestMethod, and argument parsing by the ArgumentParser built from the delegate's
 * parameters. Only when all three pass does it raise OnCommand and then call the delegate's method
 * on its original target. Any failed gate returns false and skips the method.
 */
using LanvaTor.Entities;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LanvaTor.API.Types
{
    public class Command
    {
        public delegate void OnCommandDelegate(ShPlayer player, object[] args);

        public OnCommandDelegate OnCommand;

        /// <summary>
        /// Finds the owning plugin by the simple name of the assembly that declares the method, and
        /// yields null when no plugin is registered under that name.
        /// </summary>
        private PluginData PluginData =>
            API.Instance.Plugins.TryGetValue(Method.DeclaringType.Assembly.GetName().Name, out var data) ? data : null;

        public MethodInfo Method { get; }
        public Func<ShPlayer, Command, bool> TestMethod { get; }
        public object Instance { get; }
        public string Name { get; }
        public List<string> Commands { get; set; } = new();
        public ArgumentParser Parser { get; }

        public Command(string name, List<string> commands, Delegate method, Func<ShPlayer, Command, bool> testMethod,
            bool lastArgSpaces = true)
        {
            Name = name;
            Commands = commands;
            TestMethod = testMethod;
            Method = method.Method;
            // Target is null for a static method, and MethodInfo.Invoke accepts a null instance
            // for static methods.
            Instance = method.Target;
            Parser = new ArgumentParser(Method?.GetParameters(), lastArgSpaces);
        }

        public bool Invoke(ShPlayer player, string[] args, string command)
        {
            // The permission node is the plugin's group namespace, a dot and the lowercased Name.
            // With no plugin data, the namespace part is empty, so a command named "Heal" checks
            // ".heal".
            if (!player.svPlayer.HasPermission(PluginData?.Plugin.GetPluginGroupNamespace() + "." + Name.ToLower()))
            {
                player.SendChatMessage("No Permission", true);
                return false;
            }

            // A null TestMethod gives null, which does not equal false, so a missing test lets the
            // command through.
            if (TestMethod?.Invoke(player, this) == false)
            {
                return false;
            }

            var parsedArgs = Parser.GetParsedArguments(player, args, command);

            // A null result means parsing failed, so neither OnCommand nor the method is run.
            if (parsedArgs == null)
            {
                return false;
            }

            // Subscribers see the parsed arguments before the command method itself runs.
            OnCommand?.Invoke(player, parsedArgs);
            Method.Invoke(Instance, parsedArgs);

            return true;
        }
    }
}
