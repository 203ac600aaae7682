/*
 * Server safe entity that adds nothing beyond the base entity.
 */
using LanvaTor.Utility;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class SvSafe : SvEntity
    {
    }
}
