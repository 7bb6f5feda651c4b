using Android.App;
using Android.OS;
using Android.Widget;
using AuditApp.Droid.Repositories;

namespace AuditApp.Droid.Activities
{
    /// <summary>
    /// The sign-ups stored on this device with their status.
    /// </summary>
    [Activity(Label = "Local sign-ups")]
    public class SignupLocal : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SignupLocal);

            // The list is read once on creation, so sign-ups changed elsewhere appear only when
            // this activity is created again.
            FindViewById<ListView>(Resource.Id.lvSignups).Adapter = new SignupLocalAdapter(this, new DbSignups().Get_SignupList());
        }
    }
}
