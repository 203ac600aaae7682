/*
 * Holds the translated labels for the apartment preview, buy and sell actions.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ApartmentButtons : ActionableButtons
    {
        public Translation preview;

        public Translation buy;

        public Translation sell;
    }
}
