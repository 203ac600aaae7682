/*
 * Server door state: the key item and the paired other door.
 */
using System;

namespace LanvaTor.Entities
{
    public class SvDoor : SvScalable
    {
        [NonSerialized] public ShItem key;

        [NonSerialized] public ShDoor other;
    }
}
