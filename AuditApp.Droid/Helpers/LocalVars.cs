using System;
using System.IO;
using Android.Graphics;
using Droid.Repositories;
using static AuditApp.Droid.Helpers.AmsModels;

namespace AuditApp.Droid.Helpers
{
    /// <summary>
    /// Values the 001 screens read from the logged-in session and the device.
    /// </summary>
    public class LocalVars
    {
        public static UserLoginResponseData GetUserData()
        {
            return new DatabaseService().Get_UserData();
        }

        /// <summary>
        /// Decodes a local image file to fit within maxWidth by maxHeight, recompressed as JPEG at
        /// the given quality.
        /// </summary>
        public static Bitmap GetImageBitmapFromUrl(string path, float maxWidth, float maxHeight, int quality, bool filter)
        {
            Bitmap bitmap = FileUpload.decodeSampledBitmapFromResource(path, (int)maxWidth, (int)maxHeight);
            float scale = Math.Min(1f, Math.Min(maxWidth / bitmap.Width, maxHeight / bitmap.Height));
            Bitmap scaled = Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale), filter);
            using (var stream = new MemoryStream())
            {
                scaled.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                return BitmapFactory.DecodeByteArray(stream.ToArray(), 0, (int)stream.Length);
            }
        }
    }
}
