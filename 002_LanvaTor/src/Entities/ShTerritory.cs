/*
 * Shared territory state linking the client and server territory components; ownerIndex is
 * serialized, while attackerIndex starts as JobIndex.Invalid and is runtime-only.
 */
using System;
using UnityEngine;

using LanvaTor.Client;
using LanvaTor.Required;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ShTerritory : ShEntity
    {
        public ClTerritory clTerritory;
        public SvTerritory svTerritory;
        public JobIndex ownerIndex;
        [NonSerialized] public JobIndex attackerIndex = JobIndex.Invalid;
    }
}
