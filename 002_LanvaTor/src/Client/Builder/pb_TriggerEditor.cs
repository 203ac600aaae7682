/*
 * Extends the scalable editor with five fields bound to ShTrigger: enter event, exit event,
 * identifier, players-only and color. Each field gets a getter that reads the trigger and a setter
 * that casts the boxed value back and writes it.
 */
using UnityEngine;
using UnityEngine.Events;
using LanvaTor.Entities;
using LanvaTor.Prefabs;
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Client.Builder
{
    public class pb_TriggerEditor : pb_ScalableEditor
    {
        private ShTrigger _trigger;

        private pb_TypeInspector enterEventInspector;
        private pb_TypeInspector exitEventInspector;
        private pb_TypeInspector identifierInspector;
        private pb_TypeInspector playersOnlyInspector;
        private pb_TypeInspector colorInspector;

        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _trigger = target.GetComponent<ShTrigger>();

            // Enter Event
            enterEventInspector = pb_InspectorResolver.GetInspector(typeof(string));
            // The inspector reads through the getter callback and reports edits through the
            // setter.
            enterEventInspector.Initialize("Enter Event", mTransform, new MyCallbackReturnObject(GetEnterEvent), OnSetEnterEvent, null, null);

            // Exit Event
            exitEventInspector = pb_InspectorResolver.GetInspector(typeof(string));
            exitEventInspector.Initialize("Exit Event", mTransform, new MyCallbackReturnObject(GetExitEvent), OnSetExitEvent, null, null);

            // Identifier
            identifierInspector = pb_InspectorResolver.GetInspector(typeof(string));
            identifierInspector.Initialize("Identifier", mTransform, new MyCallbackReturnObject(GetIdentifier), OnSetIdentifier, null, null);

            // PlayersOnly
            playersOnlyInspector = pb_InspectorResolver.GetInspector(typeof(bool));
            playersOnlyInspector.Initialize("Players Only", mTransform, new MyCallbackReturnObject(GetPlayersOnly), OnSetPlayersOnly, null, null);

            // Color
            colorInspector = pb_InspectorResolver.GetInspector(typeof(Color));
            colorInspector.Initialize("Color", mTransform, new MyCallbackReturnObject(GetColor), OnSetColor, null, null);
        }

        private object GetEnterEvent() => _trigger.enterEvent;
        private void OnSetEnterEvent(object value)
        {
            // A null value is stored as null. A value of any other type would throw
            // InvalidCastException.
            _trigger.enterEvent = (string)value;
        }

        private object GetExitEvent() => _trigger.exitEvent;
        private void OnSetExitEvent(object value)
        {
            // Follows the same cast-and-store rule as the enter event.
            _trigger.exitEvent = (string)value;
        }

        private object GetIdentifier() => _trigger.identifier;
        private void OnSetIdentifier(object value)
        {
            // Follows the same cast-and-store rule as the enter event.
            _trigger.identifier = (string)value;
        }

        private object GetPlayersOnly() => _trigger.playersOnly;
        private void OnSetPlayersOnly(object value)
        {
            // Unboxing requires a boxed bool, so a null value throws here.
            _trigger.playersOnly = (bool)value;
        }

        /// <summary>
        /// The color is read from the trigger's own field but written through clTrigger.
        /// </summary>
        private object GetColor() => _trigger.color;
        private void OnSetColor(object value)
        {
            // The field shows the new color only if SetColor updates _trigger.color, because that
            // is what the getter reads.
            _trigger.clTrigger.SetColor((Color)value);
        }
    }
}
