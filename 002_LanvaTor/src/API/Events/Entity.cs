/*
 * Names the entity events for an item being added or removed, after Invalid and None.
 */
namespace LanvaTor.API.Events
{
    public enum Entity
    {
        Invalid,
        None,
        OnAddItem,
        OnRemoveItem
    }
}
