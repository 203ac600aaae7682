using System.Collections.Generic;

namespace LanvaTor.API
{
    /// <summary>
    /// One entry of groups.json: a name, the steamIDs of its members and the permissions it grants
    /// ("*" grants all).
    /// </summary>
    public class Group
    {
        public string Name { get; set; }

        public List<string> Users { get; set; } = new List<string>();

        public List<string> Permissions { get; set; } = new List<string>();
    }
}
