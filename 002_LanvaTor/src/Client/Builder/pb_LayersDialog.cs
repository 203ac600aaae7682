/*
 * When it wakes, it builds one visibility toggle row for each layer type held by the editor
 * manager and places the rows under scrollContent. Close hides the shared modal window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Client.Builder
{
	/// <summary>
	/// Builder runtime dialog listing the editor layers with a visibility toggle for each.
	/// </summary>
	public class pb_LayersDialog : MonoBehaviour
	{
        public Transform scrollContent;
        public pb_LayersDialogToggle rowTogglePrefab;
 
        public MyCallback<string> OnSelect;

		private void Awake()
		{			
            foreach (var layerType in MonoBehaviourSingleton<pb_EditorManager>.Instance.layerTypes)
            {
                // The row is instantiated without a parent. Its Initialize call binds it to the
                // layer and moves it under scrollContent.
                var instance = Instantiate(rowTogglePrefab);
                instance.Initialize(layerType, scrollContent);
            }			
        }

		public void Close()
		{
			MonoBehaviourSingleton<pb_ModalWindow>.Instance.Hide();
		}

		
	}
}
