namespace LanvaTor.Utility.Networking
{
    /// <summary>
    /// A plugin as the server listing shows it. The parameterless constructor is for reading it
    /// back from JSON.
    /// </summary>
    public class PluginDetails
    {
        public PluginDetails() { }

        public PluginDetails(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; set; }
        public string Description { get; set; }
    }
}
