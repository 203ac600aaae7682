/*
 * Declares no members, so it behaves as ClTransport without rotors.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ClBoat : ClTransport
    {
    }
}
