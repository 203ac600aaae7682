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
    /// Server side of the detonator; adds nothing to SvUsable.
    /// </summary>
    public class SvDetonator : SvUsable
    {

    }
}
