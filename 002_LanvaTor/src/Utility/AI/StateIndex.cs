/*
 * Integer ids for AI states, running from Null at 0 to ChaseExtinguish at 19.
 */
namespace LanvaTor.Utility.AI
{
	public static class StateIndex
	{
		public const int Null = 0;
		public const int Unstuck = 1;
		public const int PullOver = 2;
		public const int Freeze = 3;
		public const int Flee = 4;
		public const int Restrained = 5;
		public const int Waypoint = 6;
		public const int Stop = 7;
		public const int Drive = 8;
		public const int Wait = 9;
		/// <summary>
		/// From here states come in pairs, with the plain action on an even id and its Chase
		/// variant on the next odd one, e.g. Rob 12 and ChaseRob 13.
		/// </summary>
		public const int Attack = 10;
		public const int ChaseAttack = 11;
		public const int Rob = 12;
		public const int ChaseRob = 13;
		public const int Free = 14;
		public const int ChaseFree = 15;
		public const int Revive = 16;
		public const int ChaseRevive = 17;
		public const int Extinguish = 18;
		public const int ChaseExtinguish = 19;
	}
}
