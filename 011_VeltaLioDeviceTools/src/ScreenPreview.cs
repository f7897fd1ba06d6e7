/*
 * Holds a screen thumbnail with its scaled dimensions, an id and a hash.
 */
namespace VeltaLio.Device.Tools
{
	public class ScreenPreview
	{
		public int Id { get; set; }
		public byte[] Thumbnail { get; set; }
		public int ScaledWidth { get; set; }
		public int ScaledHeight { get; set; }
		public byte[] Hash { get; set; }
		public ScreenPreview()
		{

		}
	}
}
