/*
 * Translated labels for each inventory action that ClItem.RefreshActions registers.
 */
using LanvaTor.Utility;
using LanvaTor.Client.Buttons;

namespace LanvaTor.Entities
{
    public class ItemButtons : ActionableButtons
    {
        public Translation removeOne;
        public Translation removeAll;
        public Translation removeX;

        /// <summary>
        /// Take, sell and buy each come as one, all and an amount typed in.
        /// </summary>
        public Translation takeOne;
        public Translation takeAll;
        public Translation takeX;
        public Translation sellOne;
        public Translation sellAll;
        public Translation sellX;
        public Translation buyOne;
        public Translation buyAll;
        public Translation buyX;
        public Translation getItemValue;
    }
}
