/*
 * Rotates a JPEG file, or resizes it within maximum bounds and rotates it; both return a string.
 */
namespace IXBENO.Mobile.Helpers
{
	public interface IImageProvider
	{
		string ResizeAndRotateJpeg(string filePath, int maxImageWidth, int maxImageHeight);
		string RotateJpeg(string filePath);
	}
}
