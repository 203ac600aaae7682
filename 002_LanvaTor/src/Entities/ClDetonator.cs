/*
 * Client-side detonator component that adds nothing to ClUsable.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class ClDetonator : ClUsable
    {
    }
}
