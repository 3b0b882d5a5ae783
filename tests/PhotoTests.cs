using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using IXBENO.Mobile.Droid.Helpers;
using IXBENO.Mobile.Service.Models.Vehicle;
using SkiaSharp;
using Xunit;

namespace IXBENO.Tests
{
	public class PhotoTests
	{
		static VehiclePhoto Photo(Harness h, Vehicle vehicle, string name) =>
			InspectionTests.Stored(h, vehicle)?.VehiclePhotos?.SingleOrDefault(p => p.Name == name);

		/// <summary>The picture as the service serves it at its URL.</summary>
		static byte[] Served(VehiclePhoto photo)
		{
			using (var client = new HttpClient())
				return client.GetByteArrayAsync(photo.PhotoUrl).Result;
		}

		[Fact]
		public void APictureTakenOnThePhotosTabEndsOnTheServiceUprightAndWithin1024Pixels()
		{
			using (var h = new Harness())
			{
				var vehicle = InspectionTests.OnTheService(h, 600201, "Eve", "Ford");
				InspectionTests.Open(h, vehicle);

				h.Do("camera " + Picture.Make(Path.Combine(h.Folder, "rear.jpg"), 6), "tap \"Drivers Side to rear\"");
				Harness.Eventually(() => Photo(h, vehicle, "Drivers Side to rear") != null);
				Assert.Equal(MobileVehiclePhotoType.Required.ToString(), Photo(h, vehicle, "Drivers Side to rear").Type);
				Picture.AssertUprightWithin(Served(Photo(h, vehicle, "Drivers Side to rear")), 1024);

				h.Do("camera " + Picture.Make(Path.Combine(h.Folder, "extra1.jpg"), 8), "tap \"Add Extra Photo\"");
				Harness.Eventually(() => Photo(h, vehicle, "_additional1") != null);
				h.Do("camera " + Picture.Make(Path.Combine(h.Folder, "extra2.jpg"), 3), "tap \"Add Extra Photo\"");
				Harness.Eventually(() => Photo(h, vehicle, "_additional2") != null);
				InspectionTests.AllSent();
				Assert.Equal(MobileVehiclePhotoType.AllAdditional.ToString(), Photo(h, vehicle, "_additional2").Type);
				Picture.AssertUprightWithin(Served(Photo(h, vehicle, "_additional2")), 1024);
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(3)]
		[InlineData(6)]
		[InlineData(8)]
		public void ThePictureIsTurnedUprightFromItsExifOrientationAndShrunk(int orientation)
		{
			using (var h = new Harness())
			{
				h.Launch();
				var file = Picture.Make(Path.Combine(h.Folder, "camera.jpg"), orientation);

				var shrunk = new ImageProvider().ResizeAndRotateJpeg(file, 1024, 1024);

				Assert.NotEqual(file, shrunk);
				Picture.AssertUprightWithin(File.ReadAllBytes(shrunk), 1024);
				Picture.AssertUprightWithin(File.ReadAllBytes(new ImageProvider().ResizeAndRotateJpeg(file, 500, 500)), 500);
				// the limits hold for the upright picture (the list's are wide and low), and a picture within them keeps its size
				Picture.AssertUprightWithin(File.ReadAllBytes(new ImageProvider().ResizeAndRotateJpeg(file, 2048, 1024)), 1024);
				Picture.AssertUprightWithin(File.ReadAllBytes(new ImageProvider().ResizeAndRotateJpeg(file, 2048, 2048)), 1600);
			}
		}

		/// <summary>The camera's picture, made here: upright it is a portrait, red above and blue below; it is stored turned
		/// the other way of its EXIF orientation, as a phone's camera stores it.</summary>
		internal static class Picture
		{
			public static string Make(string path, int orientation, int width = 1200, int height = 1600)
			{
				var turned = orientation == 6 || orientation == 8;
				using (var stored = new SKBitmap(turned ? height : width, turned ? width : height))
				using (var canvas = new SKCanvas(stored))
				{
					switch (orientation)
					{
						case 3:
							canvas.Translate(width, height);
							canvas.RotateDegrees(180);
							break;
						case 6: // shown turned a quarter clockwise, so stored a quarter anticlockwise
							canvas.Translate(0, width);
							canvas.RotateDegrees(-90);
							break;
						case 8:
							canvas.Translate(height, 0);
							canvas.RotateDegrees(90);
							break;
					}
					canvas.DrawRect(0, 0, width, height / 2, new SKPaint { Color = SKColors.Red });
					canvas.DrawRect(0, height / 2, width, height - height / 2, new SKPaint { Color = SKColors.Blue });
					canvas.Flush();
					var jpeg = stored.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
					// APP1 "Exif": a big-endian TIFF header and one IFD entry, Orientation (0x0112, SHORT).
					var exif = new byte[] { 0xFF, 0xE1, 0x00, 0x22, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
						(byte)'M', (byte)'M', 0x00, 0x2A, 0x00, 0x00, 0x00, 0x08,
						0x00, 0x01, 0x01, 0x12, 0x00, 0x03, 0x00, 0x00, 0x00, 0x01, 0x00, (byte)orientation, 0x00, 0x00,
						0x00, 0x00, 0x00, 0x00 };
					File.WriteAllBytes(path, jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray());
				}
				using (var codec = SKCodec.Create(path))
					Assert.Equal((SKEncodedOrigin)orientation, codec.EncodedOrigin);
				return path;
			}

			/// <summary>A portrait whose longer side is the limit, red above and blue below, with no orientation left to apply.</summary>
			public static void AssertUprightWithin(byte[] jpeg, int limit)
			{
				using (var codec = SKCodec.Create(new MemoryStream(jpeg)))
					Assert.True(codec.EncodedOrigin == SKEncodedOrigin.TopLeft, "orientation " + codec.EncodedOrigin);
				using (var bitmap = SKBitmap.Decode(jpeg))
				{
					Assert.True(bitmap.Height == limit && bitmap.Width < bitmap.Height, "size " + bitmap.Width + "x" + bitmap.Height);
					Assert.True(IsRed(bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 8)), "top " + bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 8));
					Assert.True(IsBlue(bitmap.GetPixel(bitmap.Width / 2, bitmap.Height * 7 / 8)), "bottom " + bitmap.GetPixel(bitmap.Width / 2, bitmap.Height * 7 / 8));
				}
			}

			static bool IsRed(SKColor c) => c.Red > 200 && c.Blue < 60 && c.Green < 60;

			static bool IsBlue(SKColor c) => c.Blue > 200 && c.Red < 60 && c.Green < 60;
		}
	}
}
