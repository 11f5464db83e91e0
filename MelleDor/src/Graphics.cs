/*
 * Scales bitmaps and decodes them from a content URI, a file path or a byte array. Each read
 * method catches its exceptions and returns null instead, so callers test the result for null
 * rather than catching errors. Only the URI reader logs a failure, and only one that is not
 * FileNotFoundException.
 */
using System;
using Android.Graphics;
using Android.Content.Res;
using Android.Content;
using System.IO;
using Android.Media;
using Android.Net;

namespace MelleDor
{
	public static class Graphics
	{
		public static Bitmap ScaleDownBitmap(Bitmap originalImage, float maxImageSize, bool filter) {
			// The smaller of the two ratios keeps the aspect ratio and fits both sides: 2000x1000
			// with max 500 gives min(0.25, 0.5) = 0.25, so 500x250. A smaller image is scaled up
			// the same way.
			float ratio = Math.Min (maxImageSize / originalImage.Width, maxImageSize / originalImage.Height);
			int width = (int)Math.Round ((float)(ratio * originalImage.Width));
			int height = (int)Math.Round ((float)(ratio * originalImage.Height));

            return Bitmap.CreateScaledBitmap(originalImage, width, height, filter);
		}

		public static Bitmap ScaleBitmap(Bitmap originalImage, int wantedWidth, int wantedHeight)
		{
			// Unlike ScaleDownBitmap this stretches to exactly the wanted size, so aspect is not
			// kept: 200x100 drawn into 100x100 uses scales 0.5 and 1.0.
			Bitmap output = Bitmap.CreateBitmap(wantedWidth, wantedHeight, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(output);

			Matrix m = new Matrix();
			m.SetScale((float) wantedWidth / originalImage.Width, (float) wantedHeight / originalImage.Height);
			canvas.DrawBitmap(originalImage, m, new Paint());

			return output;
		}

        public static Bitmap ReadBitmap(Android.Content.Context context, Android.Net.Uri selectedImage)
        {
            Bitmap bm = null;
            // Asks the decoder to subsample, so the bitmap is smaller than the source image.
            var options = new BitmapFactory.Options { InSampleSize = 5 };

			AssetFileDescriptor fileDescriptor = null;
            try
            {
                fileDescriptor = context.ContentResolver.OpenAssetFileDescriptor(selectedImage, "r");
                bm = BitmapFactory.DecodeFileDescriptor(fileDescriptor.FileDescriptor, null, options);
                fileDescriptor.Close ();
            }
            catch (Java.IO.FileNotFoundException)
            {
            }
            catch (Exception e)
            {
				System.Console.WriteLine ("[LorroTia] Could not read bitmap " + e.Message);
            }
			finally { 
				// Runs on success and failure alike, so the descriptor is released even when
				// decoding throws.
				if (fileDescriptor != null) fileDescriptor.Dispose (); 
			}
			return bm;
        }

        public static Bitmap ReadBitmap(string path)
        {
            Bitmap bm = null;
            try
            {
                using (FileStream instream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(instream))
                    {
                        long remaining = instream.Length;
                        // Reads the whole file in one call; the length is cast to Int32, so the
                        // file must fit in an int-sized array.
                        byte[] data = br.ReadBytes((Int32)remaining);
                        // DecodeByteArray gives null for data it cannot decode, so an unreadable
                        // file and undecodable bytes both end as null.
                        bm = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                        return bm;
                    }
                }
            }
            catch (Java.IO.FileNotFoundException)
            {
            }
            catch (Exception)
            {
            }
			return bm;
        }

		public static byte[] ReadBitmapBytes(string path)
		{
			try
			{
				using (FileStream instream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					using (BinaryReader br = new BinaryReader(instream))
					{
						long remaining = instream.Length;
						return br.ReadBytes((Int32)remaining);
					}
				}
			}
			catch (Java.IO.FileNotFoundException)
			{
			}
			catch (Exception)
			{
			}
			return null;
		}

		public static Bitmap ReadBitmap(byte[] bytes, bool resample = false)
		{
			var options = new BitmapFactory.Options { };
			if (resample)
			{
				options.InSampleSize = 4;
			}

            try
            {
                // A null array throws on bytes.Length inside the try and is caught, so it also
                // yields null.
                return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
            }
			catch (Java.IO.IOException)
            {
            }
            catch (Exception)
            {
            }
			return null;
		}

	}
}
