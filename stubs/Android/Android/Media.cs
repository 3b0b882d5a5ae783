// Stand-in for Mono.Android's Android.Media.ExifInterface and Orientation: the tags are read from the image file
// (SkiaSharp's codec reads the size and the EXIF orientation).
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Android.Media
{
	// The EXIF orientation values; it exists beside Android.Content.Res.Orientation.
	public enum Orientation
	{
		Undefined = 0,
		Normal = 1,
		FlipHorizontal = 2,
		Rotate180 = 3,
		FlipVertical = 4,
		Transpose = 5,
		Rotate90 = 6,
		Transverse = 7,
		Rotate270 = 8
	}

	public class ExifInterface
	{
		public const string TagImageWidth = "ImageWidth";
		public const string TagImageLength = "ImageLength";
		public const string TagOrientation = "Orientation";

		private readonly Dictionary<string, int> _attributes = new Dictionary<string, int>();

		public ExifInterface(string filename)
		{
			if (!File.Exists(filename))
				throw new FileNotFoundException(filename + ": open failed: ENOENT (No such file or directory)", filename);

			using (var codec = SKCodec.Create(filename))
			{
				// A file that is no image has no tags.
				if (codec == null)
					return;
				_attributes[TagImageWidth] = codec.Info.Width;
				_attributes[TagImageLength] = codec.Info.Height;
				_attributes[TagOrientation] = (int)codec.EncodedOrigin;
			}
		}

		public int GetAttributeInt(string tag, int defaultValue)
		{
			int value;
			return _attributes.TryGetValue(tag, out value) ? value : defaultValue;
		}
	}
}
