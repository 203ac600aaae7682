/*
 * Base for a set of button labels. Each instance's name is set to its runtime type name, so every
 * subclass reports its own name.
 */
namespace LanvaTor.Client.Buttons
{
    public class ActionableButtons
    {
        public string name;

        public ActionableButtons()
        {
            name = GetType().Name;
        }
    }
}
