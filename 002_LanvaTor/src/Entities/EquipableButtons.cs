/*
 * Translated labels for the bind and unbind actions in ClEquipable.
 */
using LanvaTor.Utility;
using LanvaTor.Client.Buttons;

namespace LanvaTor.Entities
{
    public class EquipableButtons : ActionableButtons
    {
        public Translation bind;
        public Translation unbind;
    }
}
