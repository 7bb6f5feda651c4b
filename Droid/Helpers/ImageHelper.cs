using System.IO;
using System.Net;
using Android.Graphics;

namespace Droid.Helpers
{
    /// <summary>
    /// Fetches an image by URL and turns a bitmap into PNG bytes for storing.
    /// </summary>
    public class ImageHelper
    {
        public Bitmap GetImageBitmapFromUrl(string url)
        {
            using (var webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                return BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
            }
        }

        public byte[] GetBytesFromBitmap(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return stream.ToArray();
            }
        }
    }
}
