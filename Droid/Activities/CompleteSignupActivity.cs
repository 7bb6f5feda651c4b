using Android.App;
using Android.OS;
using Android.Widget;
using Droid.Helpers;
using Droid.Models;
using Droid.Repositories;
using Newtonsoft.Json;
using static AuditApp.Droid.Helpers.AmsModels;

namespace Droid.Activities
{
    /// <summary>
    /// Last step of the sign-up: uploads the pending sign-up and records the new sub-contractor
    /// with its two signature images under the code the service returns.
    /// </summary>
    [Activity(Label = "CompleteSignupActivity")]
    public class CompleteSignupActivity : Activity
    {
        private DatabaseService db = new DatabaseService();
        private AlertsExt al = new AlertsExt();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.CompleteSignup);

            FindViewById<TextView>(Resource.Id.txtSignupName).Text = db.Get_Signup().OperatorName;

            Upload();
        }

        /// <summary>
        /// Runs from OnCreate and again from the retry button. Each run reads the pending sign-up
        /// afresh.
        /// </summary>
        private async void Upload()
        {
            var data = db.Get_Signup();
            AlertDialog progress = al.ShowProgress(this);

            var response = await new WebApiHelper().UploadSubcontractor(data);

            progress.Dismiss();

            SignupResponse result = null;
            if (response.isOK)
            {
                // The first two characters and the last one are cut off before parsing, as on the
                // sign-up pages. This needs at least three characters.
                response.Content = response.Content.Remove(0, 2);
                response.Content = response.Content.Remove(response.Content.Length - 1);
                result = JsonConvert.DeserializeObject<SignupResponse>(response.Content);
            }

            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            // The dialog cannot be dismissed without choosing, so the user either continues or
            // retries.
            alert.SetCancelable(false);

            // Only status "1" counts as success. A failed request or any other status shows the
            // error with a retry.
            if (result != null && result.NewSubbyStatus == "1")
            {
                // Both signature images are stored under the code the service returned.
                db.Add_SubContractor(new SubContractors { SubbyCode = result.NewSubbyCode, OperatorName = data.OperatorName });
                db.Add_SubContractorImage(new SubContractorImages { SubbyCode = result.NewSubbyCode, ImagePath = data.SignaturePath });
                db.Add_SubContractorImage(new SubContractorImages { SubbyCode = result.NewSubbyCode, ImagePath = data.SignatureMPath });

                alert.SetTitle("Sign-up complete");
                alert.SetMessage(result.NewSubbyMessage);
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    StartActivity(typeof(SubContractorsActivity));
                    Finish();
                });
            }
            else
            {
                alert.SetTitle("Error");
                alert.SetMessage(result != null ? result.NewSubbyMessage : "Upload failed: " + response.StatusCode);
                alert.SetPositiveButton("Try again", (senderAlert, args) =>
                {
                    Upload();
                });
            }
            alert.Show();
        }
    }
}
