/*
 * Names the camera modes: first person, third person and static.
 */
namespace LanvaTor.Utility
{
    public enum CameraMode
    {
        FirstPerson,
        ThirdPerson,
        Static
    }
}
