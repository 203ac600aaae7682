/*
 * Fills a bar from empty to full over a set duration by scaling its x axis with the time elapsed
 * since Initialize.
 */
using UnityEngine;

namespace LanvaTor.Client.UI
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField] private RectTransform bar;
        private float startTime;
        private float duration;

        public void Initialize(float duration)
        {
            this.duration = duration;
            startTime = Time.time;
        }

        private void FixedUpdate()
        {
            // For example, 3 s into a 12 s duration gives a fraction of 0.25.
            var percent = Mathf.Clamp01((Time.time - startTime) / duration);
            bar.localScale = new Vector3(percent, 1, 1);
        }
    }
}
