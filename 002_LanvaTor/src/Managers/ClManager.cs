/*
 * Runs the client side of the game: menus, key bindings, settings and the ENet connection to a
 * server. Awake loads translations, settings and bindings and builds the opcode-to-method table.
 * Start launches ClientLoop, which services manager.host each frame, copies every received packet
 * into the shared Buffers.reader and dispatches it by its first byte. Joining runs in this order:
 * Transfer, then Login or Register, then LoadStart, then AssetData and MapData chunks gathered by
 * ReceiveChunk, then InitializePlayer, which builds a cached map if needed, creates the HUD and
 * sends Loaded. Only one menu is open at a time through ShowMenu, and ReloadGame tears the
 * connection down and reloads scene 0.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Client.CEF;
using LanvaTor.Client.DiscordSDK;
using LanvaTor.Client.Expression;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Parameters;
using LanvaTor.Utility.Votes;
using ENet;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
using Event = ENet.Event;

namespace LanvaTor.Managers
{
    /// <summary>
    /// The client: its menus, its settings and key bindings, and its side of the connection. The
    /// network loop services the client host that ShManager.InitializeClient creates, and hands
    /// every packet of the server to the handler of its SendOpcodes byte.
    /// </summary>
    public class ClManager : MonoBehaviour
    {
        /// <summary>
        /// The ShManager whose host ClientLoop services; it is also passed to menus, the Evaluator,
        /// vote panels and every entity's PreInitialize.
        /// </summary>
        public ShManager manager;

        // Translated labels of the action menus, read from translations.json by class name
        public static ActionMenuButtons actionMenuButtons;
        public static ApartmentButtons apartmentButtons;
        public static ATMButtons atmButtons;
        public static ConsumableButtons consumableButtons;
        public static ControlButtonButtons controlButtonButtons;
        public static CrimeButtonButtons crimeButtonButtons;
        public static DoorButtons doorButtons;
        public static EmergencyVehicleButtons emergencyVehicleButtons;
        public static EntityButtons entityButtons;
        public static EquipableButtons equipableButtons;
        public static FurnitureButtons furnitureButtons;
        public static ItemButtons itemButtons;
        public static MissionButtonButtons missionButtonButtons;
        public static MountableButtons mountableButtons;
        public static PhoneCallButtonButtons phoneCallButtonButtons;
        public static PlayerButtons playerButtons;
        public static PlayerButtonButtons playerButtonButtons;
        public static ProcessorButtons processorButtons;
        public static RequestButtonButtons requestButtonButtons;
        public static RequestItemButtonButtons requestItemButtonButtons;
        public static ResolutionButtonButtons resolutionButtonButtons;
        public static SafeButtons safeButtons;
        public static ServerButtonButtons serverButtonButtons;
        public static TransportButtons transportButtons;
        public static VaultButtons vaultButtons;
        public static WearableButtons wearableButtons;

        // Settings
        public static int ShaderLevel;
        /// <summary>
        /// Saved in PlayerPrefs as an int; Awake turns it on only when the stored value is exactly
        /// 1.
        /// </summary>
        public static bool offlineConsole;
        /// <summary>
        /// Kept out of serialization so the inspector never supplies them; Awake reads each from
        /// PlayerPrefs with a default of 1.
        /// </summary>
        [NonSerialized] public float MasterVolume;
        [NonSerialized] public float MusicVolume;
        /// <summary>
        /// VoiceChat skips playback altogether while this is 0 or below, so setting it to 0 mutes
        /// voices and also hides the speaker indicator.
        /// </summary>
        [NonSerialized] public float VoiceVolume;

        // Scene references
        public RectTransform uiRect;
        public EventSystem eventSystem;

        // Menu prefabs
        [SerializeField] private MainMenu mainMenu;
        [SerializeField] private PauseMenu pauseMenu;
        [SerializeField] private LoadingMenu loadingMenu;
        [SerializeField] private FeedbackMenu feedbackMenu;
        [SerializeField] private RegisterMenu registerMenu;
        [SerializeField] private PlayersMenu playersMenu;
        [SerializeField] private AdminMenu adminMenu;
        [SerializeField] private MissionsMenu missionsMenu;
        [SerializeField] private PlayerKickMenu playerKickMenu;
        [SerializeField] private PlayerBanMenu playerBanMenu;
        [SerializeField] private ServerInfoMenu serverInfoMenu;
        [SerializeField] private CrimeMenu crimeMenu;
        [SerializeField] private InventoryMenu equipmentMenu;
        [SerializeField] private FurnitureMenu furnitureMenu;
        [SerializeField] private RequestsMenu requestsMenu;
        [SerializeField] private RequestItemsMenu requestItemsMenu;
        [SerializeField] private PhoneMenu phoneMenu;
        [SerializeField] private ViewMenu viewMenu;
        [SerializeField] private SearchingMenu searchingMenu;
        [SerializeField] private SearchedMenu searchedMenu;
        [SerializeField] private ShoppingMenu shoppingMenu;
        [SerializeField] private TradeMenu tradeMenu;
        [SerializeField] private ATMMenu atmMenu;
        [SerializeField] private ButtonActionMenu buttonActionMenu;
        [SerializeField] private EntityActionMenu entityActionMenu;
        /// <summary>
        /// Instantiated once, in InitializePlayer, into the HUD field.
        /// </summary>
        [SerializeField] private HUD hudPrefab;
        /// <summary>
        /// StartVote picks the kick panel for VoteIndex.Kick and the mission panel for every other
        /// vote index.
        /// </summary>
        [SerializeField] private VoteKickPanel voteKickPanel;
        [SerializeField] private VoteMissionPanel voteMissionPanel;
        /// <summary>
        /// The counter, timer and progress bar prefabs each have at most one live copy, held in the
        /// counter, timer and progressBar fields and replaced or destroyed by their handlers.
        /// </summary>
        [SerializeField] private Counter counterPrefab;
        [SerializeField] private TimerDisplay timerPrefab;
        [SerializeField] private ProgressBar progressBarPrefab;

        // Effect prefabs
        public Material goodMaterial;
        public Material badMaterial;
        public SpriteRenderer mapMarkerPrefab;
        public GameObject[] effectPrefabs = new GameObject[0];
        public Shader[] shaders = new Shader[0];
        public ParticleBuffer[] hitEffects = new ParticleBuffer[0];
        public ParticleBuffer debrisBuffer = new ParticleBuffer();
        public TrailBuffer trailBuffer = new TrailBuffer();
        /// <summary>
        /// Paired by position with surfaceSmoke and surfaceSkid: Awake reads both arrays at the
        /// same index as each tag, so both must be at least as long as this one.
        /// </summary>
        [SerializeField] private string[] surfaceTags = new string[0];
        [SerializeField] private ParticleBuffer[] surfaceSmoke = new ParticleBuffer[0];
        [SerializeField] private AudioClip[] surfaceSkid = new AudioClip[0];
        /// <summary>
        /// Filled in Awake and keyed by surface tag; if a tag appears twice, the later pair
        /// overwrites the earlier.
        /// </summary>
        [NonSerialized] public Dictionary<string, ParticleBuffer> tireSmoke = new Dictionary<string, ParticleBuffer>();
        [NonSerialized] public Dictionary<string, AudioClip> skid = new Dictionary<string, AudioClip>();

        // State
        [NonSerialized] public ShPlayer myPlayer;
        /// <summary>
        /// Created in InitializePlayer; IsChatting requires it because the chat line lives on it.
        /// </summary>
        [NonSerialized] public HUD HUD;
        /// <summary>
        /// The single open menu instance. Tests use Unity's bool conversion, so a destroyed menu
        /// counts as none.
        /// </summary>
        [NonSerialized] public Menu currentMenu;
        /// <summary>
        /// None lets the player's keys through. Local or Global means the chat line is open.
        /// ShowMenu sets Other for an InputMenu.
        /// </summary>
        [NonSerialized] public TypingState typingState;
        /// <summary>
        /// The six permission flags are overwritten together by the Permissions packet, in the
        /// order they are declared here.
        /// </summary>
        [NonSerialized] public bool hasVoteStartPermission;
        [NonSerialized] public bool hasKickPermission;
        [NonSerialized] public bool hasBanPermission;
        [NonSerialized] public bool hasRestrainPermission;
        [NonSerialized] public bool hasTeleportPermission;
        [NonSerialized] public bool hasRemoveJobPermission;
        /// <summary>
        /// GetButtonDown indexes this list by (int)InputType. The index matches only while
        /// InputType values run 0, 1, 2… without gaps, since Awake adds one entry per value in
        /// Enum.GetValues order.
        /// </summary>
        [NonSerialized] public readonly List<InputButton> inputButtons = new List<InputButton>();

        /// <summary>
        /// The fallback keys used when no key is saved. An InputType missing from this map gets
        /// KeyCode.None, because TryGetValue writes the default value into the out field.
        /// </summary>
        public readonly Dictionary<InputType, KeyCode> defaultMap = new Dictionary<InputType, KeyCode>
        {
            { InputType.Fire, KeyCode.Mouse0 }, { InputType.Zoom, KeyCode.Mouse1 },
            { InputType.Use1, KeyCode.E }, { InputType.Use2, KeyCode.F },
            { InputType.Forward, KeyCode.W }, { InputType.Backward, KeyCode.S },
            { InputType.YawLeft, KeyCode.Q }, { InputType.YawRight, KeyCode.C },
            { InputType.Left, KeyCode.A }, { InputType.Right, KeyCode.D },
            { InputType.Jump, KeyCode.Space }, { InputType.Slow, KeyCode.LeftAlt },
            { InputType.Fast, KeyCode.LeftShift }, { InputType.Crouch, KeyCode.LeftControl },
            { InputType.Equipment1, KeyCode.Alpha1 }, { InputType.Equipment2, KeyCode.Alpha2 },
            { InputType.Equipment3, KeyCode.Alpha3 }, { InputType.Equipment4, KeyCode.Alpha4 },
            { InputType.Hands, KeyCode.Alpha0 }, { InputType.Surrender, KeyCode.X },
            { InputType.Alert, KeyCode.G }, { InputType.Reload, KeyCode.R },
            { InputType.VoiceChat, KeyCode.V }, { InputType.GlobalChat, KeyCode.Y },
            { InputType.LocalChat, KeyCode.T }, { InputType.ChatHistory, KeyCode.H },
            { InputType.PlayerList, KeyCode.P }, { InputType.CycleCamera, KeyCode.F5 },
            { InputType.Map, KeyCode.M }, { InputType.CameraUp, KeyCode.UpArrow },
            { InputType.CameraDown, KeyCode.DownArrow }, { InputType.CameraLeft, KeyCode.LeftArrow },
            { InputType.CameraRight, KeyCode.RightArrow }, { InputType.CameraIn, KeyCode.KeypadPlus },
            { InputType.CameraOut, KeyCode.KeypadMinus }, { InputType.CameraZoomIn, KeyCode.Home },
            { InputType.CameraZoomOut, KeyCode.End }, { InputType.Screenshot, KeyCode.F12 },
            { InputType.HideInterface, KeyCode.F1 }, { InputType.OpenConsole, KeyCode.BackQuote },
            { InputType.Submit, KeyCode.Return }, { InputType.Cancel, KeyCode.Escape }
        };

        /// <summary>
        /// Maps an opcode byte to its handler. It is filled once by InitializePlayers's caller,
        /// InitializeHandlers; Dictionary.Add throws if an opcode were registered twice.
        /// </summary>
        private readonly Dictionary<byte, Action<MyReader>> handler = new Dictionary<byte, Action<MyReader>>();
        /// <summary>
        /// Chunked downloads still in progress, keyed by asset hash, with the empty string for the
        /// map. An entry is removed as soon as its data is complete.
        /// </summary>
        private readonly Dictionary<string, MemoryStream> transfers = new Dictionary<string, MemoryStream>();
        /// <summary>
        /// The right-click style action menu, tracked apart from currentMenu so it can open over
        /// play without a full menu.
        /// </summary>
        private ActionMenu actionMenu;
        private Counter counter;
        private TimerDisplay timer;
        private VotePanel votePanel;
        private ProgressBar progressBar;
        private Evaluator compiler;
        /// <summary>
        /// Set on the Connect event. SendToServer uses it only while connected is true.
        /// </summary>
        private Peer connection;
        private bool connected;
        /// <summary>
        /// Set by AuthSucceed and reused by AuthFail, so the register menu reopens in the same
        /// register or login mode.
        /// </summary>
        private bool hasAccount;
        /// <summary>
        /// cefEnabled and httpAddress come from the Transfer packet and are used only in
        /// InitializePlayer to point the browser at the server.
        /// </summary>
        private bool cefEnabled;
        private string httpAddress;
        /// <summary>
        /// Byte counts behind LoadedFraction: the total comes from LoadStart, and ReceiveChunk adds
        /// to the received count.
        /// </summary>
        private int transferTotal;
        private int transferReceived;
        /// <summary>
        /// Set once LoadMap finishes, so InitializePlayer builds the cached map only when no map
        /// data was streamed.
        /// </summary>
        private bool mapLoaded;
        /// <summary>
        /// Static, so it survives the scene reload in ReloadGame; ShowMainMenu reads it to decide
        /// whether to show the feedback prompt.
        /// </summary>
        private static bool leftGame;

        /// <summary>
        /// The expression evaluator of the CEF overlay, created at its first use.
        /// </summary>
        public Evaluator Compiler
        {
            get
            {
                // When this runs before InitializePlayer, myPlayer is still unset, so the player
                // variables are applied later by InitializePlayer's own SetPlayerVariables call.
                if (compiler == null)
                {
                    compiler = new Evaluator(manager);
                    if (myPlayer)
                    {
                        compiler.SetPlayerVariables(myPlayer);
                    }
                }
                return compiler;
            }
        }

        /// <summary>
        /// Backing field; the property setter also pushes the value to Unity's Cursor.
        /// </summary>
        private bool clientCursor;
        /// <summary>
        /// True while a menu wants the cursor free; false locks and hides it for play.
        /// </summary>
        public bool ClientCursor
        {
            get
            {
                return clientCursor;
            }
            set
            {
                // Every assignment updates Cursor.visible and lockState, even if the value is
                // unchanged. Locked pins the pointer to the centre of the game window.
                clientCursor = value;
                Cursor.visible = value;
                Cursor.lockState = value ? CursorLockMode.None : CursorLockMode.Locked;
            }
        }

        /// <summary>
        /// Awake runs before Start, so the handler table and the key bindings exist before
        /// ClientLoop can dispatch a packet or Update can read a key.
        /// </summary>
        protected void Awake()
        {
            // Runs on every Awake, so each reload of the scene reads translations.json again.
            LoadTranslations();

            // The default is the static field's current value, so without a saved pref the level
            // carries over from before a scene reload.
            ShaderLevel = PlayerPrefs.GetInt(PrefsKey.shaderKey, ShaderLevel);
            offlineConsole = PlayerPrefs.GetInt(PrefsKey.offlineConsoleKey, 0) == 1;
            MasterVolume = PlayerPrefs.GetFloat(PrefsKey.masterVolumeKey, 1);
            MusicVolume = PlayerPrefs.GetFloat(PrefsKey.musicVolumeKey, 1);
            VoiceVolume = PlayerPrefs.GetFloat(PrefsKey.voiceVolumeKey, 1);

            // One binding per input, in InputType order; a key saved by the controls menu wins
            // over the default. Submit and Cancel keep their keys.
            foreach (InputType type in Enum.GetValues(typeof(InputType)))
            {
                var buttonInput = new InputButton(type, type.ToString(), false, type != InputType.Submit && type != InputType.Cancel);
                if (buttonInput.GetPrefKey(out KeyCode key))
                {
                    buttonInput.key = key;
                }
                else
                {
                    // TryGetValue writes straight into the binding's key field; for a type missing
                    // from defaultMap it writes KeyCode.None, leaving that input unbound.
                    defaultMap.TryGetValue(type, out buttonInput.key);
                }
                // The entry is added in enum order, which is what GetButtonDown's index relies on.
                inputButtons.Add(buttonInput);
            }

            // Surface tags pair by position with their smoke and skid sound.
            for (var i = 0; i < surfaceTags.Length; i++)
            {
                // For example, with tags A and B, tireSmoke[A] and skid[A] take element 0 of each
                // array, and B takes element 1.
                tireSmoke[surfaceTags[i]] = surfaceSmoke[i];
                skid[surfaceTags[i]] = surfaceSkid[i];
            }

            // Registered last in Awake, but still before Start starts ClientLoop.
            InitializeHandlers();
        }

        protected void Start()
        {
            MonoBehaviourSingleton<DiscordController>.Instantiate();
            // The browser starts with the client, so that its channels are open by the first navigation.
            if (File.Exists(Paths.absoluteCefServerPath))
            {
                // InitializePlayer calls Initialize on the browser again before it navigates to
                // the server's page.
                WebBrowser.Instance.Initialize(this);
            }
            // The coroutine lives as long as this component. It idles, yielding each frame, until
            // manager.host is set, so it can start before any connection.
            StartCoroutine(ClientLoop());
            // The first menu is opened only after the loop is running.
            ShowMainMenu();
        }

        protected void OnDestroy()
        {
            // The evaluator exists only if Compiler was read at least once; otherwise there is
            // nothing to destroy.
            compiler?.Destroy();
        }

        /// <summary>
        /// Fills every static *Buttons holder from the object of the same class name in
        /// translations.json; a holder missing there keeps its "Undefined" texts.
        /// </summary>
        private static void LoadTranslations()
        {
            // A missing translations file yields an empty JObject, so every holder falls back to a
            // default instance.
            var translations = File.Exists(Paths.translationsFile) ? JObject.Parse(File.ReadAllText(Paths.translationsFile)) : new JObject();
            // Reflection covers every public static field of ClManager; a new holder only needs a
            // field here whose type derives from ActionableButtons.
            foreach (var field in typeof(ClManager).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (typeof(ActionableButtons).IsAssignableFrom(field.FieldType))
                {
                    // The JSON key is the field's type name, not its field name, so two fields of
                    // the same holder type would read the same entry.
                    var token = translations[field.FieldType.Name];
                    // ToObject starts from the type's own defaults and overwrites only the
                    // properties present in the JSON. Activator.CreateInstance needs a public
                    // parameterless constructor.
                    field.SetValue(null, token != null ? token.ToObject(field.FieldType) : Activator.CreateInstance(field.FieldType));
                }
            }
        }

        protected void Update()
        {
            // Cancel is tested first, so the Escape frame never also triggers a chat submit or a
            // game key.
            if (GetButtonDown(InputType.Cancel))
            {
                // In game Escape leaves the chat line unsent, closes what is open or pauses; in the
                // menus it leads back to the main menu, except while joining a server.
                if (IsChatting())
                {
                    // The typed text that StopChat returns is discarded here, so nothing is sent.
                    StopChat();
                }
                else if (actionMenu)
                {
                    // An open action menu closes before the menu under it, so it takes two presses
                    // of Escape to close both.
                    DestroyActionMenu();
                }
                else if (ShManager.gameStarted)
                {
                    if (currentMenu)
                    {
                        currentMenu.CloseMenu();
                    }
                    else
                    {
                        ShowPauseMenu();
                    }
                }
                else if (currentMenu && !connected && !(currentMenu is MainMenu))
                {
                    currentMenu.ShowMainMenu();
                }
            }
            else if (IsChatting())
            {
                if (GetButtonDown(InputType.Submit))
                {
                    // The opcode is chosen before StopChat, because StopChat resets typingState to
                    // None.
                    var opcode = typingState == TypingState.Global ? ReceiveOpcodes.GlobalChatMessage : ReceiveOpcodes.LocalChatMessage;
                    var message = StopChat();
                    // Empty or whitespace-only lines are dropped without a packet.
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        // SendToServer does nothing when there is no connection, so a line typed
                        // while disconnected is lost.
                        SendToServer(Channel.Reliable, (byte)opcode, message);
                    }
                }
            }
            else if (ShManager.gameStarted && !currentMenu && typingState == TypingState.None)
            {
                if (GetButtonDown(InputType.PlayerList))
                {
                    ShowMenu(playersMenu);
                }
                else if (GetButtonDown(InputType.Use2) && !actionMenu)
                {
                    ShowEntityActionMenu();
                }
                else if (GetButtonDown(InputType.GlobalChat))
                {
                    StartChat(TypingState.Global);
                }
                else if (GetButtonDown(InputType.LocalChat))
                {
                    StartChat(TypingState.Local);
                }
            }

            // ReadKeys runs every frame in play, whichever branch ran above. It gets false while a
            // menu is open or any typing is active.
            if (ShManager.gameStarted && myPlayer)
            {
                myPlayer.clPlayer.ReadKeys(!currentMenu && typingState == TypingState.None);
            }
        }

        /// <summary>
        /// HUD is required because StartChat and StopChat use HUD.chatInput.
        /// </summary>
        private bool IsChatting() => ShManager.gameStarted && HUD && (typingState == TypingState.Local || typingState == TypingState.Global);

        /// <summary>
        /// The HUD's chat line takes the typed text until Submit sends it or Cancel drops it.
        /// </summary>
        private void StartChat(TypingState state)
        {
            // typingState is set first, so from the next frame Update treats the keys as chat.
            typingState = state;
            // The field is cleared because StopChat leaves the last line in it.
            HUD.chatInput.text = string.Empty;
            HUD.chatInput.gameObject.SetActive(true);
            // Gives the field keyboard focus so typing starts without a click.
            HUD.chatInput.ActivateInputField();
        }

        private string StopChat()
        {
            typingState = TypingState.None;
            HUD.chatInput.gameObject.SetActive(false);
            // The text is read after the field is hidden, and it stays in the field until the next
            // StartChat clears it.
            return HUD.chatInput.text;
        }

        public bool GetButtonDown(InputType type)
        {
            // True only in the frame the bound key goes down. A key change made by the controls
            // menu takes effect here at once, since the InputButton object is shared.
            return Input.GetKeyDown(inputButtons[(int)type].key);
        }

        #region Network
        /// <summary>
        /// Services the client host whenever ShManager has one, like SvManager.ServerLoop: a burst
        /// of events is drained in one frame, and each received packet goes to its handler.
        /// </summary>
        private IEnumerator ClientLoop()
        {
            while (true)
            {
                // IsSet is false before InitializeClient creates the host and after ReloadGame
                // disposes of it.
                if (manager.host == null || !manager.host.IsSet)
                {
                    yield return null;
                    continue;
                }

                // A timeout of 0 makes Service return at once with at most one event, or with an
                // event of type None.
                manager.host.Service(0, out Event @event);
                // Receive and Connect loop straight back without yielding. Only the default case,
                // reached when no event is pending, waits a frame, so a backlog is drained within
                // one frame.
                switch (@event.Type)
                {
                    case ENet.EventType.Receive:
                        var packet = @event.Packet;
                        // A packet larger than the shared read buffer is skipped without a log,
                        // but it is still disposed.
                        if (packet.Length <= Buffers.readBuffer.Length)
                        {
                            // Every handler reads from the shared Buffers.reader, so a handler
                            // must take all its fields before anything else reuses the buffer,
                            // such as LoadMap.
                            packet.CopyTo(Buffers.readBuffer);
                            Buffers.reader.SeekZero();
                            // The first byte is the opcode, and the handler reads the payload
                            // after it.
                            var packetId = Buffers.reader.ReadByte();
                            if (handler.TryGetValue(packetId, out var handle))
                            {
                                // A packet that fails is logged; the loop goes on with the next.
                                try
                                {
                                    handle(Buffers.reader);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }
                            }
                            else
                            {
                                Debug.LogError("[CLT] Unknown packet " + packetId);
                            }
                        }
                        // Disposed on every Receive path (handled, unknown, oversized or failed),
                        // since ENet's packet memory is unmanaged.
                        packet.Dispose();
                        break;
                    case ENet.EventType.Connect:
                        connection = @event.Peer;
                        // From here SendToServer sends; the login packets follow later, once the
                        // server's Transfer arrives.
                        connected = true;
                        Debug.Log("[CLT] Connected to " + connection.IP);
                        break;
                    case ENet.EventType.Disconnect:
                    case ENet.EventType.Timeout:
                        // A timeout has no reason code, so DisconnectTypes.Timeout stands for it;
                        // otherwise the event's Data is the server's code.
                        var reason = @event.Type == ENet.EventType.Timeout ? DisconnectTypes.Timeout : @event.Data;
                        // Math.Min caps the index, so any code above UserData shows the UserData
                        // message instead of falling outside the array.
                        ShowGameMessage("Disconnected: " + DisconnectTypes.disconnectMessages[Math.Min(reason, DisconnectTypes.UserData)]);
                        // ReloadGame loads scene 0. yield break ends this coroutine, and the
                        // reloaded scene's component starts its own.
                        ReloadGame();
                        yield break;
                    default:
                        yield return null;
                        break;
                }
            }
        }

        public void SendToServer(PacketFlags channel, byte packet, params object[] args)
        {
            // Packets are dropped silently before the Connect event and after ReloadGame.
            if (!connected)
            {
                return;
            }

            // The static write buffer is reused by every send: the opcode is written first, then
            // the args in order, encoded by WriteObject.
            Buffers.writer.SeekZero();
            Buffers.writer.Write(packet);
            Buffers.WriteObject(args);

            ENet.Packet netPacket = default;
            // Only the bytes written so far (the writer's position) go into the packet, not the
            // whole buffer.
            netPacket.Create(Buffers.writeBuffer, Buffers.writer.Position(), channel);
            // Everything goes out on ENet channel 0; the PacketFlags argument only chooses the
            // delivery mode, for example reliable.
            connection.Send(0, ref netPacket);
        }

        /// <summary>
        /// Leaves the server (if any) and loads the first scene again, which rebuilds the
        /// managers and shows the main menu.
        /// </summary>
        public void ReloadGame()
        {
            if (connected)
            {
                // Cleared before Disconnect, so a send made during teardown is dropped.
                connected = false;
                connection.Disconnect(DisconnectTypes.Normal);
            }
            if (manager.host != null)
            {
                // Flush pushes out queued packets, including the disconnect notice, before Dispose
                // releases the host.
                manager.host.Flush();
                manager.host.Dispose();
                // Setting the host to null also stops the ClientLoop wait check from touching the
                // disposed host.
                manager.host = null;
            }

            // Records whether a game was in progress, for the feedback prompt in ShowMainMenu
            // after the reload.
            leftGame = ShManager.gameStarted;
            ShManager.gameStarted = false;
            // Entities are forgotten before the scene load, so the new scene starts with empty
            // collections.
            EntityCollections.ClearAll();
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }

        /// <summary>
        /// Starts the single-player server as its own process, waits for the file it writes once
        /// it serves, then joins it on the offline port.
        /// </summary>
        public IEnumerator ConnectOfflineModeDelay(string map)
        {
            ShowMenu(loadingMenu);
            // Removes a start file left by an earlier run, so only the new server's file ends the
            // wait. File.Delete does not fail when the file is absent.
            File.Delete(Paths.serverStartedFile);

            // The server is this same executable started again with server arguments.
            var program = Process.GetCurrentProcess().MainModule.FileName;
            // The map name is quoted so a name containing spaces stays one argument.
            var arguments = $"-batchmode -singleplayer -map \"{map}\"";
            // Run through the dotnet host, the program is the entry assembly.
            if (Path.GetFileNameWithoutExtension(program) == "dotnet")
            {
                // Under the dotnet host, the entry assembly's path must come before the program's
                // own arguments.
                arguments = $"\"{Assembly.GetEntryAssembly().Location}\" {arguments}";
            }
            var server = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
            Debug.Log("[CLT] Starting offline server: " + map);

            // Polls four times a second in real time, so the polling rate ignores timeScale.
            var delay = new WaitForSecondsRealtime(0.25f);
            // Gives up about 60 seconds of Time.time after starting, which is around 240 polls.
            var endTime = Time.time + 60f;
            while (!File.Exists(Paths.serverStartedFile))
            {
                // Either the process died before writing the file or the deadline passed.
                if (server.HasExited || Time.time > endTime)
                {
                    ShowGameMessage("Offline server failed to start");
                    // Kill is called only on a process that is still running.
                    if (!server.HasExited) server.Kill();
                    ShowMainMenu();
                    yield break;
                }
                yield return delay;
            }

            // InitializeClient creates the client host that ClientLoop then picks up; the usual
            // Transfer and login flow follows.
            manager.InitializeClient(manager.localHost, manager.offlinePort, "Offline Mode");
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Called once from Awake. Each SendOpcodes value maps to exactly one method, and the
        /// method must read the payload in the order the server writes it.
        /// </summary>
        private void InitializeHandlers()
        {
            handler.Add((byte)SendOpcodes.AuthSucceed, AuthSucceed);
            handler.Add((byte)SendOpcodes.AuthFail, AuthFail);
            handler.Add((byte)SendOpcodes.Transfer, Transfer);
            handler.Add((byte)SendOpcodes.Environment, Environment);
            handler.Add((byte)SendOpcodes.EnvironmentDefault, EnvironmentDefault);
            handler.Add((byte)SendOpcodes.Notification, Notification);
            // Local and global chat share one handler, since the server sends the finished line in
            // both cases.
            handler.Add((byte)SendOpcodes.LocalChatMessage, ChatMessage);
            handler.Add((byte)SendOpcodes.GlobalChatMessage, ChatMessage);
            handler.Add((byte)SendOpcodes.AddEntity, AddEntity);
            handler.Add((byte)SendOpcodes.RemoveEntity, RemoveEntity);
            handler.Add((byte)SendOpcodes.ActivateEntity, ActivateEntity);
            handler.Add((byte)SendOpcodes.DeactivateEntity, DeactivateEntity);
            handler.Add((byte)SendOpcodes.Relocate, Relocate);
            handler.Add((byte)SendOpcodes.ResetPosition, ResetPosition);
            handler.Add((byte)SendOpcodes.ResetCharacter, ResetCharacter);
            handler.Add((byte)SendOpcodes.TeleportControlIgnore, TeleportControlIgnore);
            handler.Add((byte)SendOpcodes.UpdateHealth, UpdateHealth);
            handler.Add((byte)SendOpcodes.ThrownHit, ThrownHit);
            handler.Add((byte)SendOpcodes.Force, Force);
            handler.Add((byte)SendOpcodes.EntityState, EntityState);
            handler.Add((byte)SendOpcodes.TransportState, TransportState);
            handler.Add((byte)SendOpcodes.TransportOwner, TransportOwner);
            handler.Add((byte)SendOpcodes.DestroyEffect, DestroyEffect);
            handler.Add((byte)SendOpcodes.MountFire, MountFire);
            handler.Add((byte)SendOpcodes.MountAmmo, MountAmmo);
            handler.Add((byte)SendOpcodes.ShowGunInfo, ShowGunInfo);
            handler.Add((byte)SendOpcodes.AssignColor, AssignColor);
            handler.Add((byte)SendOpcodes.AssignScale, AssignScale);
            handler.Add((byte)SendOpcodes.SetTerritory, SetTerritory);
            handler.Add((byte)SendOpcodes.TerritoryStats, TerritoryStats);
            handler.Add((byte)SendOpcodes.SetVault, SetVault);
            handler.Add((byte)SendOpcodes.CloneApartment, CloneApartment);
            handler.Add((byte)SendOpcodes.UnlockObject, UnlockObject);
            handler.Add((byte)SendOpcodes.Shop, Shop);
            handler.Add((byte)SendOpcodes.MissionCount, MissionCount);
            handler.Add((byte)SendOpcodes.TransferItem, TransferItem);
            handler.Add((byte)SendOpcodes.StartEffect, StartEffect);
            handler.Add((byte)SendOpcodes.Fire, Fire);
            handler.Add((byte)SendOpcodes.LoadStart, LoadStart);
            handler.Add((byte)SendOpcodes.AssetData, AssetData);
            handler.Add((byte)SendOpcodes.MapData, MapData);
            handler.Add((byte)SendOpcodes.InitializePlayer, InitializePlayer);
            handler.Add((byte)SendOpcodes.Permissions, Permissions);
            handler.Add((byte)SendOpcodes.Stats, Stats);
            handler.Add((byte)SendOpcodes.ServerInfo, ServerInfo);
            handler.Add((byte)SendOpcodes.Jump, Jump);
            handler.Add((byte)SendOpcodes.Stance, Stance);
            handler.Add((byte)SendOpcodes.SetEquipable, SetEquipable);
            handler.Add((byte)SendOpcodes.SetWearable, SetWearable);
            handler.Add((byte)SendOpcodes.Reload, Reload);
            handler.Add((byte)SendOpcodes.Mount, Mount);
            handler.Add((byte)SendOpcodes.Dismount, Dismount);
            handler.Add((byte)SendOpcodes.SetSiren, SetSiren);
            handler.Add((byte)SendOpcodes.Horn, Horn);
            handler.Add((byte)SendOpcodes.VoiceChat, VoiceChat);
            handler.Add((byte)SendOpcodes.Progress, Progress);
            handler.Add((byte)SendOpcodes.Timescale, Timescale);
            handler.Add((byte)SendOpcodes.StartVote, StartVote);
            handler.Add((byte)SendOpcodes.VoteUpdate, VoteUpdate);
            handler.Add((byte)SendOpcodes.SetJob, SetJob);
            handler.Add((byte)SendOpcodes.WantedLevel, WantedLevel);
            handler.Add((byte)SendOpcodes.Offenses, Offenses);
            handler.Add((byte)SendOpcodes.View, View);
            handler.Add((byte)SendOpcodes.Search, Search);
            handler.Add((byte)SendOpcodes.Searched, Searched);
            handler.Add((byte)SendOpcodes.StopInventory, StopInventory);
            handler.Add((byte)SendOpcodes.TradeRequest, TradeRequest);
            handler.Add((byte)SendOpcodes.Trade, Trade);
            handler.Add((byte)SendOpcodes.ConfirmTrade, ConfirmTrade);
            handler.Add((byte)SendOpcodes.ATM, ATM);
            handler.Add((byte)SendOpcodes.RemoveApartment, RemoveApartment);
            handler.Add((byte)SendOpcodes.AddRequest, AddRequest);
            handler.Add((byte)SendOpcodes.RemoveRequest, RemoveRequest);
        }

        /// <summary>
        /// The first packet of a server: its asset hashes, map hash and web settings. The client
        /// checks its caches and logs in with its version.
        /// </summary>
        private void Transfer(MyReader reader)
        {
            var sceneManager = SceneManager.Instance;
            // Clears the previous server's list so only this server's hashes are considered.
            sceneManager.assetFiles.Clear();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                // Each hash gets an empty AssetData entry; a repeated hash keeps a single entry.
                sceneManager.assetFiles[reader.ReadString()] = new AssetData();
            }
            sceneManager.mapHash = reader.ReadString();
            var httpPort = reader.ReadInt32();
            var https = reader.ReadBoolean();
            cefEnabled = reader.ReadBoolean();
            // The web address reuses the peer's IP with the announced port and scheme, so the
            // browser reaches the same host as the game connection.
            httpAddress = $"{(https ? "https" : "http")}://{connection.IP}:{httpPort}";

            // The cache checks run before login, because Register and Login send the resulting
            // flags to the server.
            sceneManager.AssetCacheCheck();
            sceneManager.MapCacheCheck();

            // Without Steam the server gives the id itself (single-player or spoofed ids).
            SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Login, manager.Version, "OFF", new byte[0]);
        }

        private void AuthSucceed(MyReader reader)
        {
            // True puts the register menu into login mode for an existing account; false offers
            // registration.
            hasAccount = reader.ReadBoolean();
            ShowMenu(registerMenu, hasAccount);
        }

        /// <summary>
        /// The reason is shown and the register/login choice is offered again.
        /// </summary>
        private void AuthFail(MyReader reader)
        {
            ShowGameMessage(reader.ReadString());
            ShowMenu(registerMenu, hasAccount);
        }

        /// <summary>
        /// A new character: skin, name, wearable choices, language and the cache flags.
        /// </summary>
        public void Register(string username, byte skinIndex, byte[] wearableIndices)
        {
            // The loading menu shows while the server answers; the reply arrives as LoadStart or
            // AuthFail.
            ShowMenu(loadingMenu);
            // The argument order must match the server's read of RegisterPlayer: skin, name,
            // wearables, language index, asset cache flag, map cache flag.
            SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.RegisterPlayer, skinIndex, username, wearableIndices, ShManager.language.index,
                SceneManager.Instance.assetCacheExists, SceneManager.Instance.mapCacheExists);
        }

        public void Login()
        {
            // Same as Register without the character data; the two cache flags tell the server
            // whether it can skip sending assets and the map.
            ShowMenu(loadingMenu);
            SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.LoginPlayer, ShManager.language.index,
                SceneManager.Instance.assetCacheExists, SceneManager.Instance.mapCacheExists);
        }

        private void Environment(MyReader reader)
        {
            var sceneManager = SceneManager.Instance;
            // Clearing the flag makes SceneManager use the values below instead of its defaults.
            sceneManager.defaultEnvironment = false;
            sceneManager.dayFraction = reader.ReadSingle();
            sceneManager.weatherFraction = reader.ReadSingle();
            // Each colour is three floats in red, green, blue order; Unity's three-argument Color
            // sets alpha to 1.
            sceneManager.skyColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            sceneManager.cloudColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            sceneManager.waterColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        private void EnvironmentDefault(MyReader reader)
        {
            SceneManager.Instance.defaultEnvironment = true;
        }

        private void Notification(MyReader reader)
        {
            // ShowGameMessage only writes to the log in this class.
            ShowGameMessage(reader.ReadString());
        }

        private void ChatMessage(MyReader reader)
        {
            var line = reader.ReadString();
            Debug.Log("[CHAT] " + line);
            // Before InitializePlayer creates the HUD, a chat line is only logged.
            if (HUD)
            {
                HUD.AddChat(line);
            }
        }

        /// <summary>
        /// An entity comes into being on this client: its prefab index, pose, place and ID, then
        /// the data its own client half reads (for a player, SvPlayer.InitializeParameters).
        /// </summary>
        private void AddEntity(MyReader reader)
        {
            // The fields are read in the server's order: prefab index, position, rotation, place
            // index, then ID.
            var index = reader.ReadInt32();
            var position = reader.ReadVector3();
            var rotation = reader.ReadQuaternion();
            var placeIndex = reader.ReadInt32();
            var id = reader.ReadInt32();
            var prefab = ShManager.GetEntity(index);
            // An unknown prefab index or an ID already present is logged and ignored; the rest of
            // the packet is left unread, which does no harm because the reader is reset for each
            // packet.
            if (!prefab || EntityCollections.Entities.Contains(id))
            {
                Debug.LogError($"[CLT] Cannot add entity {id} with index {index}");
                return;
            }

            // The parent is the place's transform; GetPlaceT makes places that do not yet exist.
            var entity = Instantiate(prefab, position, rotation, GetPlaceT(placeIndex));
            entity.name = prefab.name;
            // PreInitialize assigns the ID first, then the entity's client half reads its own
            // data, and only then does Initialize run.
            entity.PreInitialize(id, manager, null);
            entity.clEntity.ClEntityData(reader);
            entity.Initialize();
        }

        private void RemoveEntity(MyReader reader)
        {
            // An ID that is not found is ignored.
            EntityCollections.FindByID(reader.ReadInt32())?.Destroy();
        }

        /// <summary>
        /// A player's activation ends with what SvPlayer adds: the held item and the stance.
        /// </summary>
        private void ActivateEntity(MyReader reader)
        {
            var entity = EntityCollections.FindByID(reader.ReadInt32());
            if (!entity)
            {
                // When the entity is unknown, the remaining fields, including a player's extras,
                // are left unread.
                return;
            }

            // The entity's own activation data comes first in the packet, so the player's held
            // item and stance are read after it.
            entity.clEntity.ClActivateEntity(reader);
            if (entity is ShPlayer player)
            {
                var equipable = ShManager.GetEntity<ShEquipable>(reader.ReadInt32());
                // Equipping is skipped when the player already holds an item of the same index, so
                // its state is not reset.
                if (equipable && (!player.curEquipable || player.curEquipable.index != equipable.index))
                {
                    player.SetEquipable(equipable);
                }
                player.SetStance((StanceIndex)reader.ReadByte());
            }
        }

        private void DeactivateEntity(MyReader reader)
        {
            EntityCollections.FindByID(reader.ReadInt32())?.clEntity.ClDeactivateEntity();
        }

        private void Relocate(MyReader reader)
        {
            // C# evaluates arguments left to right, so the position is read before the rotation,
            // matching the packet order.
            EntityCollections.FindByID(reader.ReadInt32())?.clEntity.ResetTransformAndStates(reader.ReadVector3(), reader.ReadQuaternion());
        }

        /// <summary>
        /// Like SvEntity.SvReset: the entity moves, possibly into another place.
        /// </summary>
        private void ResetPosition(MyReader reader)
        {
            var entity = EntityCollections.FindByID(reader.ReadInt32());
            // All fields are read before the check on entity, although an unknown entity would
            // make that unnecessary.
            var position = reader.ReadVector3();
            var rotation = reader.ReadQuaternion();
            var placeIndex = reader.ReadInt32();
            if (entity)
            {
                entity.Reset(position, rotation, GetPlaceT(placeIndex));
            }
        }

        /// <summary>
        /// The server put what this player steers back; the client follows.
        /// </summary>
        private void TeleportControlIgnore(MyReader reader)
        {
            var position = reader.ReadVector3();
            // Whatever ActiveControlled returns is moved, so a player in a vehicle moves the
            // vehicle, not the seat.
            var controlled = myPlayer.ActiveControlled();
            if (controlled)
            {
                controlled.SetPosition(position);
            }
        }

        private void UpdateHealth(MyReader reader)
        {
            var destroyable = EntityCollections.FindByID<ShDestroyable>(reader.ReadInt32());
            var health = reader.ReadSingle();
            // Movables handle death and effects in ClUpdateHealth; other destroyables are handled
            // inline below.
            if (destroyable is ShMovable movable)
            {
                movable.clMovable.ClUpdateHealth(health, false);
            }
            else if (destroyable)
            {
                // ShDie runs only on the change from alive to at or below 0, so repeated
                // zero-health packets do not kill twice.
                if (health <= 0 && !destroyable.IsDead())
                {
                    destroyable.ShDie();
                }
                // Health is stored after ShDie, so the final value is whatever the server sent,
                // even a negative one.
                destroyable.health = health;
            }
        }

        /// <summary>
        /// The thrown object is put where it hit, so its destroy effect shows there.
        /// </summary>
        private void ThrownHit(MyReader reader)
        {
            EntityCollections.FindByID(reader.ReadInt32())?.clEntity.ResetTransformAndStates(reader.ReadVector3(), reader.ReadQuaternion());
        }

        /// <summary>
        /// A push the server gave what this player steers, for the client's own physics.
        /// </summary>
        private void Force(MyReader reader)
        {
            var force = reader.ReadVector3();
            var controlled = myPlayer.ActiveControlled();
            if (controlled)
            {
                // The push is applied to the locally simulated body; other clients see the outcome
                // through EntityState updates.
                controlled.AddForce(force);
            }
        }

        private void EntityState(MyReader reader)
        {
            var physical = EntityCollections.FindByID<ShPhysical>(reader.ReadInt32());
            var position = reader.ReadVector3();
            var rotation = reader.ReadQuaternion();
            if (physical)
            {
                // The state is passed to the client physical as its latest server state rather
                // than set directly on the transform.
                physical.clPhysical.UpdateLatestState(position, rotation);
            }
        }

        private void TransportState(MyReader reader)
        {
            var transport = EntityCollections.FindByID<ShTransport>(reader.ReadInt32());
            var state = reader.ReadByte();
            if (transport)
            {
                transport.clTransport.ClTransportState(state);
            }
        }

        /// <summary>
        /// Only the buyer is told; the transport becomes its own and locked.
        /// </summary>
        private void TransportOwner(MyReader reader)
        {
            var transport = EntityCollections.FindByID<ShTransport>(reader.ReadInt32());
            if (transport)
            {
                // Ownership is set on both sides, the transport's owner and the player's list,
                // then the lock state is shown.
                transport.owner = myPlayer;
                myPlayer.ownedTransports.Add(transport);
                transport.clTransport.ClTransportState(Utility.EntityState.Locked);
            }
        }

        private void DestroyEffect(MyReader reader)
        {
            // Ignored unless the ID is a transport on this client.
            EntityCollections.FindByID<ShTransport>(reader.ReadInt32())?.clTransport.Explode();
        }

        private void MountFire(MyReader reader)
        {
            EntityCollections.FindByID<ShMountable>(reader.ReadInt32())?.TryMountFire();
        }

        /// <summary>
        /// The server's ammo count of the mount, after it refused a shot or rearmed it.
        /// </summary>
        private void MountAmmo(MyReader reader)
        {
            var ammo = reader.ReadInt32();
            // Ignored while the player is not mounted.
            if (myPlayer.curMount)
            {
                myPlayer.curMount.ammoCount = ammo;
                HUD.UpdateMountAmmo();
            }
        }

        /// <summary>
        /// The server's ammo count after it refused a shot: the clip cannot hold more than that.
        /// </summary>
        private void ShowGunInfo(MyReader reader)
        {
            var ammo = reader.ReadInt32();
            if (myPlayer.curEquipable is ShGun gun)
            {
                // Min only ever lowers the clip. For example, with a clip of 12 and a server count
                // of 8 the clip becomes 8; with a server count of 20 it stays 12.
                gun.currentClip = Mathf.Min(gun.currentClip, ammo);
            }
            // The HUD is refreshed even when the held item is not a gun.
            HUD.UpdateAmmo();
        }

        private void AssignColor(MyReader reader)
        {
            var trigger = EntityCollections.FindByID<ShTrigger>(reader.ReadInt32());
            var color = reader.ReadColor();
            if (trigger)
            {
                trigger.clTrigger.SetColor(color);
            }
        }

        private void AssignScale(MyReader reader)
        {
            var entity = EntityCollections.FindByID(reader.ReadInt32());
            var scale = reader.ReadVector3();
            if (entity)
            {
                // The scale goes on the entity's position transform and is local, so a parent's
                // scale still multiplies it.
                entity.GetPositionT().localScale = scale;
            }
        }

        private void SetTerritory(MyReader reader)
        {
            var territory = EntityCollections.FindByID<ShTerritory>(reader.ReadInt32());
            // Both job indexes arrive as int32 and are cast to JobIndex, owner first, then
            // attacker.
            var owner = (JobIndex)reader.ReadInt32();
            var attacker = (JobIndex)reader.ReadInt32();
            if (territory)
            {
                // Passes true for the extra flag, as SetVault does for its state change.
                territory.clTerritory.ClSetTerritory(owner, attacker, true);
            }
        }

        /// <summary>
        /// Kills each side still needs in the gang war, and its seconds left on a timer.
        /// </summary>
        private void TerritoryStats(MyReader reader)
        {
            // Interpolated expressions run left to right, so the defenders' count is read before
            // the attackers'.
            ShowGameMessage($"Gang war - defenders need {reader.ReadInt32()} kills, attackers need {reader.ReadInt32()} kills");
            // The seconds arrive as an int and widen to float for ShowTimer.
            ShowTimer(reader.ReadInt32());
        }

        private void SetVault(MyReader reader)
        {
            var vault = EntityCollections.FindByID<ShVault>(reader.ReadInt32());
            var state = reader.ReadByte();
            if (vault)
            {
                vault.clVault.ClSetVault(state, true);
            }
        }

        private void CloneApartment(MyReader reader)
        {
            // Three ints are forwarded to CloneInterior in the order they were read.
            manager.CloneInterior(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        /// <summary>
        /// The buyer's apartment and the place of its own copy of the interior.
        /// </summary>
        private void UnlockObject(MyReader reader)
        {
            var apartment = EntityCollections.FindByID<ShApartment>(reader.ReadInt32());
            var placeIndex = reader.ReadInt32();
            if (apartment)
            {
                // places is indexed directly, so the place must already exist, for example made by
                // GetPlaceT for the cloned interior; an index out of range throws here.
                myPlayer.ownedApartments[apartment] = SceneManager.Instance.places[placeIndex];
            }
        }

        /// <summary>
        /// The stock and prices of a shop; the shopping menu shows them.
        /// </summary>
        private void Shop(MyReader reader)
        {
            // Shop, View and Search all use the same entity-plus-item-bytes payload and differ
            // only in which menu opens.
            OpenInventory(reader, shoppingMenu);
        }

        /// <summary>
        /// One DeltaInv change of the player's items (or, for a viewer, of the entity viewed);
        /// an open inventory menu refills that item's buttons.
        /// </summary>
        private void TransferItem(MyReader reader)
        {
            var deltaType = reader.ReadByte();
            var itemIndex = reader.ReadInt32();
            var amount = reader.ReadInt32();
            // false is passed as the last argument, unlike a locally started transfer.
            myPlayer.TransferItem(deltaType, itemIndex, amount, false);

            if (currentMenu is InventoryMenu inventoryMenu)
            {
                // Only the changed item's buttons are refilled, and only while an inventory-type
                // menu is open.
                inventoryMenu.Refill(ShManager.GetEntity<ShItem>(itemIndex));
            }
            // Runs for every item change, since ammo counts are items too.
            HUD.UpdateAmmo();
        }

        /// <summary>
        /// After the job was reset (e.g. an escaped prisoner): the item bindings fall back to
        /// the hands, inputs stop and any menu closes.
        /// </summary>
        private void ResetCharacter(MyReader reader)
        {
            // Every equipment slot is bound to the manager's hands prefab.
            for (var slot = 0; slot < myPlayer.clPlayer.equipable.Length; slot++)
            {
                myPlayer.clPlayer.ChangeEquipment(slot, manager.hands);
            }
            myPlayer.ZeroInputs();
            DestroyCurrentMenu();
        }

        private void StartEffect(MyReader reader)
        {
            myPlayer.StartEffect(reader.ReadByte());
        }

        private void Fire(MyReader reader)
        {
            EntityCollections.FindByID<ShPlayer>(reader.ReadInt32())?.Fire();
        }

        /// <summary>
        /// Players left in a last-man-standing mission; 0 ends the count.
        /// </summary>
        private void MissionCount(MyReader reader)
        {
            var count = reader.ReadInt32();
            // Zero or a negative count removes the counter if one is shown, and creates nothing.
            if (count <= 0)
            {
                if (counter)
                {
                    Destroy(counter.gameObject);
                }
                return;
            }

            // The counter is created at the first positive count and reused after that. For
            // example, 5 then 4 updates one counter, and 0 removes it.
            if (!counter)
            {
                counter = Instantiate(counterPrefab, uiRect, false);
            }
            counter.UpdateTimer(count);
        }
        #endregion

        #region Joining
        /// <summary>
        /// Bytes of assets and map the server is about to send; the loading bar counts them.
        /// </summary>
        private void LoadStart(MyReader reader)
        {
            // The total is the byte count of all assets and the map still to come; the received
            // count starts again from 0.
            transferTotal = reader.ReadInt32();
            transferReceived = 0;
            // An already open loading menu is kept rather than replaced, so its display is not
            // rebuilt.
            if (!(currentMenu is LoadingMenu))
            {
                ShowMenu(loadingMenu);
            }
        }

        /// <summary>
        /// A chunk of an asset bundle the cache lacked; once whole it is cached under its hash and
        /// loaded.
        /// </summary>
        private void AssetData(MyReader reader)
        {
            var hash = reader.ReadString();
            var length = reader.ReadInt32();
            // ReceiveChunk returns null until the asset's last chunk arrives; a hash's first chunk
            // creates its buffer.
            var buffer = ReceiveChunk(hash, length, reader.ReadBytesAndSize());
            if (buffer != null)
            {
                // The cache file is named by its hash, which lets a later visit find it.
                var path = Path.Combine(Paths.absoluteCachePath, hash);
                File.WriteAllBytes(path, buffer);
                // The bundle is loaded from the file just written, passing false for the extra
                // flag.
                SceneManager.Instance.LoadAssetBundle(path, false);
            }
        }

        /// <summary>
        /// A chunk of the map; once whole it is cached under the map hash and built.
        /// </summary>
        private void MapData(MyReader reader)
        {
            var length = reader.ReadInt32();
            var buffer = ReceiveChunk(string.Empty, length, reader.ReadBytesAndSize());
            if (buffer != null)
            {
                var sceneManager = SceneManager.Instance;
                // Kept in memory for LoadMap, which reads it from sceneManager.mapData.
                sceneManager.mapData = buffer;
                // Cached under the map's own path, so a later join with a matching hash can skip
                // the download.
                File.WriteAllBytes(sceneManager.GetMapCachePath(), buffer);
                LoadMap();
            }
        }

        /// <summary>
        /// Collects the chunks of one transfer (key "" is the map); returns the data when the
        /// last one came.
        /// </summary>
        private byte[] ReceiveChunk(string key, int length, byte[] chunk)
        {
            if (!transfers.TryGetValue(key, out var stream))
            {
                // The stream's capacity is preset to the announced length; the length given with a
                // key's first chunk sets that capacity.
                stream = new MemoryStream(length);
                transfers[key] = stream;
            }
            stream.Write(chunk, 0, chunk.Length);
            // Progress counts bytes across all transfers, matching the single total from
            // LoadStart.
            transferReceived += chunk.Length;
            (currentMenu as LoadingMenu)?.Refresh();

            // A transfer is complete once its stream reaches the announced length. For example,
            // with a length of 100000 and chunks of 60000 and 40000, the second call returns the
            // data.
            if (stream.Length < length)
            {
                return null;
            }
            // The key is removed, so a later transfer under the same key starts a new stream.
            transfers.Remove(key);
            // Makes sure the cache folder exists before the caller writes into it; this does
            // nothing when the folder already exists.
            Directory.CreateDirectory(Paths.absoluteCachePath);
            return stream.ToArray();
        }

        /// <summary>
        /// Builds the map objects the server sent (see SvManager.StartServer): per object its
        /// prefab index, then what its Parameters read; then one place per interior.
        /// </summary>
        private void LoadMap()
        {
            var sceneManager = SceneManager.Instance;
            // Runs before any map object is instantiated.
            sceneManager.FinishCustomAssets();

            var data = sceneManager.mapData;
            // The map is copied into the shared packet buffer, overwriting the current packet,
            // which is why InitializePlayer reads its fields first. The map must fit in
            // readBuffer, or Array.Copy throws.
            Array.Copy(data, Buffers.readBuffer, data.Length);
            Buffers.reader.SeekZero();
            // Each record is an int prefab index followed by that object's parameter bytes; the
            // loop runs until every byte is consumed.
            while (Buffers.reader.Position() < data.Length)
            {
                var index = Buffers.reader.ReadInt32();
                // An unknown index stops the whole load: MapLoaded is not called and mapLoaded
                // stays false.
                if (!sceneManager.prefabCollection.TryGetValue(index, out string path))
                {
                    Debug.LogError("[CLT] Cannot find prefab with index " + index);
                    return;
                }

                var instance = Instantiate(sceneManager.GetPrefab(path));
                instance.name = Paths.ResourceFilename(path);
                // A prefab with a Serialized component reads its own Parameters; any other prefab
                // uses a generic PrefabParameters.
                var parameters = instance.GetComponent<Serialized>() is Serialized serialized ? serialized.Parameters : new PrefabParameters(instance);
                // The parameters are first read from the buffer, then applied to the instance.
                parameters.ReadBytes(instance);
                parameters.UpdateObject(instance);
            }

            sceneManager.MapLoaded();
            // places is rebuilt from the scene's children after the map, and GetPlaceT(0) makes
            // sure place 0 exists.
            sceneManager.places.Clear();
            GetPlaceT(0);
            mapLoaded = true;
        }

        /// <summary>
        /// The place of that index; places the map data did not reach (only entities in them)
        /// are made here, as on the server one per interior.
        /// </summary>
        private Transform GetPlaceT(int placeIndex)
        {
            var sceneManager = SceneManager.Instance;
            // SetMinInteriors is called with the index first, so the children up to that place
            // exist before they are wrapped.
            sceneManager.SetMinInteriors(placeIndex);
            // Only the children not yet wrapped get a Place. For example, with 1 place and 3
            // children, children 1 and 2 are added.
            for (var i = sceneManager.places.Count; i < sceneManager.mTransform.childCount; i++)
            {
                sceneManager.places.Add(new Place(sceneManager.mTransform.GetChild(i)));
            }
            // The index must still be below the place count here; a negative index throws.
            return sceneManager.places[placeIndex].mTransform;
        }

        /// <summary>
        /// The client's own player, after the assets and the map: the game starts, and the server
        /// is told so it sends the rest of the world.
        /// </summary>
        private void InitializePlayer(MyReader reader)
        {
            var index = reader.ReadInt32();
            var position = reader.ReadVector3();
            var rotation = reader.ReadQuaternion();
            var placeIndex = reader.ReadInt32();
            var id = reader.ReadInt32();
            // The player data is read before a cached map is built, which reuses the read
            // buffer; the player takes its place after it.
            var prefab = ShManager.GetEntity<ShPlayer>(index);
            // The player is created without a parent; SetParent attaches it after the map and its
            // places exist.
            myPlayer = Instantiate(prefab, position, rotation);
            myPlayer.name = prefab.name;
            myPlayer.clPlayer.ClEntityData(reader);
            // The item bytes are the last read from the packet, done before LoadMap overwrites the
            // shared buffer.
            var items = reader.ReadBytesAndSize();

            // A cached map is built now, after the assets that came or were cached.
            if (!mapLoaded)
            {
                LoadMap();
            }

            // SetParent, PreInitialize, the isMain flag and then Initialize run in that order, so
            // Initialize already sees the player as this client's own.
            myPlayer.SetParent(GetPlaceT(placeIndex));
            myPlayer.PreInitialize(id, manager, null);
            myPlayer.clPlayer.isMain = true;
            myPlayer.Initialize();
            // Items are applied after Initialize, from the bytes saved above.
            myPlayer.DeserializeShop(items);

            HUD = Instantiate(hudPrefab, uiRect, false);
            HUD.Initialize(this);
            MainCamera.Instance.target = myPlayer.GetRotationT();
            // Only an evaluator made before this point needs the player variables; one made later
            // gets them in Compiler.
            compiler?.SetPlayerVariables(myPlayer);
            DiscordController.Instance.SetUsername(myPlayer.username);
            // The page opens only if the server enabled it and the local browser server file
            // exists.
            if (cefEnabled && File.Exists(Paths.absoluteCefServerPath))
            {
                WebBrowser.Instance.Initialize(this);
                WebBrowser.Instance.SendNavigateEvent(httpAddress + Paths.publicHttpCef);
            }

            // From here Update handles game keys, IsChatting can be true and ReadKeys runs.
            ShManager.gameStarted = true;
            DestroyCurrentMenu();
            // Loaded tells the server the client is ready, and it then sends the rest of the
            // world.
            SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Loaded);
            Debug.Log("[CLT] In game as " + myPlayer.username);
        }

        private void Permissions(MyReader reader)
        {
            // The six flags are read in the server's order and replace the earlier values.
            hasVoteStartPermission = reader.ReadBoolean();
            hasKickPermission = reader.ReadBoolean();
            hasBanPermission = reader.ReadBoolean();
            hasRestrainPermission = reader.ReadBoolean();
            hasTeleportPermission = reader.ReadBoolean();
            hasRemoveJobPermission = reader.ReadBoolean();
        }

        private void Stats(MyReader reader)
        {
            // The four floats go to UpdateStats in the order they were read.
            HUD.UpdateStats(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        private void ServerInfo(MyReader reader)
        {
            // The server's info string is passed to the menu as its only argument.
            ShowMenu(serverInfoMenu, reader.ReadString());
        }
        #endregion

        #region Players
        private void Jump(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            if (player)
            {
                player.Jump();
            }
        }

        private void Stance(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            // The stance is read before the check on player, keeping the read order fixed.
            var stance = (StanceIndex)reader.ReadByte();
            if (player)
            {
                player.SetStance(stance);
            }
        }

        private void SetEquipable(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var equipable = ShManager.GetEntity<ShEquipable>(reader.ReadInt32());
            if (player && equipable)
            {
                player.SetEquipable(equipable);
                // Only this client's own player updates the HUD's ammo.
                if (player == myPlayer)
                {
                    HUD.UpdateAmmo();
                }
            }
        }

        private void SetWearable(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var wearable = ShManager.GetEntity<ShWearable>(reader.ReadInt32());
            if (player && wearable)
            {
                player.SetWearable(wearable);
            }
        }

        private void Reload(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            // Ignored unless that player holds a gun.
            if (player && player.curEquipable is ShGun gun)
            {
                gun.ReloadStart();
            }
        }

        private void Mount(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var mountable = EntityCollections.FindByID<ShMountable>(reader.ReadInt32());
            // The seat index arrives as one byte, after the two IDs.
            var seat = reader.ReadByte();
            if (player && mountable)
            {
                player.Mount(mountable, seat);
                // After the own player mounts, the HUD switches to the mount's health and ammo.
                if (player == myPlayer)
                {
                    HUD.UpdateMountHealth();
                    HUD.UpdateMountAmmo();
                }
            }
        }

        private void Dismount(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            // Ignored when the player is not mounted.
            if (player && player.curMount)
            {
                player.Dismount();
                if (player == myPlayer)
                {
                    // After the own player dismounts, the HUD drops the mount's health and ammo.
                    HUD.UpdateMountHealth();
                    HUD.UpdateMountAmmo();
                }
            }
        }

        private void SetSiren(MyReader reader)
        {
            var vehicle = EntityCollections.FindByID<ShEmergencyVehicle>(reader.ReadInt32());
            var siren = reader.ReadBoolean();
            if (vehicle)
            {
                // The siren is set to exactly the received on or off value, not toggled.
                vehicle.clEmergencyVehicle.SetSiren(siren);
            }
        }

        private void Horn(MyReader reader)
        {
            EntityCollections.FindByID<ShMountable>(reader.ReadInt32())?.clMountable.PlayAlert();
        }

        /// <summary>
        /// A player's voice, played from that player; the HUD shows who speaks.
        /// </summary>
        private void VoiceChat(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var data = reader.ReadBytesAndSize();
            // Playback needs a known player, non-null data and a volume above 0; otherwise the
            // packet is dropped.
            if (player && data != null && VoiceVolume > 0)
            {
                player.clPlayer.PlayVoice(data, VoiceVolume);
                HUD.ShowSpeaker(player.username);
            }
        }

        /// <summary>
        /// A timed action of the player; 0 ends it.
        /// </summary>
        private void Progress(MyReader reader)
        {
            var duration = reader.ReadSingle();
            // Any new duration replaces the current bar, and 0 or below only removes it.
            if (progressBar)
            {
                Destroy(progressBar.gameObject);
            }
            if (duration > 0)
            {
                progressBar = Instantiate(progressBarPrefab, uiRect, false);
                progressBar.Initialize(duration);
            }
        }

        private void Timescale(MyReader reader)
        {
            // This sets Unity's global time scale, which also scales Time.time, the clock used by
            // offense ages and the offline server deadline.
            Time.timeScale = reader.ReadSingle();
        }

        /// <summary>
        /// A kick vote names a player ID, a mission vote a mission index.
        /// </summary>
        private void StartVote(MyReader reader)
        {
            var voteIndex = reader.ReadByte();
            var id = reader.ReadInt32();
            if (votePanel)
            {
                Destroy(votePanel.gameObject);
            }
            // Any vote already open is replaced by the new one.
            votePanel = Instantiate(voteIndex == VoteIndex.Kick ? (VotePanel)voteKickPanel : voteMissionPanel, uiRect, false);
            votePanel.Initialize(manager, id);
        }

        private void VoteUpdate(MyReader reader)
        {
            var yes = reader.ReadInt32();
            var no = reader.ReadInt32();
            // Ignored when no vote panel is open.
            if (votePanel)
            {
                votePanel.UpdateResult(yes, no);
            }
        }

        private void SetJob(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var jobIndex = reader.ReadInt32();
            if (player)
            {
                // The job is looked up in the player's jobs by the index cast to JobIndex; an
                // index that is not there throws.
                player.job = player.jobs[(JobIndex)jobIndex];
                if (player == myPlayer)
                {
                    // Only this client's own player runs the client-side job setup.
                    player.job.SetJobClient();
                }
            }
        }

        private void WantedLevel(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var level = reader.ReadInt32();
            if (player)
            {
                // The level is stored as received.
                player.wantedLevel = level;
            }
        }

        /// <summary>
        /// A player's record, 11 bytes an offense (see SvPlayer.SendOffenses); show opens the
        /// crime menu on it.
        /// </summary>
        private void Offenses(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var bytes = reader.ReadBytesAndSize();
            var show = reader.ReadBoolean();
            if (!player)
            {
                return;
            }

            // Offsets in each record: byte 0 is passed first, bytes 1 to 4 are the age, bytes 5 to
            // 8 are the witness ID, byte 9 is passed fourth, and byte 10 is the disguised flag.
            const int size = Sizes.Byte + Sizes.Time + Sizes.ID + Sizes.Byte + Sizes.Byte;
            var word = new byte[4];
            // The record replaces the player's list as a whole.
            player.offenses.Clear();
            // Only whole records are read. For example, 25 bytes give records at 0 and 11, and the
            // last 3 bytes are ignored.
            for (var i = 0; i + size <= bytes.Length; i += size)
            {
                Array.Copy(bytes, i + 1, word, 0, 4);
                // The age is turned into a local timestamp, Time.time minus the age, so the time
                // since the offense matches the server's.
                var age = MyConverter.ToSingle(word);
                Array.Copy(bytes, i + 5, word, 0, 4);
                // The witness is null when that ID is not on this client.
                var witness = EntityCollections.FindByID<ShPlayer>(MyConverter.ToInt32(word));
                player.offenses.Add(new Offense(bytes[i], Time.time - age, witness, bytes[i + 9], null) { disguised = bytes[i + 10] == 1 });
            }

            if (show)
            {
                ShowCrimeMenu(player);
            }
        }
        #endregion

        #region Inventory
        private void View(MyReader reader)
        {
            // Opens the view menu for an entity's items.
            OpenInventory(reader, viewMenu);
        }

        private void Search(MyReader reader)
        {
            OpenInventory(reader, searchingMenu);
        }

        /// <summary>
        /// The other entity's items (as ShEntity.SerializeShop) in the menu of this kind.
        /// </summary>
        private void OpenInventory(MyReader reader, InventoryMenu menu)
        {
            var entity = EntityCollections.FindByID(reader.ReadInt32());
            // The item bytes are read even when the entity is unknown, but they are used only for
            // a known one.
            var bytes = reader.ReadBytesAndSize();
            if (entity)
            {
                // The menu open before clears the items of its own entity when it goes.
                DestroyCurrentMenu();
                // The items are loaded onto the entity before otherwise and the menu opens, so the
                // menu fills from them.
                entity.DeserializeShop(bytes);
                myPlayer.otherEntity = entity;
                ShowMenu(menu);
            }
        }

        /// <summary>
        /// This player is searched: what is taken shows as its trade items.
        /// </summary>
        private void Searched(MyReader reader)
        {
            // Closes whatever was open, then records the searcher as the other entity for the
            // searched menu.
            DestroyCurrentMenu();
            myPlayer.otherEntity = EntityCollections.FindByID(reader.ReadInt32());
            ShowMenu(searchedMenu);
        }

        /// <summary>
        /// The server ended the dealing; the menu goes without telling it back.
        /// </summary>
        private void StopInventory(MyReader reader)
        {
            // Only an inventory-type menu is closed; any other menu stays open.
            if (currentMenu is InventoryMenu)
            {
                currentMenu.DestroyMenu();
            }
            // The other entity and this player's trade lock are reset even when no menu was open.
            myPlayer.otherEntity = null;
            myPlayer.lockedTrade = false;
        }

        private void TradeRequest(MyReader reader)
        {
            var player = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            if (player)
            {
                // Only a notice is shown; the trade itself starts with the Trade packet.
                ShowGameMessage(player.username + " wants to trade");
            }
        }

        private void Trade(MyReader reader)
        {
            var other = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            if (other)
            {
                // Both players' locks are cleared before the trade menu opens, so each trade
                // starts unconfirmed.
                DestroyCurrentMenu();
                myPlayer.otherEntity = other;
                myPlayer.lockedTrade = false;
                other.lockedTrade = false;
                ShowMenu(tradeMenu);
            }
        }

        private void ConfirmTrade(MyReader reader)
        {
            var trader = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            var locked = reader.ReadBoolean();
            if (trader)
            {
                // The lock can belong to either side; the trade menu is refilled if it is open.
                trader.lockedTrade = locked;
                RefreshListMenu<TradeMenu>();
            }
        }

        private void ATM(MyReader reader)
        {
            var balance = reader.ReadInt32();
            // An open ATM menu only gets the new balance; otherwise a new one opens with it.
            if (currentMenu is ATMMenu atm)
            {
                atm.SetBalance(balance);
            }
            else
            {
                ShowMenu(atmMenu, balance);
            }
        }

        private void RemoveApartment(MyReader reader)
        {
            var apartment = EntityCollections.FindByID<ShApartment>(reader.ReadInt32());
            if (apartment)
            {
                // Only the own player's list is changed; an unknown apartment ID is ignored.
                myPlayer.ownedApartments.Remove(apartment);
            }
        }

        /// <summary>
        /// A request to this mayor: the requester and the index of the requested item.
        /// </summary>
        private void AddRequest(MyReader reader)
        {
            var requester = EntityCollections.FindByID<ShPlayer>(reader.ReadInt32());
            // The RequestItem is built from the index even when the requester is unknown.
            var request = new RequestItem(manager, reader.ReadInt32());
            if (requester)
            {
                myPlayer.requests.Add(new KeyValuePair<ShPlayer, RequestItem>(requester, request));
                // The message uses the item's name, so the index must resolve to an item.
                ShowGameMessage(requester.username + " requests " + request.item.itemName);
                RefreshListMenu<RequestsMenu>();
            }
        }

        private void RemoveRequest(MyReader reader)
        {
            var id = reader.ReadInt32();
            // Removes that requester's entries and any entry whose requester has since been
            // destroyed.
            myPlayer.requests.RemoveAll(x => !x.Key || x.Key.ID == id);
            RefreshListMenu<RequestsMenu>();
        }
        #endregion

        #region Menus
        public void ShowGameMessage(string message)
        {
            // Messages go only to the log here.
            Debug.Log("[CLT] " + message);
        }

        /// <summary>
        /// Replaces the open menu with a new copy of the prefab. The copy is current before its
        /// Initialize runs, since list buttons read currentMenu while it fills them.
        /// </summary>
        public Menu ShowMenu(Menu menu, params object[] args)
        {
            // The open menu and any action menu are both removed before the new copy is made.
            DestroyCurrentMenu();
            DestroyActionMenu();
            currentMenu = Instantiate(menu, uiRect, false);
            // Every menu frees the cursor.
            ClientCursor = true;
            if (currentMenu is InputMenu)
            {
                // With Other set, Update's game keys and the player's key reading stay off while
                // the menu takes text.
                typingState = TypingState.Other;
            }
            currentMenu.Initialize(manager, args);
            return currentMenu;
        }

        public void DestroyCurrentMenu()
        {
            if (currentMenu)
            {
                // Nothing happens when no menu is open.
                currentMenu.DestroyMenu();
            }
        }

        /// <summary>
        /// Back from a game, the feedback prompt comes first until the player chose not to be
        /// asked again.
        /// </summary>
        public void ShowMainMenu()
        {
            if (leftGame && PlayerPrefs.GetInt(PrefsKey.dontAskKey, 0) == 0)
            {
                // Cleared here, so the prompt appears once per game left; the next main menu goes
                // straight to mainMenu.
                leftGame = false;
                ShowMenu(feedbackMenu);
            }
            else
            {
                ShowMenu(mainMenu);
            }
        }

        public void ShowPauseMenu()
        {
            ShowMenu(pauseMenu);
        }

        public void ShowAdminMenu()
        {
            ShowMenu(adminMenu);
        }

        public void ShowMissionsMenu()
        {
            ShowMenu(missionsMenu);
        }

        public void ShowPlayerKickMenu(ShPlayer player)
        {
            ShowMenu(playerKickMenu, player);
        }

        public void ShowPlayerBanMenu(ShPlayer player)
        {
            ShowMenu(playerBanMenu, player);
        }

        public void ShowCrimeMenu(ShPlayer player)
        {
            ShowMenu(crimeMenu, player);
        }

        public void ShowEquipmentInventory()
        {
            ShowMenu(equipmentMenu);
        }

        public void ShowFurnitureInventory()
        {
            ShowMenu(furnitureMenu);
        }

        public void ShowRequestsMenu()
        {
            ShowMenu(requestsMenu);
        }

        public void ShowRequestItemsMenu()
        {
            ShowMenu(requestItemsMenu);
        }

        public void ShowPhoneMenu()
        {
            ShowMenu(phoneMenu);
        }

        /// <summary>
        /// Refills the open menu when it is a T, e.g. the inventory after a wearable changed.
        /// </summary>
        public void RefreshListMenu<T>() where T : ListMenu
        {
            if (currentMenu is T listMenu)
            {
                listMenu.Refill();
            }
        }

        /// <summary>
        /// The actions of a list button, at the pointer.
        /// </summary>
        public void ButtonActionMenu(ClActionable target)
        {
            // Any earlier action menu is removed first. The cursor is not changed here, because
            // this is reached from buttons in menus that already free it.
            DestroyActionMenu();
            var menu = Instantiate(buttonActionMenu, uiRect, false);
            actionMenu = menu;
            // The menu opens at the mouse position.
            menu.InitializeButtonActionMenu(manager, target, Input.mousePosition);
        }

        /// <summary>
        /// The actions of the entity in front of the camera (if any) and of the player itself.
        /// </summary>
        private void ShowEntityActionMenu()
        {
            ShEntity target = null;
            var cameraT = MainCamera.Instance.worldCameraT;
            // Casts at most 8 units along the camera's forward direction on all layers and takes
            // the first collider hit.
            if (Physics.Raycast(cameraT.position, cameraT.forward, out RaycastHit hit, 8f, Physics.AllLayers))
            {
                // GetComponentInParent maps a child collider to its entity; a hit on something
                // that is not an entity leaves the target null.
                target = hit.collider.GetComponentInParent<ShEntity>();
            }

            var menu = Instantiate(entityActionMenu, uiRect, false);
            actionMenu = menu;
            // The cursor is freed for the action menu even though no full menu is open.
            ClientCursor = true;
            menu.InitializeEntityActionMenu(manager, target);
        }

        public void DestroyActionMenu()
        {
            if (actionMenu)
            {
                Destroy(actionMenu.gameObject);
                actionMenu = null;
                // After the action menu closes, the cursor stays free only if a full menu is still
                // open; during play it locks again.
                ClientCursor = currentMenu;
            }
        }

        /// <summary>
        /// A countdown on screen, replacing the last one.
        /// </summary>
        private void ShowTimer(float seconds)
        {
            // Any earlier timer is removed, so only one countdown shows.
            if (timer)
            {
                Destroy(timer.gameObject);
            }
            timer = Instantiate(timerPrefab, uiRect, false);
            timer.Initialize(seconds);
        }

        /// <summary>
        /// Share of the map and asset bytes received so far; 1 when nothing has to come.
        /// </summary>
        public float LoadedFraction()
        {
            // For example, 500000 of 2000000 bytes gives 0.25. A total of 0 gives 1, so the bar is
            // full when nothing has to come.
            return transferTotal > 0 ? (float)transferReceived / transferTotal : 1f;
        }
        #endregion
    }
}
