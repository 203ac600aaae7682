/*
 * Key/value document in the settings collection; Key is the document id and must be supplied
 * rather than generated.
 */
using LiteDB;

namespace LanvaTor.Server.LiteDB.Models
{
    public class Setting
    {
        public Setting()
        {
        }

        public Setting(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [BsonId(autoId: false)]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
