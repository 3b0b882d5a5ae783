// Stand-in for ExifLib (ExifLib.PCL), which NuGet does not serve for net10.0: the JPEG's size and EXIF orientation,
// read from the stream by SkiaSharp's codec.
using System.IO;
using SkiaSharp;

namespace ExifLib
{
	public enum ExifOrientation
	{
		Undefined = 0,
		TopLeft = 1,
		TopRight = 2,
		BottomRight = 3,
		BottomLeft = 4,
		LeftTop = 5,
		RightTop = 6,
		RightBottom = 7,
		LeftBottom = 8
	}

	public class JpegInfo
	{
		public bool IsValid;
		public int Width;
		public int Height;
		public ExifOrientation Orientation;
	}

	public static class ExifReader
	{
		public static JpegInfo ReadJpeg(Stream stream)
		{
			var info = new JpegInfo();
			using (var data = SKData.Create(stream))
			using (var codec = data != null ? SKCodec.Create(data) : null)
			{
				if (codec == null || codec.EncodedFormat != SKEncodedImageFormat.Jpeg)
					return info;
				info.IsValid = true;
				info.Width = codec.Info.Width;
				info.Height = codec.Info.Height;
				info.Orientation = (ExifOrientation)(int)codec.EncodedOrigin;
			}
			return info;
		}
	}
}
