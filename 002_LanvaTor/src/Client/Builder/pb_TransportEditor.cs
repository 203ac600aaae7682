/*
 * Adds a "For Sale" checkbox to the entity editor, mapped onto the ShTransport state. The checkbox
 * shows true only in the ForSale state. Setting it writes either ForSale or Unlocked.
 */
using UnityEngine;
using UnityEngine.Events;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Client.Builder
{
    public class pb_TransportEditor : pb_EntityEditor
    {
        private ShTransport _transport;

        private pb_TypeInspector for_sale_inspector;

        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _transport = target.GetComponent<ShTransport>();
            for_sale_inspector = pb_InspectorResolver.GetInspector(typeof(bool));

            for_sale_inspector.Initialize("For Sale", mTransform, new MyCallbackReturnObject(UpdateForSale), OnSetForSale, null, null);
        }

        private object UpdateForSale()
        {
            // Every state other than ForSale displays as unchecked.
            return _transport.state == EntityState.ForSale;
        }

        private void OnSetForSale(object value)
        {
            bool forSale = (bool)value;
            // Unchecking always writes Unlocked, whatever state the transport held before it was
            // put up for sale.
            _transport.state = forSale ? EntityState.ForSale : EntityState.Unlocked;
        }
    }
}
