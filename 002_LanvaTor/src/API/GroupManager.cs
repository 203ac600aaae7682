/*
 * Holds groups in memory keyed by name, loading them from and saving them to a JSON list file.
 */
using LanvaTor.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanvaTor.API
{
    public static class GroupManager
    {
        public static Dictionary<string, Group> Groups { get; internal set; } = new Dictionary<string, Group>();

        public static void ReadGroups()
        {
            // A JSON null leaves the current Groups untouched.
            var groups = JsonConvert.DeserializeObject<List<Group>>(File.ReadAllText(Paths.groupsFile));

            if (groups == null) return;

            // ToDictionary throws if two groups share a Name.
            Groups = groups.ToDictionary(x => x.Name, y => y);
        }

        public static void WriteGroups()
        {
            if (Groups == null) return;

            File.WriteAllText(Paths.groupsFile, JsonConvert.SerializeObject(Groups.Select(x => x.Value), Formatting.Indented));
        }

        public static IEnumerable<KeyValuePair<string, Group>> GetOverrideGroups()
        {
            // Override groups are those whose Permissions contain "*".
            return Groups.Where(x => x.Value.Permissions.Contains("*"));
        }
    }
}
