using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AuditApp.Droid.Repositories;

namespace AuditApp.Droid.Activities
{
    /// <summary>
    /// One stored sign-up, opened with its row id in the "id" extra: its name, operator code and
    /// which sections are done, with the way into its documents.
    /// </summary>
    [Activity(Label = "Sign-up")]
    public class SignupEdit : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SignupEdit);

            string id = Intent.GetStringExtra("id");
            var signup = new DbSignups().Get_Signup_By_Id(Convert.ToInt32(id));

            FindViewById<TextView>(Resource.Id.txtSignupName).Text = signup.Name;
            FindViewById<TextView>(Resource.Id.txtOperatorCode).Text = "Operator code: " + signup.OperatorCode;
            FindViewById<TextView>(Resource.Id.txtSections).Text = "Contract: " + signup.IsContract + ", Bank: " + signup.IsBankDetails + ", Driving: " + signup.IsDriving
                + ", Business: " + signup.IsBusiness + ", Next of kin: " + signup.IsNextOfKin + ", Documents: " + signup.IsDocuments + ", Signature: " + signup.IsSignature
                + ", DVLA: " + signup.IsDVLA + ", Audit: " + signup.IsAudit + ", Employment: " + signup.IsEmploymentHistory;

            FindViewById<Button>(Resource.Id.btnDocuments).Click += (c, e) =>
            {
                Intent intent = new Intent(this, typeof(SignupDocs));
                intent.PutExtra("id", id);
                StartActivity(intent);
            };
        }
    }

    /// <summary>
    /// A synced sign-up with neither audit nor signature yet; shown as SignupEdit shows it.
    /// </summary>
    [Activity(Label = "Synced sign-up")]
    public class SignupEditSynced : SignupEdit
    {
    }
}
