using System;
using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// The camera that shows the world. It follows target once the client is in game, and it
    /// holds the post-processing options the settings menu switches.
    /// </summary>
    public class MainCamera : MonoBehaviourSingleton<MainCamera>
    {
        /// <summary>
        /// One post-processing effect; key is its PlayerPrefs key (1 on, 0 off).
        /// </summary>
        [Serializable]
        public class ProcessOption
        {
            public string key;
            public Behaviour model;
        }

        public Camera worldCamera;
        public ProcessOption[] processOptions = new ProcessOption[0];

        [NonSerialized] public Transform worldCameraT;
        [NonSerialized] public Transform target;

        protected override void Awake()
        {
            base.Awake();

            if (!worldCamera)
            {
                worldCamera = GetComponentInChildren<Camera>();
            }
            if (!worldCamera)
            {
                worldCamera = gameObject.AddComponent<Camera>();
            }
            worldCameraT = worldCamera.transform;

            // Options saved by the settings menu are applied at the next start.
            foreach (var option in processOptions)
            {
                if (PlayerPrefs.HasKey(option.key))
                {
                    option.model.enabled = PlayerPrefs.GetInt(option.key) == 1;
                }
            }
        }

        private void LateUpdate()
        {
            if (target)
            {
                worldCameraT.position = target.position;
                worldCameraT.rotation = target.rotation;
            }
        }
    }
}
