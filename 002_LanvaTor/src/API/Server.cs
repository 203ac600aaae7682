/*
 * A static facade over the server's world state. Every Environment getter reads the current value
 * from the SceneManager singleton, while every setter and Reset go through the stored SvManager by
 * calling its matching SvSet method instead of writing the field. ServerName and HasWhitelist read
 * the manager's settings. Nothing here works until SetSvManagerInstance has stored a manager,
 * since Manager starts out null.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.API
{
    public static class Server
    {
        public static class World
        {
            public static class Environment
            {
                public static void Reset()
                {
                    Server.Manager.SvSetDefaultEnvironment();
                }

                /// <summary>
                /// Reading and writing take different paths, so a value just set is read back from
                /// SceneManager only after SvSetDayFraction has changed it there.
                /// </summary>
                public static float DayFraction
                {
                    get => MonoBehaviourSingleton<SceneManager>.Instance.dayFraction;
                    set => Manager.SvSetDayFraction(value);
                }

                public static float WeatherFraction
                {
                    get => MonoBehaviourSingleton<SceneManager>.Instance.weatherFraction;
                    set => Manager.SvSetWeatherFraction(value);
                }

                public static Color SkyColor
                {
                    get => MonoBehaviourSingleton<SceneManager>.Instance.skyColor;
                    set => Manager.SvSetSkyColor(value);
                }

                public static Color CloudColor
                {
                    get => MonoBehaviourSingleton<SceneManager>.Instance.cloudColor;
                    set => Manager.SvSetCloudColor(value);
                }

                public static Color WaterColor
                {
                    get => MonoBehaviourSingleton<SceneManager>.Instance.waterColor;
                    set => Manager.SvSetWaterColor(value);
                }
            }
        }

        public static string ServerName => Manager.settings.serverName;
        public static bool HasWhitelist => Manager.settings.whitelist;

        /// <summary>
        /// The private setter leaves SetSvManagerInstance as the only way to assign it.
        /// </summary>
        internal static SvManager Manager { get; private set; }


        /// <summary>
        /// Must be called before any setter, Reset, ServerName or HasWhitelist is used, because
        /// each of them dereferences Manager.
        /// </summary>
        internal static void SetSvManagerInstance(SvManager instance)
        {
            Manager = instance;
        }
    }
}
