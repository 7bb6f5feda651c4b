/*
 * Last page of the sign-up wizard. It loads the shared sign-up record and shows the next-of-kin
 * name, contact number and address. On submit it copies them back, validates them and saves. After
 * saving it leaves the fragment flow and finishes the current activity. It starts the signature
 * activity when no signature path is stored yet, and the completion activity otherwise.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Droid.Activities;
using Droid.Models;
using static AuditApp.Droid.Helpers.AmsModels;
using Droid.Repositories;

namespace Droid.Fragments
{
    public class NextOfKinFragment : Android.Support.V4.App.Fragment
    {
        DatabaseService db = new DatabaseService();
        UploadSubContractorModel model;
        View view;
        EditText txtNextOfKinName;
        EditText txtNextOfKinContactNumber;
        EditText txtNextOfKinAddress;

        Button btnSubmitOperatorPageFive;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.Layout_Register_NextOfKin, container, false);

            // Loaded fresh on each view creation, so values saved earlier appear again.
            model = db.Get_Signup();

            txtNextOfKinName = view.FindViewById<EditText>(Resource.Id.txtNextOfKinName);
            txtNextOfKinContactNumber = view.FindViewById<EditText>(Resource.Id.txtNextOfKinContactNumber);
            txtNextOfKinAddress = view.FindViewById<EditText>(Resource.Id.txtNextOfKinAddress);

            btnSubmitOperatorPageFive = view.FindViewById<Button>(Resource.Id.btnSubmitOperatorPageFive);

            //Fill Data
            txtNextOfKinName.Text = model.NextOfKinName;
            txtNextOfKinContactNumber.Text = model.NextOfKinContactNumber;
            txtNextOfKinAddress.Text = model.NextOfKinAddress;

            btnSubmitOperatorPageFive.Click += (c, e) =>
            {
                //Assign Field values to object properties
                model.NextOfKinName = txtNextOfKinName.Text;
                model.NextOfKinContactNumber = txtNextOfKinContactNumber.Text;
                model.NextOfKinAddress = txtNextOfKinAddress.Text;


                // Checks run in a fixed order, and the first failure is the one reported.
                var valid = ValidateModel(model);

                if (!valid.Status)
                {
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);

                    alert.SetPositiveButton("Close", (senderAlert, argsAlert) =>
                    {
                        alert.Create().Hide();

                        // EditControl is always set when validation fails on this page, so focus
                        // lands on the first empty required field.
                        valid.EditControl.RequestFocus();
                    });
                    alert.SetTitle("Error");
                    alert.SetMessage(valid.Message);
                    alert.SetCancelable(false);
                    alert.Create().Show();
                }
                else
                {
                    // The record is saved before either activity starts, so the signature or
                    // completion step works from the updated data.
                    var myResponse = db.Update_Signup(model);

                    // A null or empty signature path sends the user to capture a signature first.
                    // Otherwise sign-up goes straight to completion.
                    if (string.IsNullOrEmpty(model.SignaturePath))
                    {
                        Activity.StartActivity(typeof(SignatureActivity));
                        // Finishing the current activity after starting the next one closes the
                        // wizard, so Back does not return to it.
                        Activity.Finish();
                    }
                    else
                    {
                        Activity.StartActivity(typeof(CompleteSignupActivity));
                        Activity.Finish();

                    }
                };
            };

            return view;
        }

        private PageFiveResponse ValidateModel(UploadSubContractorModel model)
        {
            PageFiveResponse response = new PageFiveResponse() { Status = false };

            // Name is checked before contact number, and the address is optional. For example,
            // name "A" with an empty number fails with "Contact number is required" and focus on
            // the number box.
            if (string.IsNullOrEmpty(model.NextOfKinName))
            {
                response.Message = "Name is required";
                response.EditControl = txtNextOfKinName;
                return response;
            }
            
            if (string.IsNullOrEmpty(model.NextOfKinContactNumber))
            {
                response.Message = "Contact number is required";
                response.EditControl = txtNextOfKinContactNumber;
                return response;
            }
            response.Status = true;

            return response;
        }

        /// <summary>
        /// Validation result. Status starts false and becomes true only once both required fields
        /// are filled.
        /// </summary>
        private class PageFiveResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
            public EditText EditControl { get; set; }
        }

        public override void OnResume()
        {
            // Runs each time the page resumes, putting back this page's title and step count.
            base.OnResume();

            (((AppCompatActivity)Activity).SupportActionBar).Title = "Next Of Kin Details (5/5)";
        }
    }
}
