/*
 * Byte codes for master server messages: info, player count and description.
 */
using System;

namespace LanvaTor.Utility.Networking
{
	public static class MasterPacket
	{
		public const Byte Info = 0;
		public const Byte PlayerCount = 1;
		public const Byte ServerDescription = 2;
	}
}
