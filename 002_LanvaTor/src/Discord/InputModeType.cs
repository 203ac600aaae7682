/*
 * Voice input kinds: voice activity is 0, push-to-talk is 1.
 */
namespace Discord
{
	public enum InputModeType
	{
		VoiceActivity = 0,
		PushToTalk = 1,
	}
}
