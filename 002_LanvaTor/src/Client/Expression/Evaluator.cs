/*
 * Compiles and runs C# script text on the client. Each expression continues a base script whose
 * globals are a single GlobalTypes instance holding manager and player references. New text is
 * first checked by SemanticValidator. Refused text is cached as null so a repeat is rejected
 * without recompiling, and accepted scripts are cached so reruns skip compilation. EvalSafe turns
 * exceptions into a dictionary, and Destroy cancels running scripts and releases the loader.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.Scripting.Hosting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Threading;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.PostProcessing;

namespace LanvaTor.Client.Expression
{
    public class Evaluator
    {
        Script Base { get; set; }
        ScriptOptions ScriptOptions { get; set; }

        GlobalTypes Globals { get; } = new GlobalTypes();
        Dictionary<string, Script> Cache { get; } = new Dictionary<string, Script>();
        InteractiveAssemblyLoader Loader { get; } = new InteractiveAssemblyLoader();
        SemanticValidator SemanticValidator { get; } = new SemanticValidator();
        CancellationTokenSource CancelTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// Scripts can only bind to types in these assemblies. An invocation or member access that
        /// does not resolve has no symbol, so the validator refuses it.
        /// </summary>
        Assembly[] ReferenceAssemblies { get; } = new[]
        {
            typeof(NavMeshLink).Assembly,
            typeof(PostProcessingBehaviour).Assembly,
            typeof(ShManager).Assembly,
            typeof(IEnumerable<>).Assembly,
            typeof(System.Linq.Enumerable).Assembly,
            typeof(Steamworks.SteamAPI).Assembly,
            typeof(Vector3).Assembly,
            typeof(Newtonsoft.Json.JsonConvert).Assembly,
            typeof(System.Timers.Timer).Assembly,
        };

        internal Evaluator(ShManager manager)
        {
            Globals.manager = manager;
            Globals.clManager = manager.clManager;

            // The imports only decide which names resolve without qualification; what may actually
            // be called is decided by SemanticValidator.
            ScriptOptions = ScriptOptions.Default.WithReferences(ReferenceAssemblies)
            .WithImports(
                "UnityEngine",
                "UnityEngine.UI",
                "UnityEngine.AI",
                "System",
                "System.Timers",
                "System.Linq",
                "System.Text",
                "System.Collections",
                "System.Collections.Generic",
                "LanvaTor.Required",
                "LanvaTor.Client.Buttons",
                "LanvaTor.Client.DiscordSDK",
                "LanvaTor.Client.Opus",
                "LanvaTor.Client.UI",
                "LanvaTor.Collections",
                "LanvaTor.Entities",
                "LanvaTor.GameConsole",
                "LanvaTor.Managers",
                "LanvaTor.Prefabs",
                "LanvaTor.Properties",
                "LanvaTor.Steam",
                "LanvaTor.Utility",
                "LanvaTor.Utility.AI",
                "LanvaTor.Utility.Callbacks",
                "LanvaTor.Utility.Jobs",
                "LanvaTor.Utility.Missions",
                "LanvaTor.Utility.Networking",
                "LanvaTor.Utility.Parameters",
                "LanvaTor.Utility.ResourceDB",
                "LanvaTor.Utility.Votes",
                "Newtonsoft");

            // Running a trivial script once creates the base that every expression continues, so
            // all of them share these globals and imports. .Result blocks the constructor until
            // that first run completes.
            Base = CSharpScript.Create("return;", ScriptOptions, typeof(GlobalTypes), Loader).RunAsync(Globals, CancelTokenSource.Token).Result.Script;
        }
        public object EvalSafe(string expression)
        {
            try
            {
                return Eval(expression);
            }
            catch (Exception e)
            {
                Log(e);
                // Instead of throwing, the error is returned as a dictionary marked by the
                // __exception key, carrying the message and stack trace.
                return new Dictionary<string, object>()
                {
                    { "__exception", true },
                    { "message", e.Message },
                    { "stack", e.StackTrace }
                };
            }
        }
        private void Log(Exception e)
        {
            Debug.LogError($"[Evaluator] [Error] {e}");
        }
        public object Eval(string expression)
        {
            // Keys are the exact expression text, so a change in whitespace compiles afresh. A
            // null entry marks text the validator refused.
            if (Cache.TryGetValue(expression, out Script cached))
            {
                if (cached == null)
                {
                    throw new SecurityException(expression);
                }

                // A cached script is run again rather than reusing an old result, so its side
                // effects repeat. .Result blocks the caller until the run completes.
                return cached.RunAsync(Globals, CancelTokenSource.Token).Result.ReturnValue;
            }

            Script continued = Base.ContinueWith(expression);
            // Validation inspects the compilation before any of the expression's code executes.
            if (!SemanticValidator.Validate(continued))
            {
                Cache[expression] = null;
                throw new SecurityException(expression);
            }

            ScriptState state = null;
            try
            {
                state = continued.RunAsync(Globals, CancelTokenSource.Token).Result;
            }
            catch (Exception)
            {
                // It passed the validator: kept, so that a later run is not refused as blacklisted.
                Cache[expression] = continued;
                throw;
            }

            Cache[expression] = state.Script;
            return state.ReturnValue;
        }
        public void SetPlayerVariables(ShPlayer player)
        {
            Globals.player = player;
            Globals.clPlayer = player.clPlayer;
        }

        public void Destroy()
        {
            // Once the source is disposed, later Eval calls cannot obtain its token, so Destroy
            // must be the last call on this instance.
            CancelTokenSource.Cancel();
            CancelTokenSource.Dispose();
            Loader.Dispose();
        }
    }
}
