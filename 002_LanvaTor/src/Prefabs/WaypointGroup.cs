using LanvaTor.Managers;
using UnityEngine;
using UnityEngine.AI;

namespace LanvaTor.Prefabs
{
    /// <summary>
    /// The navigation mesh of one waypoint type (SvManager.worldWaypoints is indexed by
    /// WaypointType), built when the server has loaded the map.
    /// </summary>
    [RequireComponent(typeof(NavMeshSurface))]
    public class WaypointGroup : MonoBehaviour
    {
        /// <summary>
        /// Runs while SvManager carries a flat collider at water height over the whole map, so
        /// boats get a surface on the water.
        /// </summary>
        public void Initialize(SvManager svManager)
        {
            GetComponent<NavMeshSurface>().BuildNavMesh();
            Debug.Log($"[SRV] Built navigation for {name}");
        }
    }
}
