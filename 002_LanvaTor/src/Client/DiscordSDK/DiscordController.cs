/*
 * Keeps a Discord rich-presence activity in step with the game for the lifetime of the app. Awake
 * creates the SDK client, sets a menu presence, re-sets it on every scene load, and starts a
 * coroutine that pumps SDK callbacks once per frame. JoinGame and SetUsername publish in-game
 * states. JoinGame remembers the state text that SetUsername later reuses. Every presence update
 * is skipped while the client is null, which is the case when creation failed or the callback loop
 * stopped.
 */
using LanvaTor.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LanvaTor.Client.DiscordSDK
{
    public class DiscordController : MonoBehaviourSingleton<DiscordController>
    {
        private global::Discord.Discord discord;
        private global::Discord.ActivityManager activityManager;

        // Gets this from https://discord.com/developers/applications
        private const long applicationID = 0;

        /// <summary>
        /// Keeps this singleton alive across scene loads, so the presence and the callback
        /// coroutine survive.
        /// </summary>
        protected override bool DontDestroy { get { return true; } }

        /// <summary>
        /// Set only by JoinGame, so SetUsername called before it sends a null state.
        /// </summary>
        private string stateText;

        public void JoinGame(string stateText)
        {
            this.stateText = stateText;
            UpdatePresence("Starting Game", stateText);
        }

        public void SetUsername(string username)
        {
            UpdatePresence("Playing as " + username, stateText);
        }

        private void MenuPresence()
        {
            string details;
            // Build index 0 is reported as the main menu and every other scene as the world
            // builder. Since this runs on every scene load, that stays until JoinGame or
            // SetUsername replaces it.
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                details = "In Main Menu";
            }
            else
            {
                details = "In World Builder";
            }
            UpdatePresence(details, "");
        }

        private void UpdatePresence(string details, string state)
        {
            if (this.discord != null)
            {
                var activity = new global::Discord.Activity
                {
                    State = state,
                    Details = details,
                    Timestamps =
                    {
                        Start = this.Now()
                    },
                    Assets =
                    {
                        LargeImage = "logo_white",
                        LargeText = "In Game",
                    },
                    Instance = true
                };

                // The result arrives in a callback, which is delivered during a later RunCallbacks
                // pump.
                activityManager.UpdateActivity(activity, (res) =>
                {
                    if (res == global::Discord.Result.Ok)
                    {
                        Debug.Log("[DRP] Updated presence: " + details);
                    }
                    else
                    {
                        Debug.LogError("[DRP] Update presense error: " + res);
                    }
                });
            }
        }

        private long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private IEnumerator RunCallbacks()
        {
            while (this.discord != null)
            {
                try
                {
                    this.discord.RunCallbacks();
                }
                catch (Exception)
                {
                    // Errors shouldn't happen, but in case they do this will stop the infinite loop..
                    this.discord.Dispose();
                    this.discord = null;
                }

                yield return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            try
            {
                this.discord = new global::Discord.Discord(applicationID, (ulong)global::Discord.CreateFlags.NoRequireDiscord);
            }
            catch (Exception)
            {
                // If construction throws, discord stays null, and the scene hook, menu presence
                // and coroutine are never set up.
                this.discord = null;
                Debug.Log("[DRP] Discord not loaded in");
                return;
            }

            this.activityManager = this.discord.GetActivityManager();

            SceneManager.sceneLoaded += OnSceneLoaded;
            MenuPresence();

            StartCoroutine(RunCallbacks());
        }

        private void OnDestroy()
        {
            // Disposal is skipped when creation failed or the callback loop has already disposed
            // the client.
            if (this.discord != null)
                this.discord.Dispose();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            MenuPresence();
        }
    }
}
