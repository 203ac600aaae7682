/*
 * Client-side antitank mine component, adding nothing to ClExplosion.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class ClMineAT : ClExplosion
    {

    }
}
