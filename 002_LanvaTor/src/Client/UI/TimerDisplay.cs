/*
 * Counts down to a deadline as minutes and seconds, refreshing once per second, and destroys its
 * GameObject when time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class TimerDisplay : MonoBehaviour
    {
        [SerializeField] private Text timerText;

        private float timeOut;

        public void Initialize(float time)
        {
            timeOut = Time.time + time;
            StartCoroutine(UpdateTimer());
        }

        public IEnumerator UpdateTimer()
        {
            var delay = new WaitForSeconds(1);
            while (Time.time < timeOut)
            {
                // Rounds up, so 75.3 s left becomes 76 s, shown as 1 minute and 16 seconds through
                // Util.timeFormat.
                var ts = TimeSpan.FromSeconds(Mathf.CeilToInt(timeOut - Time.time));
                timerText.text = string.Format(Util.timeFormat, ts.Minutes, ts.Seconds);
                yield return delay;
            }
            Destroy(gameObject);
        }
    }
}
