/*
 * Image kinds; User, value 0, is the only member.
 */
namespace Discord
{
	public enum ImageType
	{
		User,
	}
}
