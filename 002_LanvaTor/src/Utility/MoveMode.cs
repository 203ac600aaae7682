namespace LanvaTor.Utility
{
	/// <summary>
	/// Byte codes 0 to 3; a zeroed byte means Normal.
	/// </summary>
	static class MoveMode
	{
		public const byte Normal = 0;
		public const byte Negative = 1;
		public const byte Positive = 2;
		public const byte Zoom = 3;
	}
}
