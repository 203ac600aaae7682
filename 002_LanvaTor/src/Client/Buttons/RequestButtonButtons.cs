using LanvaTor.Utility;

namespace LanvaTor.Client.Buttons
{
    /// <summary>
    /// Translated labels for accepting or denying a request, and for requesting an item.
    /// </summary>
    public class RequestButtonButtons : ActionableButtons
    {
        public Translation accept;
        public Translation deny;
    }

    public class RequestItemButtonButtons : ActionableButtons
    {
        public Translation request;
    }
}
