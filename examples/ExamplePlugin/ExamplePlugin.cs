// An example plugin: API.API creates its Plugin and each IScript; the script registers a command
// and an event handler.
using LanvaTor.API;
using LanvaTor.API.Types;
using LanvaTor.Entities;
using LanvaTor.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ExamplePlugin
{
    public class Example : Plugin
    {
        public Example()
        {
            // Commands of this plugin need the permission "example.<command name>" in groups.json.
            Info = new PluginInfo("ExamplePlugin", "example", new PluginAuthor("LanvaTor")) { Description = "Says hello to a player" };
        }
    }

    public class Hello : IScript
    {
        public Hello()
        {
            GameSourceHandler.Add(LanvaTor.API.Events.Manager.OnStarted, new Action<SvManager>(OnStarted));
            LanvaTor.API.API.Instance.Commands.Add(new Command("Hello", new List<string> { "hello" }, new Action<ShPlayer, ShPlayer, string>(OnHello), null));
        }

        private void OnStarted(SvManager svManager)
        {
            Debug.Log("[EXAMPLE] Started on " + Server.ServerName);
        }

        // "/hello <player> [words]": the player named (or by ID) gets the words, "hello" without them.
        private void OnHello(ShPlayer player, ShPlayer target, string text = "hello")
        {
            target.SendChatMessage($"{player.username} says {text}", true);
        }
    }
}
