/*
 * Adds an integer Price row to everything the door editor shows, bound to the target's ShApartment
 * value. An apartment therefore gets the door, scale, entity and transform rows plus a price.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Callbacks;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public class pb_ApartmentEditor : pb_DoorEditor
    {
        ShApartment _apartment;

        pb_TypeInspector price_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _apartment = target.GetComponent<ShApartment>();

            price_inspector = pb_InspectorResolver.GetInspector(typeof(int));
            // UpdatePrice is the getter the inspector reads when it refreshes its field.
            // OnSetPrice receives the edited value, which it unboxes straight to int.
            price_inspector.Initialize("Price", mTransform, UpdatePrice, OnSetPrice);
        }

        object UpdatePrice()
        {
            return _apartment.value;
        }

        void OnSetPrice(object value)
        {
            _apartment.value = (int)value;
        }
    }
}
