using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// The in-game overlay of the local player: health, money, ammo, the mount's health and ammo,
    /// the crosshairs, the last chat lines and the chat line. ClManager creates it when the game starts.
    /// </summary>
    public class HUD : MonoBehaviour
    {
        [SerializeField] private Text healthText;
        [SerializeField] private Text moneyText;
        [SerializeField] private Text ammoText;
        [SerializeField] private Text chatText;
        [SerializeField] private Text statsText;
        [SerializeField] private Text speakerText;
        [SerializeField] private RectTransform crosshairs;
        public Text mountHealth;
        public Text mountAmmo;
        /// <summary>
        /// The chat line, shown while the player types a chat message (ClManager).
        /// </summary>
        public InputField chatInput;

        private const int chatSize = 8;
        private readonly Queue<string> chatLines = new Queue<string>();
        private ClManager clManager;
        private float speakerEndTime;

        public void Initialize(ClManager clManager)
        {
            this.clManager = clManager;
            UpdateAmmo();
            UpdateMountHealth();
            UpdateMountAmmo();
        }

        private void Update()
        {
            var player = clManager.myPlayer;
            if (player)
            {
                healthText.text = Mathf.CeilToInt(player.health).ToString();
                moneyText.text = "$" + player.MyMoneyCount();
            }
            speakerText.enabled = Time.time < speakerEndTime;
        }

        /// <summary>
        /// 1 is the resting size; recoil widens the crosshairs up to 2.5 times.
        /// </summary>
        public void ScaleCrosshairs(float recoilFactor)
        {
            crosshairs.localScale = new Vector3(recoilFactor, recoilFactor, 1);
        }

        public void UpdateAmmo()
        {
            var equipable = clManager.myPlayer ? clManager.myPlayer.curEquipable : null;
            ammoText.text = equipable ? equipable.GetAmmoString() : string.Empty;
        }

        public void UpdateMountHealth()
        {
            var mount = clManager.myPlayer ? clManager.myPlayer.curMount as ShDestroyable : null;
            mountHealth.text = mount ? Mathf.CeilToInt(mount.health).ToString() : string.Empty;
        }

        public void UpdateMountAmmo()
        {
            var mount = clManager.myPlayer ? clManager.myPlayer.curMount : null;
            mountAmmo.text = mount && mount.HasWeapons() ? mount.ammoCount.ToString() : string.Empty;
        }

        /// <summary>
        /// Each stat is 0 to 1, shown in percent.
        /// </summary>
        public void UpdateStats(float hunger, float thirst, float energy, float addiction)
        {
            statsText.text = $"Hunger {hunger:P0}  Thirst {thirst:P0}  Energy {energy:P0}  Addiction {addiction:P0}";
        }

        /// <summary>
        /// The name of who speaks, for half a second after each voice packet.
        /// </summary>
        public void ShowSpeaker(string username)
        {
            speakerText.text = username;
            speakerEndTime = Time.time + 0.5f;
        }

        /// <summary>
        /// Keeps the last chatSize lines, oldest first.
        /// </summary>
        public void AddChat(string line)
        {
            chatLines.Enqueue(line);
            if (chatLines.Count > chatSize)
            {
                chatLines.Dequeue();
            }
            chatText.text = string.Join("\n", chatLines);
        }
    }
}
