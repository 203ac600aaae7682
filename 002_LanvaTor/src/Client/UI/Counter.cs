/*
 * Shows a remaining count, e.g. 3 as "3 Left", and plays the sound on every update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class Counter : MonoBehaviour
    {
        [SerializeField] AudioSource audioSource = null;
        [SerializeField] Text counterText = null;

        public void UpdateTimer(int count)
        {
            counterText.text = $"{count} Left";
            audioSource.Play();
        }
    }
}
