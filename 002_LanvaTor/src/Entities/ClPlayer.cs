using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Client side of a player: the local player (isMain) with its camera mode, item bindings and
    /// the actions of its own action menu; the animator and skin for every player.
    /// </summary>
    public class ClPlayer : ClMovable
    {
        [SerializeField] protected ShPlayer player;

        public Animator animator;
        /// <summary>
        /// The body mesh whose bones worn clothes are bound to.
        /// </summary>
        public SkinnedMeshRenderer skinnedMesh;
        /// <summary>
        /// Plays what this player says in voice chat.
        /// </summary>
        public AudioSource voiceSource;

        [NonSerialized] public bool isMain;
        [NonSerialized] public CameraMode cameraMode;
        /// <summary>
        /// The items bound to the Equipment1 to Equipment4 keys; hands fill an empty slot.
        /// </summary>
        [NonSerialized] public ShEquipable[] equipable;

        // What the AddEntity data holds until Initialize, when the jobs exist
        private int jobIndex;
        private int equipableIndex;
        private byte[] wearableIndices;

        // Voice chat: 16-bit samples at this rate; the main player's recording and how far it was sent
        private const int voiceFrequency = 16000;
        private AudioClip voiceClip;
        private int voicePosition;

        /// <summary>
        /// The player slots of SvPlayer.InitializeParameters, in its order.
        /// </summary>
        public override void ClEntityData(MyReader reader)
        {
            base.ClEntityData(reader);

            player.username = reader.ReadString();
            player.steamID = reader.ReadString();
            player.isHuman = reader.ReadBoolean();
            jobIndex = reader.ReadInt32();
            equipableIndex = reader.ReadInt32();
            wearableIndices = reader.ReadBytesAndSize();
            player.SetStance((StanceIndex)reader.ReadByte());
            player.wantedLevel = reader.ReadInt32();
        }

        public override void Initialize()
        {
            equipable = new ShEquipable[4];
            for (var slot = 0; slot < equipable.Length; slot++)
            {
                equipable[slot] = player.manager.hands;
            }

            base.Initialize();

            player.job = player.jobs[(JobIndex)jobIndex];
            player.SetEquipable(ShManager.GetEntity<ShEquipable>(equipableIndex));

            // Four bytes a wearable type, -1 for none.
            var word = new byte[Sizes.Index];
            for (var i = 0; wearableIndices != null && i + Sizes.Index <= wearableIndices.Length; i += Sizes.Index)
            {
                Array.Copy(wearableIndices, i, word, 0, Sizes.Index);
                var wearable = ShManager.GetEntity<ShWearable>(MyConverter.ToInt32(word));
                if (wearable)
                {
                    player.SetWearable(wearable);
                }
            }

            if (isMain)
            {
                StartCoroutine(SendUpdates());
            }
        }

        /// <summary>
        /// The main player's movement for the server, at the rate the server sends states
        /// (sendRate): input and mode when they change; on foot its own position and rotation,
        /// mounted the mount's while driving and its own look, each when it changed.
        /// </summary>
        private IEnumerator SendUpdates()
        {
            var delay = new WaitForSeconds(1f / player.sendRate);
            var input = player.input;
            var mode = player.mode;
            var position = player.GetPosition();
            var rotation = player.GetRotation();
            var look = rotation;
            while (true)
            {
                yield return delay;

                if (player.input != input || player.mode != mode)
                {
                    input = player.input;
                    mode = player.mode;
                    clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.UpdateInput, input, mode);
                }

                var controlled = player.ActiveControlled();
                if (controlled && (controlled.GetPosition() != position || controlled.GetRotation() != rotation))
                {
                    position = controlled.GetPosition();
                    rotation = controlled.GetRotation();
                    clManager.SendToServer(Channel.Unreliable, (byte)(player.curMount ? ReceiveOpcodes.UpdateTransport : ReceiveOpcodes.UpdatePlayer), position, rotation);
                }

                if (player.curMount && player.GetRotation() != look)
                {
                    look = player.GetRotation();
                    clManager.SendToServer(Channel.Unreliable, (byte)ReceiveOpcodes.UpdateRotation, look);
                }
            }
        }

        /// <summary>
        /// The main player's keys, each frame in game (ClManager.Update): the input and mode, which
        /// SendUpdates hands on, none while a menu is open or the player types; then the key presses.
        /// </summary>
        public void ReadKeys(bool playing)
        {
            player.TrySetInput(Axis(playing, InputType.Forward, InputType.Backward), Axis(playing, InputType.YawRight, InputType.YawLeft), Axis(playing, InputType.Right, InputType.Left));
            if (player.mode != MoveMode.Swim)
            {
                player.mode = Held(playing, InputType.Zoom) ? MoveMode.Zoom : Held(playing, InputType.Slow) ? MoveMode.Negative
                    : Held(playing, InputType.Fast) ? MoveMode.Positive : MoveMode.Normal;
            }

            RecordVoice(Held(playing, InputType.VoiceChat));

            if (!playing)
            {
                return;
            }

            if (clManager.GetButtonDown(InputType.Fire))
            {
                player.Fire();
            }

            // The own body jumps as the server's SvJump makes it
            if (clManager.GetButtonDown(InputType.Jump) && !player.curMount && player.IsMobile())
            {
                player.Jump();
                clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Jump);
            }

            if (clManager.GetButtonDown(InputType.Crouch))
            {
                clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Stance, (byte)(player.GetStanceIndex() == StanceIndex.Crouch ? StanceIndex.Stand : StanceIndex.Crouch));
            }

            if (clManager.GetButtonDown(InputType.Reload))
            {
                clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Reload);
            }

            for (var slot = 0; slot < equipable.Length; slot++)
            {
                TrySetEquipable(InputType.Equipment1 + slot, equipable[slot]);
            }
            TrySetEquipable(InputType.Hands, player.manager.hands);
            TrySetEquipable(InputType.Surrender, player.manager.surrender);

            if (clManager.GetButtonDown(InputType.Alert) && player.curMount)
            {
                player.curMount.clMountable.PlayAlert();
            }

            // F1 to F12, by their number
            for (var key = 0; key < 12; key++)
            {
                if (Input.GetKeyDown(KeyCode.F1 + key))
                {
                    clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.FunctionKey, (byte)(key + 1));
                }
            }
        }

        /// <summary>
        /// While speaking, sends what the microphone recorded since the last send as 16-bit samples.
        /// </summary>
        private void RecordVoice(bool speaking)
        {
            if (!speaking)
            {
                if (voiceClip)
                {
                    Microphone.End(null);
                    voiceClip = null;
                }
                return;
            }

            if (!voiceClip)
            {
                voiceClip = Microphone.Start(null, true, 1, voiceFrequency);
                voicePosition = 0;
            }

            var position = Microphone.GetPosition(null);
            var samples = new float[(position - voicePosition + voiceClip.samples) % voiceClip.samples];
            if (samples.Length == 0)
            {
                return;
            }
            voiceClip.GetData(samples, voicePosition);
            voicePosition = position;

            var data = new byte[samples.Length * 2];
            for (var i = 0; i < samples.Length; i++)
            {
                var sample = (short)(Mathf.Clamp(samples[i], -1f, 1f) * short.MaxValue);
                data[2 * i] = (byte)sample;
                data[2 * i + 1] = (byte)(sample >> 8);
            }
            clManager.SendToServer(Channel.Unreliable, (byte)ReceiveOpcodes.VoiceChat, data);
        }

        /// <summary>
        /// Plays a voice packet's 16-bit samples from this player.
        /// </summary>
        public void PlayVoice(byte[] data, float volume)
        {
            var samples = new float[data.Length / 2];
            for (var i = 0; i < samples.Length; i++)
            {
                samples[i] = (short)(data[2 * i] | data[2 * i + 1] << 8) / (float)short.MaxValue;
            }
            var clip = AudioClip.Create("Voice", samples.Length, 1, voiceFrequency, false);
            clip.SetData(samples, 0);
            voiceSource.clip = clip;
            voiceSource.volume = volume;
            voiceSource.Play();
        }

        private void TrySetEquipable(InputType key, ShEquipable item)
        {
            if (clManager.GetButtonDown(key))
            {
                clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TrySetEquipable, item.index);
            }
        }

        private bool Held(bool playing, InputType type) => playing && Input.GetKey(clManager.inputButtons[(int)type].key);

        private float Axis(bool playing, InputType positive, InputType negative) => (Held(playing, positive) ? 1f : 0f) - (Held(playing, negative) ? 1f : 0f);

        /// <summary>
        /// The actions on another player; each test mirrors the server's own refusal.
        /// </summary>
        public override void RefreshActions()
        {
            actions.Add(new Utility.Action(ClManager.playerButtons.deliverItem, DeliverItemTest, () => Send(ReceiveOpcodes.DeliverItem)));
            actions.Add(new Utility.Action(ClManager.playerButtons.requestItemsMenu, RequestItemsMenuTest, () => clManager.ShowRequestItemsMenu()));
            actions.Add(new Utility.Action(ClManager.playerButtons.invite, InviteTest, () => Send(ReceiveOpcodes.Invite)));
            actions.Add(new Utility.Action(ClManager.playerButtons.kickOut, KickOutTest, () => Send(ReceiveOpcodes.KickOut)));
            actions.Add(new Utility.Action(ClManager.playerButtons.getJob, GetJobTest, () => Send(ReceiveOpcodes.GetJob)));
            actions.Add(new Utility.Action(ClManager.playerButtons.quitJob, QuitJobTest, () => Send(ReceiveOpcodes.QuitJob)));
            actions.Add(new Utility.Action(ClManager.playerButtons.tradeRequest, TradeRequestTest, () => Send(ReceiveOpcodes.TradeRequest)));
            actions.Add(new Utility.Action(ClManager.playerButtons.handsUp, HandsUpTest, () => Send(ReceiveOpcodes.HandsUp)));
            actions.Add(new Utility.Action(ClManager.playerButtons.search, SearchTest, () => Send(ReceiveOpcodes.Search)));
            actions.Add(new Utility.Action(ClManager.playerButtons.restrict, RestrictTest, () => Send(ReceiveOpcodes.Restrict)));
            actions.Add(new Utility.Action(ClManager.playerButtons.unrestrict, UnrestrictTest, () => Send(ReceiveOpcodes.Unrestrict)));
            actions.Add(new Utility.Action(ClManager.playerButtons.free, SearchTest, () => Send(ReceiveOpcodes.Free)));
            actions.Add(new Utility.Action(ClManager.playerButtons.showCrimes, null, () => Send(ReceiveOpcodes.ShowCrimes)));
            actions.Add(new Utility.Action(ClManager.playerButtons.embark, EmbarkTest, EmbarkAction));
            actions.Add(new Utility.Action(ClManager.playerButtons.disembark, DisembarkTest, () => Send(ReceiveOpcodes.Disembark)));
            actions.Add(new Utility.Action(ClManager.playerButtons.placeInJail, PlaceInJailTest, () => Send(ReceiveOpcodes.PlaceInJail)));
            actions.Add(new Utility.Action(ClManager.playerButtons.drugTest, LawTest, () => Send(ReceiveOpcodes.DrugTest)));
            base.RefreshActions();
        }

        /// <summary>
        /// The opcode with this player's ID, as the server's handlers read it.
        /// </summary>
        protected void Send(ReceiveOpcodes opcode) => clManager.SendToServer(Channel.Reliable, (byte)opcode, entity.ID);

        protected bool DeliverItemTest() => clManager.myPlayer.job is RandomTargetJob && player != clManager.myPlayer;

        protected bool RequestItemsMenuTest() => player.job is Mayor && player != clManager.myPlayer;

        protected bool InviteTest() => player.isHuman && KickOutTest();

        protected bool KickOutTest() => clManager.myPlayer.ownedApartments.Count > 0 && player != clManager.myPlayer;

        protected bool GetJobTest() => !player.isHuman && player.job.jobIndex != clManager.myPlayer.job.jobIndex;

        protected bool QuitJobTest() => !player.isHuman && player.job.jobIndex == clManager.myPlayer.job.jobIndex
            && clManager.myPlayer.job.jobIndex != JobIndex.Citizen && !(clManager.myPlayer.job is Prisoner);

        protected bool TradeRequestTest() => player != clManager.myPlayer && player.IsMobile() && clManager.myPlayer.IsMobile();

        protected bool HandsUpTest() => player != clManager.myPlayer && player.IsMobile() && clManager.myPlayer.curEquipable is ShWeapon;

        /// <summary>
        /// Search and free: a restrained player, by a free one.
        /// </summary>
        protected bool SearchTest() => player.IsRestrained() && clManager.myPlayer.IsMobile();

        /// <summary>
        /// A restraint's own restrained item swaps to the restricted one, which has no restraint,
        /// and back.
        /// </summary>
        protected bool RestrictTest() => player.curEquipable is ShRestrained restrained && restrained.otherRestrained && restrained.restraint;

        protected bool UnrestrictTest() => player.curEquipable is ShRestrained restrained && restrained.otherRestrained && !restrained.restraint;

        /// <summary>
        /// A restrained player on foot is seated in a free back seat of the mount the local
        /// player rides.
        /// </summary>
        protected bool EmbarkTest() => SearchTest() && !player.curMount && clManager.myPlayer.curMount
            && Array.FindIndex(clManager.myPlayer.curMount.occupants, 1, x => !x) > 0;
        protected void EmbarkAction() => clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Embark, clManager.myPlayer.curMount.ID, entity.ID);

        protected bool DisembarkTest() => player.curMount && SearchTest();

        protected bool LawTest() => player != clManager.myPlayer && clManager.myPlayer.job.info.groupIndex == GroupIndex.LawEnforcement;

        protected bool PlaceInJailTest() => player.IsRestrained() && LawTest();

        public bool IsFirstPerson()
        {
            return cameraMode == CameraMode.FirstPerson;
        }

        public void ChangeEquipment(int slot, ShEquipable item)
        {
            equipable[slot] = item;
        }

        /// <summary>
        /// Worn clothes are authored on the body's rig, so they take its bones.
        /// </summary>
        public void AssignToActor(SkinnedMeshRenderer wearableMesh)
        {
            wearableMesh.bones = skinnedMesh.bones;
            wearableMesh.rootBone = skinnedMesh.rootBone;
        }

        public void SendWearable(int wearableIndex)
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.SetWearable, wearableIndex);
        }

        public bool DismountTest()
        {
            return player.curMount;
        }

        public void DismountAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Dismount);
        }

        /// <summary>
        /// On foot, free, and carrying an item that deploys a transport.
        /// </summary>
        public bool DeployTest()
        {
            if (player.curMount || !player.IsMobile())
            {
                return false;
            }

            foreach (var deployable in player.deployables)
            {
                if (player.HasItem(deployable.item.index))
                {
                    return true;
                }
            }

            return false;
        }

        public void DeployAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Deploy);
        }

        /// <summary>
        /// While a firefighter: every fire on the map gets a red marker.
        /// </summary>
        public IEnumerator UpdateFires()
        {
            return UpdateMarkers(() => player.job is Firefighter, e => e is ShFire, Color.red);
        }

        /// <summary>
        /// While a paramedic: every knocked-out player gets a yellow marker.
        /// </summary>
        public IEnumerator UpdateInjured()
        {
            return UpdateMarkers(() => player.job is Paramedic,
                e => e is ShPlayer p && p.GetStanceIndex() == StanceIndex.KnockedOut, Color.yellow);
        }

        /// <summary>
        /// Once a second, marks the entities that pass the test and unmarks those that no longer
        /// do; when the job ends every marker goes.
        /// </summary>
        private IEnumerator UpdateMarkers(Func<bool> active, Func<ShEntity, bool> test, Color color)
        {
            var marked = new List<ShEntity>();
            var delay = new WaitForSeconds(1f);
            while (active())
            {
                for (var i = marked.Count - 1; i >= 0; i--)
                {
                    var entity = marked[i];
                    if (!entity || !test(entity))
                    {
                        if (entity)
                        {
                            entity.clEntity.DestroyMapMarker();
                        }
                        marked.RemoveAt(i);
                    }
                }

                foreach (var entity in EntityCollections.Entities)
                {
                    if (entity.clEntity && test(entity) && entity.clEntity.StartMapMarker(color))
                    {
                        marked.Add(entity);
                    }
                }

                yield return delay;
            }

            foreach (var entity in marked)
            {
                if (entity)
                {
                    entity.clEntity.DestroyMapMarker();
                }
            }
        }
    }
}
