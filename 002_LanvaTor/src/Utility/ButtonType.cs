/*
 * Names button states for ownership, selling, buying, disabled and equipment.
 */
namespace LanvaTor.Utility
{
    public enum ButtonType
    {
        Mine,
        Others,
        Sellable,
        Buyable,
        Disabled,
        Unequipped,
        Equipped
    }
}
