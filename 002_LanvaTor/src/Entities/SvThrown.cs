/*
 * Server-side base for thrown entities that removes the entity from its thrower's list of thrown
 * items when it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Entities;

namespace LanvaTor.Entities
{
    public class SvThrown : SvPhysical
    {
        public override void Destroy()
        {
            // Items with no thrower, or whose thrower is already gone, skip the removal and are
            // still destroyed.
            if (thrower)
                thrower.svPlayer.thrownItems.Remove(entity.ID);

            base.Destroy();
        }
    }
}
