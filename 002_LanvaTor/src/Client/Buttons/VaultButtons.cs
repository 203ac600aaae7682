/*
 * Button set built on ActionableButtons that adds one public Translation field named bomb.
 */
using UnityEngine;

using LanvaTor.Client.UI;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Client.Buttons
{
    public class VaultButtons : ActionableButtons
    {
        public Translation bomb;
    }
}
