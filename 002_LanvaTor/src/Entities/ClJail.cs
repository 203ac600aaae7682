/*
 * Client-side jail entity with nothing beyond ClEntity.
 */
using LanvaTor.Collections;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ClJail : ClEntity
    {
        
    }
}
