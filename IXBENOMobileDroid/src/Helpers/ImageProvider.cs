/*
 * Turns JPEG files into resized or upright copies saved beside the source, using the EXIF
 * orientation to rotate the pixels. Both public entry points share one pattern. They derive an
 * output path from the source path and return it at once if that file already exists. Otherwise
 * they build a new bitmap inside ResourceHelper.RunExclusively and write it with CompressJpeg.
 * Orientation and size come from Android's ExifInterface, or from ExifLib if that throws. They
 * become a Matrix, which CreateBitmap applies to the decoded file.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Media;
using Android.Util;
using ExifLib;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Droid.Helpers
{
    public class ImageProvider : IImageProvider
    {
        /// <summary>
        /// Holds the size and orientation read from the EXIF tags. Orientation is in degrees: 0,
        /// 90, 180 or 270.
        /// </summary>
        private class ImageInfo
        {
            public int ImageHeight { get; set; }
            public int ImageOrientation { get; set; }
            public int ImageWidth { get; set; }            
        }

        /// <summary>
        /// Returns the path of a copy no larger than the limits and turned upright. For "a.jpg"
        /// with limits 800 and 600, the copy is "a.jpg_shrank_800_600.jpg". If that copy exists it
        /// is returned unchanged, even if the source has changed since. A missing source returns
        /// the source path itself.
        /// </summary>
        public string ResizeAndRotateJpeg(string filePath, int maxImageWidth, int maxImageHeight)
        {
            var newFilePath = filePath + "_shrank_" + maxImageWidth + "_" + maxImageHeight + ".jpg";

            if (File.Exists(newFilePath))
            {
                return newFilePath;
            }

            if (File.Exists(filePath))
            {
                // The lambda reassigns the captured newFilePath when no bitmap comes back. Once it
                // has run, the final return yields the source path instead of a path that was
                // never written.
                ResourceHelper.RunExclusively("IImageProvider.ResizeAndRotateJpeg", ResourceLockCategory.CompressedJpeg, () => 
                    {
                        var newBitmap = ResizeRotateIntoBitmap(filePath, maxImageWidth, maxImageHeight);

                        if (newBitmap == null)
                        {
                            newFilePath = filePath;
                            return;
                        }

                        CompressJpeg(newFilePath, newBitmap);
                    }, filePath, newFilePath);
            }
            else
            {
                return filePath;
            }

            return newFilePath;
        }        

        /// <summary>
        /// Works like ResizeAndRotateJpeg but only rotates. The cached output is filePath plus
        /// "_rotated.jpg".
        /// </summary>
        public string RotateJpeg(string filePath)
        {
            var newFilePath = filePath + "_rotated.jpg";

            if (File.Exists(newFilePath))
            {
                return newFilePath;
            }

            if (File.Exists(filePath))     
            {
                ResourceHelper.RunExclusively("IImageProvider.RotateJpeg", ResourceLockCategory.CompressedJpeg, () =>
                    {
                        var newBitmap = RotateIntoBitmap(filePath);

                        if (newBitmap == null)
                        {
                            newFilePath = filePath;
                            return;
                        }

                        CompressJpeg(newFilePath, newBitmap);
                    }, filePath, newFilePath);
            }
            else
            {
                return filePath;
            }

            return newFilePath;
        }

        /// <summary>
        /// Writes the bitmap at JPEG quality 100, then recycles it to free its pixel memory. The
        /// caller must not touch the bitmap afterwards.
        /// </summary>
        private static void CompressJpeg(string newFilePath, Bitmap newBitmap)
        {
            // OpenOrCreate opens an existing file without truncating it.
            using (var fs = new System.IO.FileStream(newFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                newBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, fs);
                fs.Flush();
                fs.Close();
            }

            newBitmap.Recycle();
            newBitmap.Dispose();
            newBitmap = null;
        }

        private static Bitmap CreateBitmap(ImageInfo info, Matrix matrix, string source)
        {
            // The crop rectangle is the whole decoded image, whatever the tags say. The decoded
            // source is recycled unless Android handed it back as the result.
            var bitmap = BitmapFactory.DecodeFile(source);
            var newBitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
            if (newBitmap != bitmap)
            {
                bitmap.Recycle();
            }
            return newBitmap;
        }

        /// <summary>
        /// Reads the size and orientation, then builds a matrix that rotates by that angle and
        /// scales uniformly. The scale factor never exceeds 1, so images are only shrunk.
        /// </summary>
        private static Bitmap ResizeRotateIntoBitmap(string source, int maxImageWidth, int maxImageHeight)
        {
            var info = new ImageInfo();

            // get transform values
            try
            {
                var exif = new ExifInterface(source);
                info.ImageWidth = exif.GetAttributeInt(ExifInterface.TagImageWidth, 0);
                info.ImageHeight = exif.GetAttributeInt(ExifInterface.TagImageLength, 0);

                // Orientation values outside the three rotations, including the mirrored ones and
                // a missing tag (0), fall to the default and are treated as upright.
                var orientation = (Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, 0);
                switch (orientation)
                {
                    case Orientation.Rotate180:
                        info.ImageOrientation = 180;
                        break;
                    case Orientation.Rotate90:
                        info.ImageOrientation = 90;
                        break;
                    case Orientation.Rotate270:
                        info.ImageOrientation = 270;
                        break;
                    default:
                        info.ImageOrientation = 0;
                        break;
                }
            }
            catch (Exception)
            {
                // try another way to get the exif using this library
                using (System.IO.Stream stream = File.Open(source, FileMode.Open))
                {
                    // Fallback path when ExifInterface throws. Orientations not listed below leave
                    // ImageOrientation at its initial 0.
                    var jpginfo = ExifReader.ReadJpeg(stream);
                    info.ImageWidth = jpginfo.Width;
                    info.ImageHeight = jpginfo.Height;

                    switch (jpginfo.Orientation)
                    {
                        case ExifOrientation.TopLeft:
                            info.ImageOrientation = 0;
                            break;
                        case ExifOrientation.BottomRight:
                            info.ImageOrientation = 180;
                            break;
                        case ExifOrientation.RightTop:
                            info.ImageOrientation = 90;
                            break;
                        case ExifOrientation.LeftBottom:
                            info.ImageOrientation = 270;
                            break;
                    }
                }
            }

            // figure out how to resize: a quarter turn swaps width and height, and a picture
            // within the limits keeps its size
            var turned = info.ImageOrientation == 90 || info.ImageOrientation == 270;
            // Example: a 4000x3000 image tagged 90 with limits 1024x768. Here resizeWidth =
            // 1024/3000 ≈ 0.341 and resizeHeight = 768/4000 = 0.192. The scale is 0.192, so the
            // upright 3000x4000 result becomes 576x768. A zero tag size gives an infinite ratio,
            // which Math.Min reduces to 1.
            var resizeWidth = (float)maxImageWidth / (turned ? info.ImageHeight : info.ImageWidth);
            var resizeHeight = (float)maxImageHeight / (turned ? info.ImageWidth : info.ImageHeight);
            var resize = Math.Min(1, Math.Min(resizeWidth, resizeHeight));

            var matrix = new Matrix();
            // Rotating before scaling matters only for the order of operations; the scale is
            // uniform.
            matrix.PostRotate(info.ImageOrientation);
            matrix.PostScale(resize, resize);

            return CreateBitmap(info, matrix, source);
        }

        /// <summary>
        /// Same orientation reading as ResizeRotateIntoBitmap, but the matrix only rotates and
        /// keeps the original size.
        /// </summary>
        private static Bitmap RotateIntoBitmap(string source)
        {
            var info = new ImageInfo();
            
            // get transform values
            try
            {
                var exif = new ExifInterface(source);
                info.ImageWidth = exif.GetAttributeInt(ExifInterface.TagImageWidth, 0);
                info.ImageHeight = exif.GetAttributeInt(ExifInterface.TagImageLength, 0);

                var orientation = (Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, 0);
                switch (orientation)
                {
                    case Orientation.Rotate180:
                        info.ImageOrientation = 180;
                        break;
                    case Orientation.Rotate90:
                        info.ImageOrientation = 90;
                        break;
                    case Orientation.Rotate270:
                        info.ImageOrientation = 270;
                        break;
                    default:
                        info.ImageOrientation = 0;
                        break;
                }
            }
            catch (Exception)
            {
                // try another way to get the exif using this library
                using (System.IO.Stream stream = File.Open(source, FileMode.Open))
                {
                    var jpginfo = ExifReader.ReadJpeg(stream);
                    info.ImageWidth = jpginfo.Width;
                    info.ImageHeight = jpginfo.Height;

                    switch (jpginfo.Orientation)
                    {
                        case ExifOrientation.TopLeft:
                            info.ImageOrientation = 0;
                            break;
                        case ExifOrientation.BottomRight:
                            info.ImageOrientation = 180;
                            break;
                        case ExifOrientation.RightTop:
                            info.ImageOrientation = 90;
                            break;
                        case ExifOrientation.LeftBottom:
                            info.ImageOrientation = 270;
                            break;
                    }
                }
            }

            var matrix = new Matrix();
            matrix.PostRotate(info.ImageOrientation);
            
            return CreateBitmap(info, matrix, source);
        }
    }
}
