/*
 * Shared safe entity that adds nothing beyond the base entity.
 */
using LanvaTor.Managers;

namespace LanvaTor.Entities {
    public class ShSafe : ShEntity {
    }
}
