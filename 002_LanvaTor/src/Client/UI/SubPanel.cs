/*
 * Base for popup panels; Cancel destroys the panel's GameObject.
 */
using UnityEngine;

namespace LanvaTor.Client.UI
{
    public class SubPanel : MonoBehaviour
    {
        public void Cancel()
        {
            Destroy(gameObject);
        }
    }
}
