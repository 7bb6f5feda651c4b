/*
 * Fills a grid of documentation types for the SignupDocs activity, showing each name and either a
 * downsampled thumbnail or a placeholder image. Items marked mandatory get a "(*) " prefix.
 * Tapping an empty cell asks the activity to capture a portrait photo for that DocumentationID.
 * Tapping a filled cell opens a bottom sheet with a larger preview and delete, recapture and
 * dismiss buttons. The context must be a SignupDocs activity, because every handler casts to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Activity = Android.App.Activity;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using static AuditApp.Droid.Helpers.AmsModels;
using AuditApp.Droid.CameraHelper;
using Droid.CameraHelper;

namespace AuditApp.Droid.Helpers
{
    class DocsAdapter : BaseAdapter<DocumentationType>
    {

        Activity context;
        List<DocumentationType> items;
        /// <summary>
        /// A single field holds the sheet most recently opened from any cell.
        /// </summary>
        private BottomSheetDialog mBottomSheetDialog;


        public DocsAdapter(Activity context, List<DocumentationType> gridViewtems) : base()
        {
            this.context = context;
            this.items = gridViewtems;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override DocumentationType this[int position]  // Indexer declaration
        {
            get { return items[position]; }
        }

        public override long GetItemId(int position)
        {
            // Row ids are just positions.
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            DocumentationType item = items[position];
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.ImageItemsGridViewItem, null);
            }
            ImageView photoGridView = view.FindViewById<ImageView>(Resource.Id.photoGridView);
            TextView docName = view.FindViewById<TextView>(Resource.Id.gridItemLabel);
            LinearLayout backgroundContainer = view.FindViewById<LinearLayout>(Resource.Id.background_container);
            docName.Text = item.DocumentationName;
            // Only the exact string "Y" marks an item as mandatory; any other value, including
            // "y", does not.
            if (item.IsMandatory == "Y")
            {
                docName.Text = "(*) " + docName.Text;
            }

            if (!string.IsNullOrEmpty(item.ImagePath))
            {
                // Decodes the file at a reduced sample size for a 100 by 100 target rather than
                // loading the full photo into a grid cell.
                photoGridView.SetImageBitmap(decodeSampledBitmapFromResource(item.ImagePath, 100, 100));
            }
            else
            {
                photoGridView.SetImageResource(Resource.Drawable.emptyImg);
            }


            LocalOnclickListener mOnclickListener = new LocalOnclickListener();
            mOnclickListener.HandleOnClick = async () =>
            {
                //selected
                if (string.IsNullOrEmpty(item.ImagePath))
                {
                    // Capture runs in the activity with the back camera at quality 70 and a 720 by
                    // 1280 request; the activity handles the result for this DocumentationID.
                    await ((Activities.SignupDocs)context)
                    .Capture(new CameraRequest
                    {
                        Orientation = SurfaceOrientation.Portrait,
                        UseFrontCamera = false,
                        CompressionQuality = 70,
                        LayoutMode = LayoutMode.NoBlank,
                        ReqWidth = 720,
                        ReqHeight = 1280,
                    }, item.DocumentationID);
                    return;
                }
                else
                {
                    mBottomSheetDialog = new BottomSheetDialog(context);
                    mBottomSheetDialog.SetContentView(Resource.Layout.ViewPhotoLayout);
                    ImageView photo = mBottomSheetDialog.FindViewById<ImageView>(Resource.Id.photo);
                    Button btnDelete = mBottomSheetDialog.FindViewById<Button>(Resource.Id.btnDelete);
                    Button btnRecapture = mBottomSheetDialog.FindViewById<Button>(Resource.Id.btnRecapture);
                    Button btnDismiss = mBottomSheetDialog.FindViewById<Button>(Resource.Id.btnDismiss);



                    // The preview is decoded larger than the thumbnail, at 600 by 800 with quality
                    // 60.
                    Bitmap bm = LocalVars.GetImageBitmapFromUrl(item.ImagePath, 600f, 800f, 60, false);
                    photo.SetImageBitmap(bm);


                    btnDismiss.Click += delegate
                    {
                        // Each button that closes the sheet recycles the preview bitmap, which is
                        // used only by this sheet.
                        bm.Recycle();
                        mBottomSheetDialog.Dismiss();
                    };

                    btnDelete.Click += delegate
                    {
                        // Deletes the file and clears the item's path, then asks the activity to
                        // refresh so the cell shows the placeholder.
                        System.IO.File.Delete(item.ImagePath);
                        mBottomSheetDialog.Dismiss();
                        Toast.MakeText(context, "Image has been deleted", ToastLength.Short).Show();
                        bm.Recycle();
                        item.ImagePath = "";
                        ((Activities.SignupDocs)context).UpdateAdapter();
                    };

                    btnRecapture.Click += async delegate
                    {
                        await ((Activities.SignupDocs)context)
                            .Capture(new CameraRequest
                            {
                                Orientation = SurfaceOrientation.Portrait,
                                UseFrontCamera = false,
                                CompressionQuality = 70,
                                LayoutMode = LayoutMode.NoBlank,
                                ReqWidth = 720,
                                ReqHeight = 1280,
                            }, item.DocumentationID);
                        // Dismissing and recycling wait until Capture has finished.
                        mBottomSheetDialog.Dismiss();
                        bm.Recycle();
                    };

                    mBottomSheetDialog.Show();
                }


            };
            view.SetOnClickListener(mOnclickListener);

            return view;
        }

        public static Bitmap decodeSampledBitmapFromResource(String filePath, int reqWidth, int reqHeight)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            // The first pass with InJustDecodeBounds reads only OutWidth and OutHeight and loads
            // no pixels. The second pass decodes using the computed sample size.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(filePath, options);
            options.InSampleSize = calculateInSampleSize(options, reqWidth, reqHeight);
            options.InJustDecodeBounds = false;

            return BitmapFactory.DecodeFile(filePath, options);
        }

        /// <summary>
        /// The sample size doubles while half the image still reaches the target on both sides. For
        /// example, 4000 by 3000 with a 100 by 100 target has halves of 2000 and 1500, which give
        /// 16, because 1500 / 16 = 93 is below 100. The result is a 250 by 187 decode. Images that
        /// already fit the target return 1.
        /// </summary>
        public static int calculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;
                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }


        /// <summary>
        /// Downloads synchronously with WebClient, blocking until the data arrives, and decodes the
        /// bytes. It returns null when no bytes come back; DownloadData exceptions propagate.
        /// </summary>
        public Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            using (var webClient = new System.Net.WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }

        /// <summary>
        /// Forwards Java clicks to HandleOnClick, which must be set before the first click.
        /// </summary>
        public class LocalOnclickListener : Java.Lang.Object, View.IOnClickListener
        {
            public void OnClick(View v)
            {
                HandleOnClick();
            }
            public Action HandleOnClick { get; set; }
        }

    }
}
