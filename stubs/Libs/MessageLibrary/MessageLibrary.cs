// Stands in for MessageLibrary, the IPC of the CEF browser process (SharedArrayServer, InputCommServer,
// OutputCommServer and their events). No browser runs here: the channels are in-process and open on Connect;
// what the game sends is kept in OutputCommServer.Sent (pings aside); the page's messages are those queued with
// InputCommServer.Enqueue; no frame ever arrives. A new resolution is answered with REFRESH_TEXTURE, as the
// browser answers it once its frame buffer is remade.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MessageLibrary
{
    public enum GenericEventType
    {
        EVENT_CLIENT_EVENT
    }

    public enum ClientEventType
    {
        EXECUTE_LOCAL,
        RETURN_RESULT,
        EXECUTE_SERVER,
        ENABLE_CURSOR,
        DISABLE_CURSOR,
        REFRESH_TEXTURE
    }

    public enum KeyboardEventType
    {
        EVENT_KEYDOWN,
        EVENT_KEYUP,
        EVENT_CHAR
    }

    public enum MouseButton
    {
        BTN_LEFT,
        BTN_RIGHT,
        BTN_MIDDLE
    }

    public enum MouseEventType
    {
        EVENT_MOUSEDOWN,
        EVENT_MOUSEUP,
        EVENT_MOUSEMOVE,
        EVENT_MOUSEWHEEL
    }

    public class EventPacket
    {
        public GenericEventType eventType;
        public object eventObject;
    }

    public class ClientEvent
    {
        public ClientEventType eventType;
        public string arg1;
        // the event's JSON arguments, sent to the server with arg1 as the event name
        public string arg2;
    }

    public class MouseEvent
    {
        public MouseEventType eventType;
        public MouseButton button;
        public int x;
        public int y;
        public int delta;
    }

    /// <summary>
    /// The browser's frames, shared memory named after the browser process.
    /// </summary>
    public class SharedArrayServer : IDisposable
    {
        bool open;

        public SharedArrayServer(string name)
        {
        }

        public bool Connect()
        {
            open = true;
            return true;
        }

        public bool IsOpen() => open;

        /// <summary>
        /// The next frame, or null: no browser draws here.
        /// </summary>
        public byte[] ReadNext() => null;

        public void Dispose()
        {
            open = false;
        }
    }

    /// <summary>
    /// Messages from the page.
    /// </summary>
    public class InputCommServer : IDisposable
    {
        // by browser process name, so that its OutputCommServer can answer
        static readonly ConcurrentDictionary<string, ConcurrentQueue<EventPacket>> inboxes = new ConcurrentDictionary<string, ConcurrentQueue<EventPacket>>();
        readonly ConcurrentQueue<EventPacket> inbox;
        bool open;

        public InputCommServer(string name)
        {
            inbox = Inbox(name);
        }

        internal static ConcurrentQueue<EventPacket> Inbox(string name) => inboxes.GetOrAdd(name, _ => new ConcurrentQueue<EventPacket>());

        public bool Connect()
        {
            open = true;
            return true;
        }

        public bool IsOpen() => open;

        /// <summary>
        /// Not in the library: queues a message as the page would send it.
        /// </summary>
        public void Enqueue(EventPacket packet)
        {
            inbox.Enqueue(packet);
        }

        public EventPacket GetMessage() => open && inbox.TryDequeue(out var packet) ? packet : null;

        public void Dispose()
        {
            open = false;
        }
    }

    /// <summary>
    /// Commands to the browser.
    /// </summary>
    public class OutputCommServer : IDisposable
    {
        readonly string name;
        bool open;

        public OutputCommServer(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Not in the library: what the browser was sent, one line each ("navigate URL", "js CODE", ...).
        /// </summary>
        public List<string> Sent { get; } = new List<string>();

        public bool Connect()
        {
            open = true;
            return true;
        }

        public bool IsOpen() => open;

        public void SendPing()
        {
            // no browser to keep alive
        }

        public void SendNavigateEvent(string url) => Sent.Add("navigate " + url);
        public void SendExecuteJSEvent(string js) => Sent.Add("js " + js);
        public void SendEvalReturnEvent(string json) => Sent.Add("return " + json);
        public void SendKeyboardEvent(int key, KeyboardEventType type) => Sent.Add($"key {key} {type}");
        public void SendMouseEvent(MouseEvent msg) => Sent.Add($"mouse {msg.eventType} {msg.button} {msg.x} {msg.y} {msg.delta}");
        public void SendShutdownEvent() => Sent.Add("shutdown");

        public void SendResolutionEvent(int width, int height)
        {
            Sent.Add($"resolution {width} {height}");
            InputCommServer.Inbox(name).Enqueue(new EventPacket
            {
                eventType = GenericEventType.EVENT_CLIENT_EVENT,
                eventObject = new ClientEvent { eventType = ClientEventType.REFRESH_TEXTURE }
            });
        }

        public void Dispose()
        {
            open = false;
        }
    }
}
