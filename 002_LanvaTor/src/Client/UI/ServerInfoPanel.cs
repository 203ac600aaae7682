/*
 * Sub-panel whose Initialize copies the given details and info strings into its two text fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class ServerInfoPanel : SubPanel
    {
        [SerializeField] private Text detailsText;
        [SerializeField] private Text infoText;

        public void Initialize(string details, string info)
        {
            detailsText.text = details;
            infoText.text = info;
        }
    }
}
