/*
 * Client-side gun component with no members beyond those of ClWeapon.
 */
using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClGun : ClWeapon
    {
    }
}
