/*
 * Hosts the app's main screen: a navigation drawer whose menu selections swap fragments inside the
 * content frame or start other activities. OnCreate builds the toolbar and drawer, shows the
 * logged-in user's name from the local database, adds the home fragment as the first screen and
 * asks for external storage access. Drawer selections are handled by one handler installed through
 * SetupDrawerContent, which uses ReplaceFragment for in-page navigation. Back navigation relies on
 * the fragment back stack that ReplaceFragment fills.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Droid.Fragments;
using AlertDialog = Android.App.AlertDialog;
using Droid.Repositories;
using Android.Support.Design.Internal;
using Syncfusion.Licensing;
using System.Collections;
using Droid.Activities;
using Droid.Helpers;
using AuditApp.Droid.Helpers;
using AuditApp.Droid.Activities;

namespace Droid
{
    /// <summary>
    /// Not the launcher entry and locked to portrait, so this screen is only reached by an intent
    /// from another activity.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.DesignDemo", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        private DrawerLayout drawerLayout;
        private NavigationView navigationView;
        /// <summary>
        /// Set by ReplaceFragment to whichever fragment was last put in the content frame.
        /// </summary>
        private Android.Support.V4.App.Fragment mCurrentFragment;
        /// <summary>
        /// Home and contract fragments are created once and reused, so the IsVisible check in
        /// ReplaceFragment can tell when the chosen one is already on screen.
        /// </summary>
        private HomeFragment mHomeFragment;
        private ContractFragment mContractFragment;
        private Stack<Android.Support.V4.App.Fragment> mStackFragment;
        /// <summary>
        /// Keeps the no-internet alert returned by AlertsExt.
        /// </summary>
        private AlertDialog _dialog;
        DatabaseService db = new DatabaseService();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Registration comes before base.OnCreate and the layout inflation, so it is done
            // before any Syncfusion control can be built.
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");

            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.main);

            mHomeFragment = new HomeFragment();
            mContractFragment = new ContractFragment();
            mStackFragment = new Stack<Android.Support.V4.App.Fragment>();

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            var drawerToggle = new ActionBarDrawerToggle(this, drawerLayout, toolbar, Resource.String.drawer_open, Resource.String.drawer_close);
            drawerLayout.SetDrawerListener(drawerToggle);
            // SyncState after attaching the listener makes the toolbar's drawer icon match the
            // drawer's current open or closed state.
            drawerToggle.SyncState();

            navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);

            SetupDrawerContent(navigationView);

            var headerView = navigationView.GetHeaderView(0);
            var userNameView = headerView.FindViewById<TextView>(Resource.Id.txtHeaderUsername);

            DatabaseService db = new DatabaseService();
            var userData = db.Get_UserData();

            // The header shows AuditUserName from the locally stored user record.
            userNameView.Text = userData.AuditUserName;

            var transaction = SupportFragmentManager.BeginTransaction();
            // The first home fragment is added without AddToBackStack, so pressing back from it
            // leaves the activity rather than emptying the frame.
            transaction.Add(Resource.Id.content_frame, mHomeFragment, "Home");
            transaction.Commit();

            mCurrentFragment = mHomeFragment;

            // Each storage permission is checked and requested on its own, both with request code
            // 0, so the user may be prompted for write and read separately.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }

            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.ReadExternalStorage }, 0);
            }
        }

        void SetupDrawerContent(NavigationView navigationView)
        {

            // One handler serves every drawer item; after the switch it always marks the tapped
            // item checked and closes the drawer.
            navigationView.NavigationItemSelected += (sender, e) =>
            {
                switch (e.MenuItem.ItemId)
                {
                    case Resource.Id.nav_Home:
                        ReplaceFragment(mHomeFragment);
                        SupportActionBar.SetTitle(Resource.String.app_name);
                        break;

                    case Resource.Id.nav_new_signup:
                        // Sign-up needs a connection; without one only the alert is shown and the
                        // screen stays as it was.
                        if (NetworkCheck.isConnected())
                        {
                            var checkResult = db.Check_Signup();
                            // A true Status means a sign-up entry is already stored, so the user
                            // must choose between discarding it and resuming it.
                            if (checkResult.Status)
                            {
                                var subbie = db.Get_Signup();

                                Android.Support.V7.App.AlertDialog.Builder alertCustomBuilder = new Android.Support.V7.App.AlertDialog.Builder(this);
                                alertCustomBuilder.SetNeutralButton("Start New", (senderAlert, argsAlert) =>
                                {
                                    // Start New clears the stored sign-up first, so the contract
                                    // step begins with no leftover data.
                                    db.Clear_Signup();
                                    ReplaceFragment(mContractFragment);
                                });
                                alertCustomBuilder.SetPositiveButton("Continue", (senderAlert, argsAlert) =>
                                {
                                    var signupFragment = new SignupFragment();
                                    var bundle = new Bundle();
                                    // Continue opens a fresh SignupFragment flagged with
                                    // isContinue so it can resume the stored entry.
                                    bundle.PutBoolean("isContinue", true);
                                    signupFragment.Arguments = bundle;

                                    ReplaceFragment(signupFragment);
                                });

                                alertCustomBuilder.SetTitle("Warning");
                                alertCustomBuilder.SetMessage("Found pending entry for: " + subbie.OperatorName + ".");
                                // The dialog cannot be dismissed by tapping outside or back,
                                // forcing one of the two choices.
                                alertCustomBuilder.SetCancelable(false);
                                alertCustomBuilder.Create().Show();
                            }
                            else
                            {
                                ReplaceFragment(mContractFragment);
                            }

                            // This title is set whether the signup actually opened or the
                            // pending-entry dialog is still waiting; the no-internet alert keeps
                            // the previous screen's title.
                            SupportActionBar.Title = "Personal Detail (1/5)";
                        }
                        else
                        {
                            _dialog = new AlertsExt().ShowNoInternetError("Internet connection is required to continue. Please make sure your connection is active and try again.", this);
                        }
                        break;

                    case Resource.Id.nav_sync_data:
                        StartActivity(typeof(SubContractorsActivity));
                        // Finishing here removes this activity, so backing out of
                        // SubContractorsActivity does not return to it.
                        this.Finish();
                        break;

                    case Resource.Id.nav_local_audits:
                        StartActivity(typeof(AuditLocal));
                        break;

                    case Resource.Id.nav_local_signups:
                        StartActivity(typeof(SignupLocal));
                        break;

                    case Resource.Id.nav_logout:
                        var resultLogout = db.GetLogout();
                        // Navigation to login happens only when GetLogout reports true; otherwise
                        // the drawer just closes and the user stays here.
                        if (resultLogout)
                        {
                            StartActivity(typeof(LoginActivity));
                            this.Finish();
                        }

                        break;
                }

                e.MenuItem.SetChecked(true);

                drawerLayout.CloseDrawers();
            };
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The drawer's items come from menu_main_drawer, inflated into the navigation view
            // when the options menu is created; returning true keeps the menu shown.
            navigationView.InflateMenu(Resource.Menu.menu_main_drawer);
            return true;
        }

        void ShowFragment(Android.Support.V4.App.Fragment fragment)
        {
            if (fragment.IsVisible)
                return;

            var trans = SupportFragmentManager.BeginTransaction();
            trans.SetCustomAnimations(Resource.Animation.anim_card_appear, Resource.Animation.anim_card_disappear, Resource.Animation.anim_card_appear, Resource.Animation.anim_card_disappear);

            trans.Hide(mCurrentFragment);
            trans.Show(fragment);
            trans.AddToBackStack(null);
            trans.Commit();

            mStackFragment.Push(mCurrentFragment);
            mCurrentFragment = fragment;
        }

        void ReplaceFragment(Android.Support.V4.App.Fragment fragment)
        {
            // Skipping a fragment already on screen avoids stacking a duplicate transaction when
            // the same drawer item is chosen twice.
            if (fragment.IsVisible)
                return;

            var trans = SupportFragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.content_frame, fragment);
            // Each replacement is recorded on the back stack, so back returns to the previous
            // fragment, ending at the home fragment.
            trans.AddToBackStack(null);
            trans.Commit();

            mCurrentFragment = fragment;
        }

        public override void OnBackPressed()
        {
            // The base handling pops the fragment back stack first and finishes the activity only
            // once that stack is empty.
            base.OnBackPressed();
        }
    }
}
