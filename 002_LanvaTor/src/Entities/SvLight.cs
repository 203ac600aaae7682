/*
 * Server-side light component that adds nothing to SvEquipable.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.API;

namespace LanvaTor.Entities
{
    public class SvLight : SvEquipable
    {

    }
}
