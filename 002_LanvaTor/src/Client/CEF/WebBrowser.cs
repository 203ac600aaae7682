/*
 * Starts an external browser process and talks to it through a shared frame buffer and two message
 * channels, all keyed by that process's id. Awake launches the process, builds a full-screen
 * overlay image and starts InitPlugin. InitPlugin waits for the input channel and then the output
 * channel, sends the screen size, then pings once a second. Each Update copies the newest frame
 * into the texture, forwards keys and mouse input, and handles script, server, cursor and texture
 * events that the browser sends back. When the screen size changes, the texture is rebuilt and the
 * shared buffer dropped; it is reconnected when the browser sends REFRESH_TEXTURE.
 */
using MessageLibrary;
using LanvaTor.Managers;
using LanvaTor.Utility;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using ENet;
using Unity.Collections;

namespace LanvaTor.Client.CEF
{
    public class WebBrowser : MonoBehaviourSingleton<WebBrowser>, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Backing field for BrowserCursor; the setter also changes the system cursor.
        /// </summary>
        bool _browserCursor;
        /// <summary>
        /// True shows and frees the cursor. False hides and locks it only when there is no client
        /// manager or the client does not want its own cursor, so the browser cannot hide a cursor
        /// the game still needs.
        /// </summary>
        public bool BrowserCursor
        {
            get
            {
                return _browserCursor;
            }
            set
            {
                _browserCursor = value;
                if (_browserCursor)
                {
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }
                else
                {
                    if (!clManager || !clManager.ClientCursor)
                    {
                        Cursor.visible = false;
                        Cursor.lockState = CursorLockMode.Locked;
                    }
                }
            }
        }

        /// <summary>
        /// Last resolution sent to the browser. It starts at 0 so the first AdjustResolution after
        /// connecting always sends a size.
        /// </summary>
        int width;
        int height;

        ClManager clManager;

        /// <summary>
        /// Last mouse position sent, so move events go out only when the position changes.
        /// </summary>
        int lastPosX;
        int lastPosY;

        SharedArrayServer mainTexArray;
        InputCommServer inCommServer;
        OutputCommServer outCommServer;
        Texture2D browserTexture;
        RawImage browserImage;
        byte[] bufferBytes;

        protected override bool DontDestroy => true;

        /// <summary>
        /// Pointer events reach this only because Awake adds a RawImage and a GraphicRaycaster.
        /// Buttons other than left, right and middle are ignored.
        /// </summary>
        public void OnPointerDown(PointerEventData data)
        {
            switch (data.button)
            {
                case PointerEventData.InputButton.Left:
                    SendMouseButtonEvent(MouseButton.BTN_LEFT, MouseEventType.EVENT_MOUSEDOWN, data.position);
                    break;
                case PointerEventData.InputButton.Right:
                    SendMouseButtonEvent(MouseButton.BTN_RIGHT, MouseEventType.EVENT_MOUSEDOWN, data.position);
                    break;
                case PointerEventData.InputButton.Middle:
                    SendMouseButtonEvent(MouseButton.BTN_MIDDLE, MouseEventType.EVENT_MOUSEDOWN, data.position);
                    break;
            }
        }

        public void OnPointerUp(PointerEventData data)
        {
            switch (data.button)
            {
                case PointerEventData.InputButton.Left:
                    SendMouseButtonEvent(MouseButton.BTN_LEFT, MouseEventType.EVENT_MOUSEUP, data.position);
                    break;
                case PointerEventData.InputButton.Right:
                    SendMouseButtonEvent(MouseButton.BTN_RIGHT, MouseEventType.EVENT_MOUSEUP, data.position);
                    break;
                case PointerEventData.InputButton.Middle:
                    SendMouseButtonEvent(MouseButton.BTN_MIDDLE, MouseEventType.EVENT_MOUSEUP, data.position);
                    break;
            }
        }

        /// <summary>
        /// Unity calls this whenever the rect changes size; AdjustResolution drops calls where the
        /// screen size is unchanged.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            AdjustResolution();
        }

        /// <summary>
        /// Must be called before Update reaches the keyboard section, which reads clManager without
        /// a null check.
        /// </summary>
        public void Initialize(ClManager clManager)
        {
            this.clManager = clManager;
        }

        protected override void Awake()
        {
            base.Awake();
            FileLogger.ClearLogs();

            try
            {
                // Disposing the Process object frees only the handle; the child keeps running
                // until it is sent the shutdown event in OnDestroy.
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = Paths.absoluteCefServerPath;
                    bool started = process.Start();

                    if (started)
                    {
                        // The child's id names the frame buffer and both channels.
                        string processId = process.Id.ToString();
                        process.PriorityClass = ProcessPriorityClass.High;

                        mainTexArray = new SharedArrayServer(processId);
                        inCommServer = new InputCommServer(processId);
                        outCommServer = new OutputCommServer(processId);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("[CEF] Failed to Start CEF: " + e);
                // On failure, no canvas is built, no connection coroutine starts and Update does
                // not run. The comm fields stay null.
                enabled = false;
                return;
            }

            // Sorting order -1 puts the browser below overlay canvases left at the default order
            // 0.
            Canvas canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = -1;

            browserImage = gameObject.AddComponent<RawImage>();
            // A height of -1 flips the image vertically, so rows written top-down by the browser
            // show the right way up.
            browserImage.uvRect = new Rect(0, 0, 1, -1);
            gameObject.AddComponent<GraphicRaycaster>();
            // Needs browserImage to exist already, because ClearScreen assigns the new texture to
            // it.
            ClearScreen();

            StartCoroutine(InitPlugin());
        }

        void OnDestroy()
        {
            // Shutdown goes out before the channel is disposed; the null checks cover a failed
            // start, where no channels were created.
            outCommServer?.SendShutdownEvent();
            mainTexArray?.Dispose();
            inCommServer?.Dispose();
            outCommServer?.Dispose();
        }

        /// <summary>
        /// Turns Unity's bottom-left mouse origin into a top-left one, e.g. with a screen height of
        /// 1080, y 1000 becomes 80.
        /// </summary>
        Vector2 GetScreenCoords()
        {
            Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            mousePos.y = Screen.height - mousePos.y;
            return mousePos;
        }

        /// <summary>
        /// Only the first held button in left, right, middle order is reported; with none held, the
        /// button field stays as the caller set it.
        /// </summary>
        void AssignButtonsAndSend(MouseEvent msg)
        {
            if (Input.GetMouseButton(0))
            {
                msg.button = MouseButton.BTN_LEFT;
            }
            else if (Input.GetMouseButton(1))
            {
                msg.button = MouseButton.BTN_RIGHT;
            }
            else if (Input.GetMouseButton(2))
            {
                msg.button = MouseButton.BTN_MIDDLE;
            }

            outCommServer.SendMouseEvent(msg);
        }

        /// <summary>
        /// Dropped while the channel is closed. y is truncated and flipped, e.g. 100.7 on a
        /// 1080-pixel screen becomes 1080 - 100 = 980.
        /// </summary>
        public void SendMouseButtonEvent(MessageLibrary.MouseButton btn, MouseEventType type, Vector2 position)
        {
            if (outCommServer.IsOpen())
            {
                MouseEvent downEvent = new MouseEvent() {
                    eventType = type,
                    x = (int)position.x,
                    y = Screen.height - (int)position.y,
                    button = btn
                };
                outCommServer.SendMouseEvent(downEvent);
            }
        }

        /// <summary>
        /// Polls once per frame until the input channel connects, then the output channel. The
        /// resolution is sent only after that, because AdjustResolution returns early while the
        /// channel is closed. The ping loop ends when the channel closes.
        /// </summary>
        IEnumerator InitPlugin()
        {
            // Wait Connections
            do
                yield return null;
            while (!inCommServer.Connect());
            do
                yield return null;
            while (!outCommServer.Connect());

            AdjustResolution();

            // Send Ping //
            WaitForSecondsRealtime pingDelay = new WaitForSecondsRealtime(1f);
            while (outCommServer.IsOpen())
            {
                outCommServer.SendPing();
                yield return pingDelay;
            }
        }

        public void SendNavigateEvent(string url)
        {
            // Navigation needs both channels and the frame buffer open; otherwise it is logged and
            // dropped.
            if (inCommServer != null && inCommServer.IsOpen() && outCommServer.IsOpen() && mainTexArray.IsOpen())
            {
                outCommServer.SendNavigateEvent(url);
            }
            else
            {
                UnityEngine.Debug.Log("[CEF] SharedMemory not yet ready for navigation event");
            }
        }

        public void ExectueJS(string js)
        {
            // Script is dropped with a log while the output channel is closed.
            if (!outCommServer.IsOpen())
            {
                UnityEngine.Debug.Log("[CEF] Invalid comm server");
                return;
            }

            outCommServer.SendExecuteJSEvent(js);
        }

        public void ClearScreen()
        {
            // Sized to the current screen in BGRA32 with linear colour, so the raw bytes can be
            // copied straight from the browser frames. The texture it replaces is freed.
            Destroy(browserTexture);
            browserTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.BGRA32, false, true);
            // Sets every pixel to transparent; Apply then uploads them, so nothing shows until the
            // first frame arrives.
            for (int y = 0; y < browserTexture.height; y++)
                for (int x = 0; x < browserTexture.width; x++)
                    browserTexture.SetPixel(x, y, Color.clear);

            browserTexture.Apply();
            browserImage.texture = browserTexture;
        }

        private void AdjustResolution()
        {
            if (!outCommServer.IsOpen())
            {
                UnityEngine.Debug.Log("[CEF] Invalid comm server");
                return;
            }

            // Skips resends when the size matches the last one sent.
            if (Screen.width == width && Screen.height == height)
            {
                UnityEngine.Debug.Log("[CEF] Invalid resolution");
                return;
            }

            width = Screen.width;
            height = Screen.height;
            // The texture is rebuilt at the new size before the old buffer is released. Frames
            // then wait until the browser sends REFRESH_TEXTURE and ConnectSharedMemory attaches
            // again.
            ClearScreen();
            mainTexArray.Dispose();

            outCommServer.SendResolutionEvent(width, height);
            UnityEngine.Debug.Log("[CEF] Resolution set");
        }

        /// <summary>
        /// Retries once per frame, logging each try, until the frame buffer connects.
        /// </summary>
        IEnumerator ConnectSharedMemory()
        {
            while (!mainTexArray.Connect())
            {
                UnityEngine.Debug.Log("[CEF] Trying Shared Texture connection");
                yield return null;
            }
        }

        void Update()
        {
            if (!outCommServer.IsOpen())
            {
                UnityEngine.Debug.Log("[CEF] Comm not ready yet");
                return;
            }

            // A frame is copied only if its length matches the texture's raw data. For example,
            // 1920x1080 in BGRA32 is 1920*1080*4 = 8,294,400 bytes, so a frame at an older size is
            // skipped.
            bufferBytes = mainTexArray.ReadNext();
            if (bufferBytes != null)
            {
                NativeArray<byte> bytes = browserTexture.GetRawTextureData<byte>();
                if (bytes.Length == bufferBytes.Length)
                {
                    bytes.CopyFrom(bufferBytes);
                    browserTexture.Apply();
                }
            }

            // Keys
            if (clManager.typingState == TypingState.None)
            {
                // Keys are forwarded only while the game reports no typing state. The loop stops
                // at the first Mouse0 entry, so mouse buttons and any codes after it are never
                // sent as keys.
                foreach (KeyCode keyCode in Util.keyCodes)
                {
                    if (keyCode == KeyCode.Mouse0)
                        break;

                    if (Input.GetKeyDown(keyCode))
                    {
                        // The Unity KeyCode value is sent as an integer for key down and key up.
                        outCommServer.SendKeyboardEvent((int)keyCode, KeyboardEventType.EVENT_KEYDOWN);
                    }
                    else if (Input.GetKeyUp(keyCode))
                    {
                        outCommServer.SendKeyboardEvent((int)keyCode, KeyboardEventType.EVENT_KEYUP);
                    }
                }

                // Typed characters are also sent as separate character events, on top of the raw
                // key down and key up events.
                if (Input.anyKey)
                {
                    string input = Input.inputString;
                    foreach (char c in input)
                    {
                        outCommServer.SendKeyboardEvent(c, KeyboardEventType.EVENT_CHAR);
                    }
                }
            }

            // Mouse - We don't expect changes in mouse while unlocked, don't send those events.
            if (BrowserCursor && !clManager.ClientCursor)
            {
                // Browser coordinates use a top-left origin.
                Vector2 mousePos = GetScreenCoords();
                int x = (int)mousePos.x;
                int y = (int)mousePos.y;

                // Scroll
                int wheelDelta = (int)Input.mouseScrollDelta.y;
                // The wheel delta is truncated first, so a scroll of 0.5 becomes 0 and sends
                // nothing.
                if (wheelDelta != 0)
                {
                    MouseEvent scrollEvent = new MouseEvent()
                    {
                        eventType = MouseEventType.EVENT_MOUSEWHEEL,
                        x = x,
                        y = y,
                        delta = wheelDelta
                    };

                    AssignButtonsAndSend(scrollEvent);
                }

                // Move
                if (lastPosX != x || lastPosY != y)
                {
                    // Stored before sending, so each position is sent at most once.
                    lastPosX = x;
                    lastPosY = y;

                    MouseEvent moveEvent = new MouseEvent()
                    {
                        eventType = MouseEventType.EVENT_MOUSEMOVE,
                        x = x,
                        y = y
                    };

                    AssignButtonsAndSend(moveEvent);
                }
            }

            EventPacket message;
            // Reads messages while each is a client event. The loop ends at the first null message
            // or the first message of another type, which is not handled here.
            while ((message = inCommServer.GetMessage())?.eventType == GenericEventType.EVENT_CLIENT_EVENT)
            {
                ClientEvent eventParams = message.eventObject as ClientEvent;

                if (eventParams != null)
                {
                    switch (eventParams.eventType)
                    {
                        case ClientEventType.EXECUTE_LOCAL:
                            // Evaluates arg1 locally and discards the result; RETURN_RESULT
                            // instead serialises the result to JSON and sends it back to the
                            // browser.
                            clManager.Compiler.EvalSafe(eventParams.arg1);
                            break;

                        case ClientEventType.RETURN_RESULT:
                            object result = clManager.Compiler.EvalSafe(eventParams.arg1);
                            outCommServer.SendEvalReturnEvent(JsonConvert.SerializeObject(result, ShManager.jsonSettings));
                            break;

                        case ClientEventType.EXECUTE_SERVER:
                            // Passes arg1 and arg2 on to the game server as a reliable trigger
                            // event.
                            clManager?.SendToServer(PacketFlags.Reliable, (byte)Utility.Networking.ReceiveOpcodes.TriggerEvent, eventParams.arg1, eventParams.arg2);
                            break;

                        case ClientEventType.ENABLE_CURSOR:
                            BrowserCursor = true;
                            break;

                        case ClientEventType.DISABLE_CURSOR:
                            BrowserCursor = false;
                            break;

                        case ClientEventType.REFRESH_TEXTURE:
                            // Reattaches the frame buffer that AdjustResolution released.
                            StartCoroutine(ConnectSharedMemory());
                            break;
                    }
                }
            }
        }
    }
}
