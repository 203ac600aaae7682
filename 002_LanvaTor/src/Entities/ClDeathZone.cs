/*
 * Client-side death zone entity with nothing beyond ClEntity.
 */
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class ClDeathZone : ClEntity
    {

    }
}
