using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.API;
using LanvaTor.CustomTypes;
using LanvaTor.GameSource.Types;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Server side of the healer; adds nothing to SvHitscan.
    /// </summary>
    public class SvHealer : SvHitscan
    {
    }
}
