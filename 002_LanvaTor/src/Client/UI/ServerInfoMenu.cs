/*
 * A menu that only displays text; Initialize expects args[0] to hold that text, and a missing or
 * non-string argument throws.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class ServerInfoMenu : Menu
    {
        [SerializeField] private Text infoText;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);
            infoText.text = (string)args[0];
        }
    }
}
