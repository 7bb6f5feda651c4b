/*
 * Captures the operator's signature on a landscape pad, saves it as a PNG and moves on to the
 * second signature screen. The signup record is read once in OnCreate. Pressing confirm writes the
 * image to the public Pictures folder, stores that path on the record and saves it, then opens
 * SignatureMActivity and closes this screen.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Droid.Helpers;
using Droid.Models;
using Droid.Repositories;

using static System.Net.Mime.MediaTypeNames;

namespace Droid.Activities
{

    [Activity(Label = "SignatureActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]

    public class SignatureActivity : Activity
    {

        private DatabaseService db = new DatabaseService();

        protected override void OnCreate(Bundle savedInstanceState)

        {

            base.OnCreate(savedInstanceState);



            SetContentView(Resource.Layout.Signature);



            var signatureView = FindViewById<Xamarin.Controls.SignaturePadView>(Resource.Id.signatureView);

            var btnConfirm = FindViewById<Button>(Resource.Id.button1);



            // Loaded once. The confirm handler changes and saves this same instance.
            var data = db.Get_Signup();



            btnConfirm.Click += async (c, e) =>

            {

                try

                {

                    var externalpath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);



                    var path = externalpath.AbsolutePath;



                    // The file name is the operator name, then the day, month and year numbers
                    // joined without separators or padding, then _signature.png. File.Create
                    // overwrites an existing file of that name.
                    var file = System.IO.Path.Combine(path, data.OperatorName + "_" + DateTime.Now.Day + DateTime.Now.Month + DateTime.Now.Year + "_signature.png");



                    // Renders black strokes on white at scale 1 as a PNG and copies the stream
                    // into the new file.
                    using (var imageStream = await signatureView.GetImageStreamAsync(Xamarin.Controls.SignatureImageFormat.Png, Color.Black, Color.White, 1f, true, true))

                    using (var dest = File.Create(file))

                    {

                        await imageStream.CopyToAsync(dest);

                    }



                    // The path is recorded only after the file has been fully written.
                    data.SignaturePath = file;

                    db.Update_Signup(data);

                    StartActivity(typeof(SignatureMActivity));

                    Finish();

                }

                catch (Exception)

                {

                    // Any failure is rethrown unchanged. The path update and navigation above are
                    // skipped.
                    throw;

                }

            };

        }

    }

}
