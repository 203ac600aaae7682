namespace LanvaTor.Utility.Networking
{
    /// <summary>
    /// Disconnect reasons sent as uint. Each value is also an index into disconnectMessages.
    /// </summary>
    public static class DisconnectTypes
    {
        public const uint Normal = 0;
        public const uint Problem = 1;
        public const uint Timeout = 2;
        public const uint Authentication = 3;
        public const uint Incompatible = 4;
        public const uint Kicked = 5;
        public const uint Banned = 6;
        public const uint Contact = 7;
        public const uint Unknown = 8;
        public const uint UserData = 9;

        /// <summary>
        /// Indexed by the DisconnectTypes constants, so the order of these strings must stay in
        /// step with the values 0 to 9.
        /// </summary>
        public static string[] disconnectMessages = { "Successful Disconnect", "Connection Problem", "Connection Timeout", "Steam Authentication Issue", "Incompatible Game Version", "Kicked", "Banned", "Contact Server Staff", "Unknown Disconnect", "Invalid User Data" };
    }
}
