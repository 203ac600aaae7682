/*
 * Names the waypoint kinds: player, vehicle, aircraft and boat.
 */
namespace LanvaTor.Required
{
  public enum WaypointType
  {
    Player,
    Vehicle,
    Aircraft,
    Boat
  }
}
