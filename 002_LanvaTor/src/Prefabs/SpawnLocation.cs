/*
 * Named spawn point whose name Unity does not serialize and which is not sent initially.
 */
using LanvaTor.Utility.Parameters;

namespace LanvaTor.Prefabs
{
    public class SpawnLocation : Serialized
    {
        [System.NonSerialized]
        public string locationName = "Location";

        public override Parameters Parameters => new SpawnLocationParameters(this);
        public override bool SendInitial => false;
    }
}
