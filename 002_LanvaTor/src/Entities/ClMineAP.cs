/*
 * Client-side antipersonnel mine component with no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class ClMineAP : ClExplosion
    {

    }
}
