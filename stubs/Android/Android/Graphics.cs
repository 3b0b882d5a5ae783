// Stand-in for Mono.Android's Android.Graphics (Bitmap, BitmapFactory, Matrix), doing the image work with SkiaSharp.
// As on Android, a decoded bitmap holds the pixels as stored in the file (no EXIF rotation applied).
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Bitmap : IDisposable
	{
		private SKBitmap _pixels;

		internal Bitmap(SKBitmap pixels)
		{
			_pixels = pixels;
		}

		public sealed class CompressFormat
		{
			public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

			internal readonly SKEncodedImageFormat Format;

			private CompressFormat(SKEncodedImageFormat format)
			{
				Format = format;
			}
		}

		public int Width
		{
			get { return Pixels.Width; }
		}

		public int Height
		{
			get { return Pixels.Height; }
		}

		private SKBitmap Pixels
		{
			get
			{
				if (_pixels == null)
					throw new InvalidOperationException("Can't use a recycled bitmap");
				return _pixels;
			}
		}

		// The subset (x, y, width, height) of source, transformed by m; the result is as big as the transformed subset.
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			if (x < 0 || y < 0)
				throw new ArgumentException("x and y must be >= 0");
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			if (x + width > source.Width)
				throw new ArgumentException("x + width must be <= bitmap.width()");
			if (y + height > source.Height)
				throw new ArgumentException("y + height must be <= bitmap.height()");

			var matrix = m != null ? m.Value : SKMatrix.Identity;
			var bounds = matrix.MapRect(SKRect.Create(width, height));
			var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Pixels.ColorType, source.Pixels.AlphaType);
			using (var canvas = new SKCanvas(result))
			using (var image = SKImage.FromBitmap(source.Pixels))
			{
				canvas.Clear(SKColors.Transparent);
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(in matrix);
				var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
				canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(width, height), sampling);
			}
			return new Bitmap(result);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			return Pixels.Encode(stream, format.Format, quality);
		}

		// ARGB colour ints (0xAARRGGBB, not premultiplied) of the rectangle (x, y, width, height), row by row.
		public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
		{
			var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
			var row = new int[width];
			var buffer = Marshal.AllocHGlobal(width * height * 4);
			try
			{
				using (var pixmap = Pixels.PeekPixels())
				{
					if (!pixmap.ReadPixels(info, buffer, width * 4, x, y))
						throw new ArgumentException("The rectangle is not inside the bitmap");
				}
				for (var r = 0; r < height; r++)
				{
					// BGRA bytes, read as a little-endian int, are 0xAARRGGBB.
					Marshal.Copy(buffer + r * width * 4, row, 0, width);
					Array.Copy(row, 0, pixels, offset + r * stride, width);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		public void Recycle()
		{
			_pixels?.Dispose();
			_pixels = null;
		}

		public void Dispose()
		{
			Recycle();
		}
	}

	public static class BitmapFactory
	{
		// Null when the file is missing or no image.
		public static Bitmap DecodeFile(string pathName)
		{
			if (!File.Exists(pathName))
				return null;
			var pixels = SKBitmap.Decode(pathName);
			return pixels != null ? new Bitmap(pixels) : null;
		}
	}

	public class Matrix
	{
		internal SKMatrix Value = SKMatrix.Identity;

		// M' = R(degrees) * M, about the origin.
		public bool PostRotate(float degrees)
		{
			Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
			return true;
		}

		// M' = S(sx, sy) * M
		public bool PostScale(float sx, float sy)
		{
			Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
			return true;
		}
	}
}
