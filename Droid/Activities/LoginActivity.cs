/*
 * Launch screen that signs the user in, or goes straight to the main screen when a signed-in user
 * is already stored. It shows the app version and refreshes three network indicators. The login
 * button shows a wait dialog, then runs Login on a background task. Login sends the trimmed user
 * name, password and company code. Success opens the main screen, while a rejection or any
 * exception dismisses the dialog, shows a message and refreshes the indicators.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

using Droid.Helpers;
using AuditApp.Droid.Helpers;
using Droid.Repositories;
using Droid.Models;

namespace Droid.Activities
{

    [Activity(Label = "LoginActivity", MainLauncher = true, Theme = "@style/Theme.DesignDemo", ScreenOrientation = ScreenOrientation.Portrait)]

    public class LoginActivity : LocalData
    {

        /// <summary>
        /// Read once, when the class is first used, from the installed package's version name.
        /// </summary>
        public static String APP_VERSION = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName.ToString();

        private Button btnLogin;

        private EditText txtUser;

        private EditText txtPass;

        private EditText txtCompanyCode;

        private TextView txtVersion;

        protected override void OnCreate(Bundle savedInstanceState)

        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Login);

            DatabaseService Database = new DatabaseService();

            // A stored user means an earlier login succeeded, so the form is skipped. Finish only
            // schedules the close, so the rest of OnCreate still runs.
            if (Database.Get_UserData() != null)

            {

                this.StartActivity(typeof(MainActivity));

                this.Finish();

            }

            btnLogin = FindViewById<Button>(Resource.Id.button1);

            txtUser = FindViewById<EditText>(Resource.Id.editText2);

            txtPass = FindViewById<EditText>(Resource.Id.editText3);

            txtCompanyCode = FindViewById<EditText>(Resource.Id.editText1);

            txtVersion = FindViewById<TextView>(Resource.Id.textView2);



            // Shown as "v" followed by the package version name.
            txtVersion.Text = "v" + APP_VERSION; // dynamic load build version





            // Sets the indicators once at start. They are refreshed again only after a failed
            // login.
            CheckInternetConnection();

            btnLogin.Click += (c, e) =>

            {

                // The wait dialog is kept in alert so Login can dismiss it when the answer comes.
                RunOnUiThread(() => { alert = ShowAlert(this, "Please wait...", Resource.Drawable.btn_rounded); });



                // The click runs on the UI thread, so the RunOnUiThread call above ran at once and
                // alert is set before this task starts Login on a worker.
                var t = new Task(() => Login());

                t.Start();

            };

        }



        private async void Login()

        {
            // An exception, such as a network failure, closes the wait dialog with a message.
            try
            {
                var client = new WebApiHelper();

                // The inputs are trimmed, so spaces typed around the user name, password or
                // company code are ignored.
                var result = await client.Login(txtUser.Text.Trim(), txtPass.Text.Trim(), txtCompanyCode.Text.Trim());

                if (result.isOK)

                {

                    alert.Dismiss();

                    this.StartActivity(typeof(MainActivity));

                    this.Finish();

                }

                else

                {

                    alert.Dismiss();

                    // Toasts and indicator updates are posted to the UI thread because Login runs
                    // on a worker.
                    RunOnUiThread(() => { Toast.MakeText(this, "Invalid username or password", ToastLength.Long).Show(); });

                    RunOnUiThread(() => { CheckInternetConnection(); });

                }
            }
            catch (Exception)
            {

                alert.Dismiss();

                RunOnUiThread(() => { Toast.MakeText(this, "Unable to log in. Please check your connection and try again.", ToastLength.Long).Show(); });

                RunOnUiThread(() => { CheckInternetConnection(); });

            }
        }



        /// <summary>
        /// The wait dialog, created by the click handler and dismissed by Login on every outcome.
        /// </summary>
        private Android.App.AlertDialog alert;



        public void CheckInternetConnection()

        {

            var netStatus = FindViewById<ImageView>(Resource.Id.imageView4);

            var wifiStatus = FindViewById<ImageView>(Resource.Id.imageView6);

            var lteStatus = FindViewById<ImageView>(Resource.Id.imageView8);



            // Each indicator is set on its own from NetworkCheck, so any mix of yes and no images
            // can show.
            if (NetworkCheck.isConnected())

            {

                netStatus.SetImageResource(Resource.Drawable.yes_indicator);

            }

            else

            {

                netStatus.SetImageResource(Resource.Drawable.no_indicator);

            }



            if (NetworkCheck.isWiFi())

            {

                wifiStatus.SetImageResource(Resource.Drawable.yes_indicator);

            }

            else

            {

                wifiStatus.SetImageResource(Resource.Drawable.no_indicator);

            }



            if (NetworkCheck.isLTE())

            {

                lteStatus.SetImageResource(Resource.Drawable.yes_indicator);

            }

            else

            {

                lteStatus.SetImageResource(Resource.Drawable.no_indicator);

            }

        }

    }

}
