/*
 * Per-user achievement progress: a byte percentage and a 64-character inline unlock string.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct UserAchievement
	{
		public long UserId;
		public long AchievementId;
		public byte PercentComplete;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string UnlockedAt;
	}
}
