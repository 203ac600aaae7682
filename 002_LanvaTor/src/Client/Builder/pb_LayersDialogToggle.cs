using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Client.Builder
{
	/// <summary>
	/// Row in the layers dialog that toggles the visibility of one layer.
	/// </summary>
	public class pb_LayersDialogToggle : MonoBehaviour
	{
		[SerializeField]
		Toggle toggle = null;

        [SerializeField]
		Text label = null;

        /// <summary>
        /// isOn is set before the listener is added, so the initial value does not call
        /// ChangeSetting.
        /// </summary>
        public void Initialize(LayerType layerType, Transform parent)
        {
            toggle.isOn = layerType.visible;
            // Reads toggle.isOn instead of the argument; both hold the new value.
            toggle.onValueChanged.AddListener((a) => { layerType.ChangeSetting(toggle.isOn); });
            label.text = layerType.name;
            transform.SetParent(parent);
        }
	}
}
