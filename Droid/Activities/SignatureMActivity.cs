/*
 * Captures a second signature, named after the signed-in audit user, and ends the signature steps
 * by opening CompleteSignupActivity. The signup record is loaded in OnCreate, and the stored user
 * is read on each confirm. The image goes to the public Pictures folder, and its path is saved as
 * SignatureMPath on the same record the first signature screen updated.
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

    [Activity(Label = "SignatureMActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]

    public class SignatureMActivity : Activity
    {

        private DatabaseService db = new DatabaseService();

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SignatureM);

            var signatureView = FindViewById<Xamarin.Controls.SignaturePadView>(Resource.Id.signatureView);
            var btnConfirm = FindViewById<Button>(Resource.Id.button1);
            var data = db.Get_Signup();
            btnConfirm.Click += async (c, e) =>
            {

                // The file name uses the stored audit user's name rather than the operator's.
                var userData = db.Get_UserData();

                var externalpath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
                var path = externalpath.AbsolutePath;

                // The name is the user name, then the day, month and year numbers run together,
                // then _signatureM.png. A second save on the same day overwrites the file.
                var file = System.IO.Path.Combine(path, userData.AuditUserName + "_" + DateTime.Now.Day + DateTime.Now.Month + DateTime.Now.Year + "_signatureM.png");
                using (var imageStream = await signatureView.GetImageStreamAsync(Xamarin.Controls.SignatureImageFormat.Png, Color.Black, Color.White, 1f, true, true))
                using (var dest = File.Create(file))
                {
                    await imageStream.CopyToAsync(dest);
                }
                // Recorded only after the image is written, then saved with the signup record
                // before moving on.
                data.SignatureMPath = file;
                db.Update_Signup(data);
                this.StartActivity(typeof(CompleteSignupActivity));
                this.Finish();
            };
        }
    }
}
