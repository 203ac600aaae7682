namespace LanvaTor.Utility
{
	/// <summary>
	/// Byte codes 0 to 4; a zeroed byte means Normal. On foot Walk, Run and Sprint are the slow,
	/// normal and fast modes.
	/// </summary>
	static class MoveMode
	{
		public const byte Normal = 0;
		public const byte Negative = 1;
		public const byte Positive = 2;
		public const byte Zoom = 3;
		public const byte Swim = 4;

		public const byte Walk = Negative;
		public const byte Run = Normal;
		public const byte Sprint = Positive;
	}
}
