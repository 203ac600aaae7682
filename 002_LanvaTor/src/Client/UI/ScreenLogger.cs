/*
 * Mirrors Unity log output on screen, right-aligned in a band across the top area. HandleLog
 * subscribes to Application.logMessageReceived in Awake and unsubscribes in OnDestroy. It queues
 * each message line with a ten-second lifetime. FixedUpdate drops expired lines from the front,
 * and OnGUI draws the rest with a colour picked by log type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    public class ScreenLogger : MonoBehaviour
    {
        [SerializeField] private int size;
        [SerializeField] private Vector2 margin;
        [SerializeField] private int fontSize;
        [SerializeField] private int padding;
        [SerializeField] private Color messageColor;
        [SerializeField] private Color warningColor;
        [SerializeField] private Color errorColor;

        /// <summary>
        /// Oldest line sits at the front; every line gets the same lifetime, so lines expire in
        /// queue order.
        /// </summary>
        private readonly Queue<LogMessage> queue = new Queue<LogMessage>();
        private GUIStyle style;

        private class LogMessage
        {
            public string message;
            public LogType type;

            private readonly float endTime;

            public LogMessage(string message, LogType type)
            {
                this.message = message;
                this.type = type;
                // Lifetime is fixed at 10 seconds of game time regardless of type.
                endTime = Time.time + 10;
            }

            public bool Expired()
            {
                return Time.time > endTime;
            }
        }

        private void Awake()
        {
            InitStyles();
            Application.logMessageReceived += HandleLog;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= HandleLog;
        }

        private void InitStyles()
        {
            style = new GUIStyle
            {
                alignment = TextAnchor.LowerRight,
                wordWrap = false,
                padding = new RectOffset(padding, padding, padding, padding),
                fontSize = fontSize,
                clipping = TextClipping.Overflow
            };
        }

        private void FixedUpdate()
        {
            // Only checks the front, which is enough because later entries were queued later and
            // expire later.
            while (queue.Count > 0 && queue.Peek().Expired())
            {
                queue.Dequeue();
            }
        }

        private void OnGUI()
        {
            // Area starts at the margin, spans screen width minus both side margins and is size
            // pixels tall.
            GUILayout.BeginArea(new Rect(margin.x, margin.y, Screen.width - margin.x * 2, size), style);

            foreach (var log in queue)
            {
                // The single shared style has its colour changed before each label, so each line
                // gets its own colour.
                switch (log.type)
                {
                    case LogType.Warning:
                        style.normal.textColor = warningColor;
                        break;
                    case LogType.Assert:
                    case LogType.Error:
                    case LogType.Exception:
                        style.normal.textColor = errorColor;
                        break;
                    default:
                        style.normal.textColor = messageColor;
                        break;
                }

                GUILayout.Label(log.message, style);
            }

            GUILayout.EndArea();
        }

        private void HandleLog(string message, string stackTrace, LogType type)
        {
            // Splits multi-line messages into separate entries; the stack trace is not shown.
            foreach (var line in message.Split('\n'))
            {
                queue.Enqueue(new LogMessage(line, type));
            }
        }

        /// <summary>
        /// Rebuilds the style so changed padding or font size take effect.
        /// </summary>
        public void InspectorGUIUpdated()
        {
            InitStyles();
        }
    }
}
