namespace LanvaTor.API.Types
{
    /// <summary>
    /// Marks a plugin's script: API.RegisterPlugins creates one of each with its parameterless
    /// constructor, where it registers its event handlers and commands.
    /// </summary>
    public interface IScript
    {
    }
}
