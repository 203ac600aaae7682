/*
 * Marker carrying a location name that goes through MapMarkerParameters rather than Unity
 * serialization.
 */
using LanvaTor.Utility.Parameters;

namespace LanvaTor.Prefabs
{
    public class MapMarker : Serialized
    {
        [System.NonSerialized]
        public string locationName;

        public override Parameters Parameters => new MapMarkerParameters(this);
    }
}
