using LanvaTor.Entities;
using System.Collections.ObjectModel;

namespace LanvaTor.Collections
{
    /// <summary>
    /// Represents a collection of <see cref="ShEntity"/> objects indexed by its ID.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public class IDCollection<TItem> : KeyedCollection<int, TItem> where TItem : ShEntity
    {
        /// <summary>
        /// Gets the <see cref="ShEntity.ID"/> property value.
        /// </summary>
        protected override int GetKeyForItem(TItem item)
        {
            // The key is read when the item is added; if an entity's ID changes afterwards, the
            // collection's lookup goes stale.
            return item.ID;
        }
    }
}
