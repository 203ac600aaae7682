/*
 * Image width and height as unsigned 32-bit values.
 */
namespace Discord
{
	public struct ImageDimensions
	{
		public uint Width;
		public uint Height;
	}
}
