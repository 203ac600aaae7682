/*
 * Component holding a single SpriteRenderer reference, assigned in the Inspector.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClTerritoryProperties : ClProperties
    {
        public SpriteRenderer sprite;
    }
}
