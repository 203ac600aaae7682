/*
 * Byte widths of packed fields: four each for time, ids, indices, counts and values, and one for a
 * byte.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using System;

namespace LanvaTor.Utility
{
	public static class Sizes
	{
		public const int Time = 4;
		public const int ID = 4;
		public const int Index = 4;
		public const int Count = 4;
		public const int Value = 4;
		public const int Byte = 1;
	}
}
