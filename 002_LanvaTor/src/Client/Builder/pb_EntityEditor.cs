/*
 * Adds an Inventory list row to the base transform editor, but only for entities whose
 * hasInventory flag is set. The row reads and replaces svEntity.itemOptions directly.
 */
using LanvaTor.Entities;
using System.Collections;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public class pb_EntityEditor : pb_BaseEditor
    {
        ShEntity _entity;

        pb_TypeInspector inventory_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _entity = target.GetComponent<ShEntity>();

            // For entities without an inventory, inventory_inspector stays null and no row is
            // added.
            if (_entity.hasInventory)
            {
                inventory_inspector = pb_InspectorResolver.GetInspector(typeof(IList), 0);
                inventory_inspector.Initialize("Inventory", mTransform, GetInventory, OnSetInventory);
            }
        }

        object GetInventory()
        {
            return _entity.svEntity.itemOptions;
        }

        void OnSetInventory(object value)
        {
            // The edited value must be exactly a List of ItemOption; any other list type throws
            // InvalidCastException.
            _entity.svEntity.itemOptions = (System.Collections.Generic.List<Required.ItemOption>)value;
        }
    }
}
