using LanvaTor.Entities;
using System.Collections.ObjectModel;

namespace LanvaTor.Collections
{
    /// <summary>
    /// Represents a collection of <see cref="ShEntity"/> objects indexed by its index in database.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public class IndexCollection<TItem> : KeyedCollection<int, TItem> where TItem : ShEntity
    {
        /// <summary>
        /// Gets the <see cref="ShEntity.index"/> property value.
        /// </summary>
        protected override int GetKeyForItem(TItem item)
        {
            // Keyed by the entity's index field rather than its ID.
            return item.index;
        }
    }
}
