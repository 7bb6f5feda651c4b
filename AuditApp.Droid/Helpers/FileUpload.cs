/*
 * Uploads a local image file to an Azure Storage account as a block blob in the "images"
 * container, named by a new GUID plus the file's lower-cased extension, and hands back the blob's
 * URL. UploadToBlobNoprogress sends the file in one call with no UI. UploadToBlob hands the work
 * to ProcessUpload on the UI thread, which drives a progress dialog through FileStreamHelper's
 * read callback. UploadToBlobProgress cuts the file into blocks itself and commits the block list.
 * ProcessUpload passes its result back only through the static ImageUrl field. The bitmap helpers
 * decode an image at a power-of-two reduction that still covers a requested size.
 */
using Android.Graphics;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Auth;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;


using Android.Text;
using Android.Views;
using Android.Widget;

using AndroidHUD;

namespace AuditApp.Droid.Helpers
{
    public class FileUpload
    {
        /// <summary>
        /// Read by ShowProgressDemo's loop, which keeps invoking its action until this reaches 100.
        /// </summary>
        private static int uploadProgress = 0;
        /// <summary>
        /// Written by ProcessUpload only after a successful upload and read by UploadToBlob, so a
        /// failed upload leaves the previous value in place.
        /// </summary>
        private static string ImageUrl = "";

        // The AUDIT_STORAGE setting, a connection string, points the uploads at another account.
        private static CloudStorageAccount StorageAccount()
        {
            // The is-pattern matches only a non-null value, so an unset variable falls back to the
            // built-in name and key over HTTPS; a set but malformed value makes Parse throw.
            return Environment.GetEnvironmentVariable("AUDIT_STORAGE") is string storage ? CloudStorageAccount.Parse(storage) : new CloudStorageAccount(new StorageCredentials("YOUR_STORAGE_ACCOUNT_NAME", "YOUR_STORAGE_ACCOUNT_KEY"), useHttps: true);
        }

        /// <summary>
        /// Sends the whole file in one UploadFromStreamAsync call with no dialog, so it needs no
        /// Activity; errors from opening or uploading reach the caller unchanged.
        /// </summary>
        public static async Task<string> UploadToBlobNoprogress(string filePath)
        {
            var storageAccount = StorageAccount();
            var blobClient = storageAccount.CreateCloudBlobClient();

            var sharedPolicy = new SharedAccessAccountPolicy()
            {
                Services = SharedAccessAccountServices.Blob,
                SharedAccessExpiryTime = DateTime.UtcNow.AddHours(8),
                Permissions = SharedAccessAccountPermissions.Write,
                ResourceTypes = SharedAccessAccountResourceTypes.Container
            };

            // Getting a container reference makes no network call and nothing here creates the
            // container, so it must already exist for the upload to succeed.
            var container = blobClient.GetContainerReference("images");

            var extension = System.IO.Path.GetExtension(filePath);
            // For a file named Photo.JPG the blob name becomes the GUID followed by .jpg; a path
            // with no extension gives a bare GUID.
            var newFileName = Guid.NewGuid().ToString() + extension;
            newFileName = newFileName.ToLower();
            var blob = container.GetBlockBlobReference(newFileName);
            // The content type is image/jpeg whatever the file's extension is.
            blob.Properties.ContentType = "image/jpeg";

            // FileMode.Open throws if the file is missing; the using block closes the file once
            // the upload finishes or fails.
            using (var fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open))
            {
                await blob.UploadFromStreamAsync(fs);
            }

            // The URI is the plain blob address and carries no access signature.
            return blob.Uri.ToString();
        }

        /// <summary>
        /// Needs an Activity because ProcessUpload shows a dialog that must be created on its UI
        /// thread.
        /// </summary>
        public static async Task<string> UploadToBlob(string filePath, Activity context)
        {
            var storageAccount = StorageAccount();
            var blobClient = storageAccount.CreateCloudBlobClient();

            var sharedPolicy = new SharedAccessAccountPolicy()
            {
                Services = SharedAccessAccountServices.Blob,
                SharedAccessExpiryTime = DateTime.UtcNow.AddHours(8),
                Permissions = SharedAccessAccountPermissions.Write,
                ResourceTypes = SharedAccessAccountResourceTypes.Container
            };

            var container = blobClient.GetContainerReference("images");

            var extension = System.IO.Path.GetExtension(filePath);
            var newFileName = Guid.NewGuid().ToString() + extension;
            newFileName = newFileName.ToLower();
            var blob = container.GetBlockBlobReference(newFileName);
            blob.Properties.ContentType = "image/jpeg";

            // The URL is returned once the upload, started on the UI thread for its dialog, is done.
            var upload = new TaskCompletionSource<bool>();
            // The lambda is async void, so every exception is caught here and moved into the
            // TaskCompletionSource rather than escaping on the UI thread.
            context.RunOnUiThread(async () => {
                try
                {
                    await ProcessUpload(blob, filePath, context);
                    upload.SetResult(true);
                }
                catch (Exception ex)
                {
                    upload.SetException(ex);
                }
            });
            // Completes when ProcessUpload finishes and rethrows its exception if it failed,
            // because SetException faults this task.
            await upload.Task;

            // ProcessUpload stores ImageUrl before SetResult runs, so the value read here belongs
            // to this upload.
            return ImageUrl;
        }

        /// <summary>
        /// Shows a dialog the user cannot cancel, with a percent label and a bar. It uploads
        /// through FileStreamHelper so each read reports the stream position on the UI thread,
        /// then dismisses the dialog, also on failure, and stores the blob URL in ImageUrl.
        /// </summary>
        public static async Task ProcessUpload(CloudBlockBlob blob, string filePath, Activity context)
        {
            // Declared before the using statement so the progress callback can read fs.Length; the
            // callback only fires during reads, after fs has been assigned.
            FileStreamHelper fs = null;
            AlertDialog.Builder alert = new AlertDialog.Builder(context);
            LayoutInflater inflater = LayoutInflater.From(context);
            View layout = inflater.Inflate(Resource.Layout.CustomAlertDialog, null);

            TextView txtProgress = layout.FindViewById<TextView>(Resource.Id.txtProgress);
            ProgressBar progress = layout.FindViewById<ProgressBar>(Resource.Id.ProgressBarHorizontal);

            alert.SetView(layout);
            alert.SetCancelable(false);
            // Show must run on the UI thread, which is why UploadToBlob calls this through
            // RunOnUiThread.
            AlertDialog _dialog = alert.Show();

            txtProgress.Text = "0";
            progress.SetProgress(0, true);

            try
            {
                // The callback gets the stream position before each read. For a 1,000,000-byte
                // file at position 250,000 it computes 25, and the label shows "25%".
                using (fs = new FileStreamHelper(filePath, FileMode.Open, (current) =>
                {
                    var percent = Math.Round((double)current / fs.Length * 100, 0);
                    // The SDK may read the stream off the UI thread, so the label and bar updates
                    // are posted back to it.
                    context.RunOnUiThread(() =>
                    {
                        txtProgress.Text = percent.ToString() + "%";
                        progress.SetProgress(Convert.ToInt32(percent), true);
                    });

                }))
                {
                    await blob.UploadFromStreamAsync(fs);
                }
            }
            catch (Exception)
            {
                // Dismissing before rethrowing keeps a non-cancelable dialog from staying on
                // screen after a failure; ImageUrl is left unchanged.
                _dialog.Dismiss();
                throw;
            }

            _dialog.Dismiss();
            ImageUrl = blob.Uri.ToString();
        }

        /// <summary>
        /// Uploads the file in fixed 17000-byte blocks with PutBlock, updating the dialog on the UI
        /// thread after each block, then commits the block list. Returns the blob URL, or null
        /// after the exception, a failed block or commit among them, is reported to App Center
        /// and the dialog is dismissed.
        /// </summary>
        public static async Task<string> UploadToBlobProgress(string filePath, Context context)
        {
            // Declared outside the try so the catch can dismiss it; it is still null if the
            // failure comes before Show, hence the ?. there.
            AlertDialog _dialog = null;
            try
            {
                string percentHelper = "0";
                AlertDialog.Builder alert = new AlertDialog.Builder(context);
                LayoutInflater inflater = LayoutInflater.From(context);
                View layout = inflater.Inflate(Resource.Layout.CustomAlertDialog, null);

                TextView txtProgress = layout.FindViewById<TextView>(Resource.Id.txtProgress);
                ProgressBar progress = layout.FindViewById<ProgressBar>(Resource.Id.ProgressBarHorizontal);
                txtProgress.Text = "0%";
                progress.SetProgress(0, true);

                alert.SetView(layout);
                alert.SetCancelable(false);
                _dialog = alert.Show();

                var storageAccount = StorageAccount();
                var blobClient = storageAccount.CreateCloudBlobClient();

                var sharedPolicy = new SharedAccessAccountPolicy()
                {
                    Services = SharedAccessAccountServices.Blob,
                    SharedAccessExpiryTime = DateTime.UtcNow.AddHours(8),
                    Permissions = SharedAccessAccountPermissions.Write,
                    ResourceTypes = SharedAccessAccountResourceTypes.Container
                };

                var container = blobClient.GetContainerReference("images");

                var extension = System.IO.Path.GetExtension(filePath);
                var newFileName = Guid.NewGuid().ToString() + extension;
                newFileName = newFileName.ToLower();
                var blob = container.GetBlockBlobReference(newFileName);

                blob.Properties.ContentType = "image/jpeg";

                int blockSize = 17000;
                // This sets the block size the SDK uses for its own stream uploads; the loop below
                // cuts its blocks by hand with the same size.
                blob.StreamWriteSizeInBytes = blockSize;

                // The length is read once and drives both the loop's end and the percentage.
                long bytesToUpload = (new FileInfo(filePath)).Length;
                long fileSize = bytesToUpload;

                // maximum number of blocks in a block blob: 50,000
                // maximum size of a block blob: 50,000 x 4 MiB (approx. 195GiB)

                List<string> blockIds = new List<string>();

                // Block numbering starts at 1. startPosition is the file offset of the next block,
                // and bytesUploaded counts bytes sent.
                int index = 1;
                long startPosition = 0;
                long bytesUploaded = 0;
                do
                {

                    // A 40,000-byte file gives blocks of 17,000, 17,000 and 6,000 bytes. Because
                    // this is a do-while, the body runs at least once, even for an empty file.
                    long bytesToRead = Math.Min(blockSize, bytesToUpload);
                    var blockData = new byte[bytesToRead];

                    // The file is reopened for each block and positioned at startPosition.
                    using (var fs = new FileStream(filePath, FileMode.Open))
                    {
                        // reposition stream
                        fs.Position = startPosition;
                        // read block from file
                        fs.Read(blockData, 0, (int)bytesToRead);

                    } // close stream


                    ManualResetEvent mre = new ManualResetEvent(false);

                    // The d6 format gives every ID the same length, which all block IDs of one
                    // blob must share. Block 1 becomes "000001", then Base64 of those bytes.
                    var newBlockID = Convert.ToBase64String(Encoding.UTF8.GetBytes(index.ToString("d6")));
                    blockIds.Add(newBlockID);

                    // PutBlock only stages the block. It becomes part of the blob when
                    // PutBlockListAsync commits it.
                    await blob.PutBlockAsync(newBlockID, new MemoryStream(blockData), null).ContinueWith((t) =>
                    {
                        // A failed block ends the upload here.
                        t.GetAwaiter().GetResult();

                        bytesUploaded += bytesToRead;
                        bytesToUpload -= bytesToRead;
                        startPosition += bytesToRead;
                        index++;

                        // With 17,000 of 40,000 bytes sent, "P" gives 42.50% in an en-US culture.
                        // The label shows that text, and the bar gets 42 after the % is stripped
                        // and Math.Round rounds 42.5 to even.
                        percentHelper = (bytesUploaded / (double)fileSize).ToString("P");
                        var percentText = percentHelper;

                        percentHelper = percentHelper.Replace("%", "");

                        var percent = Convert.ToInt32(Math.Round(Convert.ToDouble(percentHelper), 0));
                        ((Activity)context).RunOnUiThread(() =>
                        {
                            txtProgress.Text = percentText;
                            progress.SetProgress(percent, true);
                        });
                        mre.Set();
                    });
                    // Returns at once, because the awaited continuation has already called Set; a
                    // failed block throws at the await before reaching this line.
                    mre.WaitOne();

                } while (bytesToUpload > 0);

                // Commits the blocks in the order their IDs were added. The dialog is dismissed
                // here only on success, and on failure the catch dismisses it.
                await blob.PutBlockListAsync(blockIds).ContinueWith((t) =>
                {
                    // File has been uploaded, unless the commit failed
                    t.GetAwaiter().GetResult();
                    _dialog.Dismiss();
                });

                return blob.Uri.ToString();
            }

            catch (Exception ex)
            {
                // The ?. keeps the report from throwing when there is no inner exception.
                Dictionary<string, string> props = new Dictionary<string, string>
                {
                    { "Message", ex.Message },
                    { "StackTrace", ex.StackTrace },
                    { "InnerException", ex.InnerException?.Message },
                    { "Action", "Upload File with progress" }
                };

                // Records the handled error in App Center. Callers get null instead of an
                // exception and must check for it.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, props);
                _dialog?.Dismiss();
                return null;
            }
        }

        /// <summary>
        /// On a background thread, invokes the action with uploadProgress until it reaches 100,
        /// then dismisses the AndHUD overlay for the context.
        /// </summary>
        private static void ShowProgressDemo(Action<int> action, Context context)
        {
            Task.Run(() =>
            {
                while (uploadProgress < 100)
                {
                    action.Invoke(uploadProgress);
                }
                AndHUD.Shared.Dismiss(context);
            });
        }


        // Oversize Image computation
        public static Bitmap decodeSampledBitmapFromResource(string filePath,
            int reqWidth, int reqHeight)
        {

            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options();
            // With InJustDecodeBounds set, DecodeFile fills OutWidth and OutHeight without
            // allocating pixels and returns null.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(filePath, options);

            // Calculate inSampleSize
            options.InSampleSize = calculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            // Returns null if the file cannot be decoded as an image.
            return BitmapFactory.DecodeFile(filePath, options);
        }

        /// <summary>
        /// Picks a power of two that leaves both halves at or above the request. For 4000×3000 with
        /// a request of 1000×750, the halves 2000×1500 allow 2, then 4, then stop at 8 (500 &lt;
        /// 1000). That returns 4, so the image decodes to 1000×750. An image that already fits gets
        /// 1.
        /// </summary>
        public static int calculateInSampleSize(
           BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) >= reqHeight
                        && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// A FileStream that calls a callback before each array-based Read with the current
        /// Position and before each Write with the current Length.
        /// </summary>
        public class FileStreamHelper : FileStream
        {
            private Action<long> _callback;

            public FileStreamHelper(string fileName, FileMode mode, Action<long> callback) : base(fileName, mode)
            {
                // A null callback is allowed, since both overrides invoke it with ?.
                _callback = callback;
            }

            public override void Write(byte[] array, int offset, int count)
            {
                _callback?.Invoke(Length);
                base.Write(array, offset, count);
            }

            public override int Read(byte[] array, int offset, int count)
            {
                _callback?.Invoke(Position);
                return base.Read(array, offset, count);
            }
        }
    }
}
