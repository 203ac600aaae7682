/*
 * Names the inputs, from movement and equipment slots to camera, chat, menus, submit and cancel.
 * Values follow declaration order from Fire at 0, so inserting a member shifts every later value
 * and anything stored as a number.
 */
namespace LanvaTor.Utility
{
    public enum InputType
    {
        Fire,
        Zoom,
        Use1,
        Use2,
        Forward,
        Backward,
        YawLeft,
        YawRight,
        Left,
        Right,  
        Jump,
        Slow,
        Fast,
        Crouch,
        Equipment1,
        Equipment2,
        Equipment3,
        Equipment4,
        Hands,
        Surrender,
        Alert,
        Reload,
        VoiceChat,
        GlobalChat,
        LocalChat,
        ChatHistory,
        PlayerList,
        CycleCamera,
        Map,
        CameraUp,
        CameraDown,
        CameraLeft,
        CameraRight,
        CameraIn,
        CameraOut,
        CameraZoomIn,
        CameraZoomOut,
        Screenshot,
        HideInterface,
        OpenConsole,
        Submit,
        Cancel
    }
}
