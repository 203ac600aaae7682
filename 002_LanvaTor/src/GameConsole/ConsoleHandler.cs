/*
 * Attaches the process to its parent's Windows console, or creates a console, and uses it as a
 * live server terminal. Unity log messages are printed in colours chosen by log type. Keys typed
 * in the console build an input line that is redrawn below the log output. Update polls one key
 * per frame, and Enter sends the line to OnInput, which passes it to GameSourceHandler and handles
 * save and exit through SvManager. LastLineIsInput records whether the bottom row holds the echoed
 * input, so ClearLine can erase it before other text is written.
 */
using LanvaTor.API;
using Events = LanvaTor.API.Events;
using LanvaTor.Managers;
using LanvaTor.Utility;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace LanvaTor.GameConsole
{
    public class ConsoleHandler : MonoBehaviourSingleton<ConsoleHandler>
    {
        /// <summary>
        /// Passing this value to AttachConsole attaches to the console of the parent process, such
        /// as the shell that launched the program.
        /// </summary>
        private const uint ATTACH_PARENT_PROCESS = 0xFFFFFFFF;
        /// <summary>
        /// Win32 identifier for the standard output handle, used in Awake to rebuild Console.Out.
        /// </summary>
        private const int STD_OUTPUT_HANDLE = -11;

        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);
        [DllImport("kernel32.dll", EntryPoint = "AllocConsole", SetLastError = true)]
        private static extern bool AllocConsole();
        [DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
        private static extern bool FreeConsole();

        [DllImport("kernel32.dll", EntryPoint = "GetStdHandle", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr GetStdHandle(int nStdHandle);
        [DllImport("kernel32.dll", EntryPoint = "SetConsoleTitle")]
        static extern bool SetConsoleTitle(string lpConsoleTitle);

        /// <summary>
        /// Read only in Awake, so changes made after Awake do not reach the window title.
        /// </summary>
        public static string Title { get; set; } = "Console";

        /// <summary>
        /// OnInput does nothing unless SvManager converts to true, so commands are ignored until it
        /// is assigned.
        /// </summary>
        public static SvManager SvManager { get; set; }
        public static ClManager ClManager { get; set; }
        protected override bool DontDestroy => true;

        private string InputString { get; set; } = "";
        /// <summary>
        /// True while the bottom written row is the echoed input, so the next ClearLine moves up
        /// one row to erase it.
        /// </summary>
        private bool LastLineIsInput { get; set; }

        public void ClearLine()
        {
            // WriteLine left the cursor below the input echo, so it first steps back onto that
            // row.
            if (LastLineIsInput) Console.CursorTop--;
            Console.CursorLeft = 0;
            // Writing a full row of spaces leaves the cursor at the start of the next row, so
            // stepping back up returns it to the cleared row.
            Console.Write(new string(' ', Console.BufferWidth));
            Console.CursorTop--;
        }

        public void WriteInputString()
        {
            ClearLine();

            // An empty input line is not redrawn, leaving the row blank for the next message.
            if (InputString.Length > 0)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine(InputString);
                LastLineIsInput = true;
            }
            else
            {
                LastLineIsInput = false;
            }
        }

        public void WriteMessage(string message, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(message);
            // A plain message ends the input echo, so ClearLine will not climb above it.
            LastLineIsInput = false;
        }

        private void OnBackspace()
        {
            if (InputString.Length != 0)
            {
                // Drops the last character; when nothing has been typed, the key is ignored.
                InputString = InputString.Substring(0, InputString.Length - 1);
                WriteInputString();
            }
        }

        private void OnEscape()
        {
            if (InputString.Length != 0)
            {
                // Clears the input without running it, but keeps what was typed visible as a grey
                // line in the log.
                string tempInputString = InputString;
                InputString = "";
                WriteInputString();
                WriteMessage(tempInputString, ConsoleColor.Gray);
            }
        }

        private void OnEnter()
        {
            if (InputString.Length != 0)
            {
                // The input is cleared and echoed with a "> " prefix before OnInput runs, so any
                // log output from the command appears after the echo.
                string tempInputString = InputString;
                InputString = "";
                WriteInputString();
                WriteMessage("> " + tempInputString, ConsoleColor.Green);
                OnInput(tempInputString);
            }
        }

        private void Update()
        {
            // Keys can only be read from a console; .NET throws where input is redirected.
            if (!Console.IsInputRedirected && Console.KeyAvailable)
            {
                // Not echoed: the input line is drawn by WriteInputString.
                var pressedKey = Console.ReadKey(true);

                if (pressedKey.Key == ConsoleKey.Enter)
                {
                    OnEnter();
                    return;
                }
                else if (pressedKey.Key == ConsoleKey.Backspace)
                {
                    OnBackspace();
                    return;
                }
                else if (pressedKey.Key == ConsoleKey.Escape)
                {
                    OnEscape();
                    return;
                }

                // Keys with no character, such as arrows, report KeyChar 0 and are skipped.
                if (pressedKey.KeyChar != 0)
                {
                    InputString += pressedKey.KeyChar.ToString();
                    WriteInputString();
                }
            }
        }

        private void OnInput(string cmd)
        {
            if (SvManager)
            {
                // Every command goes to the event first, including save and exit, before the
                // built-in handling below.
                GameSourceHandler.Call(Events.General.OnConsoleInput, cmd);
                if (cmd == "save")
                {
                    Debug.Log("Saving game..");
                    SvManager.SaveAll();
                }
                else if (cmd == "exit")
                {
                    Debug.Log("Exiting..");
                    SvManager.SaveAll();
                    // exit runs the same SaveAll as save before calling ForceQuit(0).
                    SvManager.ForceQuit(0);
                }
            }
        }

        /// <summary>
        /// Registered through logMessageReceivedThreaded, so it can run off the main thread. It
        /// erases the input echo, prints the message, then redraws the input. Exception and Assert
        /// types fall through to white.
        /// </summary>
        private void OnLogMessage(string message, string stackTrace, LogType type)
        {
            ClearLine();

            switch (type)
            {
                case LogType.Error:
                    WriteMessage(message, ConsoleColor.Red);
                    break;

                case LogType.Warning:
                    WriteMessage(message, ConsoleColor.Yellow);
                    break;

                default:
                    WriteMessage(message, ConsoleColor.White);
                    break;
            }

            WriteInputString();
        }

        protected override void Awake()
        {
            base.Awake();

            // AllocConsole is tried only when attaching to the parent's console fails, because ||
            // short-circuits.
            if (AttachConsole(ATTACH_PARENT_PROCESS) || AllocConsole())
            {
                Debug.Log("[CON] Console allocated");

                // The handler is added only when a console was obtained, while OnDestroy removes
                // it in every case.
                Application.logMessageReceivedThreaded += OnLogMessage; // register log event handler
                SetConsoleTitle(Title);
                Console.CursorVisible = false;

                try
                {
                    // redirect console output manually for mono
                    Console.SetOut(new StreamWriter(new FileStream(new SafeFileHandle(GetStdHandle(STD_OUTPUT_HANDLE), true), FileAccess.Write), Encoding.UTF8) { AutoFlush = true });
                }
                catch (Exception e)
                {
                    Debug.LogError("[CON] Couldn't redirect console output: " + e.Message);
                }
            }
        }

        private void OnDestroy()
        {
            Application.logMessageReceivedThreaded -= OnLogMessage;
            // FreeConsole is called even when Awake obtained no console.
            FreeConsole();
        }
    }
}
