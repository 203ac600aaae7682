using LanvaTor.Client.Buttons;
using System.Collections.ObjectModel;

namespace LanvaTor.Collections
{
    /// <summary>
    /// Represents a collection of <see cref="ActionableButtons"/> objects.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public class ButtonsCollection<TItem> : KeyedCollection<string, TItem> where TItem : ActionableButtons
    {
        /// <summary>
        /// Gets the <see cref="ActionableButtons.name"/> property value.
        /// </summary>
        protected override string GetKeyForItem(TItem item)
        {
            // Items are keyed by their name, so two buttons with the same name cannot both be
            // added.
            return item.name;
        }
    }
}
