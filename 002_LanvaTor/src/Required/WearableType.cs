/*
 * Names the wearable types by body part, from Head through Hands.
 */
namespace LanvaTor.Required
{
    public enum WearableType
    {
        Head,
        Face,
        Body,
        Back,
        Armor,
        Legs,
        Feet,
        Hands
    }
}
