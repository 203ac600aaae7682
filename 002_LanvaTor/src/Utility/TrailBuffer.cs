using System;
using System.Collections;
using UnityEngine;

namespace LanvaTor.Utility
{
    /// <summary>
    /// A ring of bullet-trail objects, each a unit-long mesh along its z axis. Execute stretches
    /// the next one from start to end and hides it again after duration.
    /// </summary>
    [Serializable]
    public class TrailBuffer
    {
        public Transform[] trails = new Transform[0];
        public float duration = 0.05f;

        private int next;

        public void Execute(Vector3 start, Vector3 end, MonoBehaviour host)
        {
            if (trails.Length == 0)
            {
                return;
            }

            var trail = trails[next];
            next = (next + 1) % trails.Length;

            var direction = end - start;
            trail.position = start;
            trail.rotation = Quaternion.LookRotation(direction);
            trail.localScale = new Vector3(1, 1, direction.magnitude);
            trail.gameObject.SetActive(true);
            host.StartCoroutine(Hide(trail));
        }

        private IEnumerator Hide(Transform trail)
        {
            yield return new WaitForSeconds(duration);
            trail.gameObject.SetActive(false);
        }
    }
}
