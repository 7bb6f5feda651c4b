/*
 * Collects one previous employer for the current subcontractor and sends it to the web API,
 * marking the employment history as done when the server accepts it. OnCreate loads the
 * subcontractor by the SubbyId extra, wires the two date pickers into read-only date fields and
 * attaches the submit handler. Submitting with an empty employer name skips the upload and returns
 * to the subcontractor list. A reply with Code "1" lets the user either add another employer on
 * the same form or complete, which clears the signup data and leaves.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Droid.Helpers;
using AuditApp.Droid.Helpers;
using Droid.Models;
using Droid.Repositories;

using Newtonsoft.Json;

using RestSharp;

using SQLite;

namespace Droid.Activities
{

    [Activity(Label = "EmploymentHistoryActivity")]

    public class EmploymentHistoryActivity : Activity
    {



        /// <summary>
        /// These two are fields, unlike the other inputs, because the date picker callbacks in the
        /// two click handlers write into them.
        /// </summary>
        private EditText txtDateTo, txtDateFrom;

        private DatabaseService db = new DatabaseService();



        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.EmploymentHistory);

            // Without the extra, the literal "na" is used as the lookup id.
            var SubbyId = Intent.GetStringExtra("SubbyId") ?? "na";
            var data = db.Get_SubContractor(SubbyId);

            var txtEmployerName = FindViewById<EditText>(Resource.Id.txtEmployerName);
            var txtEmployerAddress = FindViewById<EditText>(Resource.Id.txtEmployerAddress);
            var txtReasonForLeaving = FindViewById<EditText>(Resource.Id.txtReasonForLeaving);
            var txtRelationshipToReferee = FindViewById<EditText>(Resource.Id.txtRelationshipToReferee);
            txtDateTo = FindViewById<EditText>(Resource.Id.txtDateTo);
            txtDateFrom = FindViewById<EditText>(Resource.Id.txtDateFrom);
            // Disabled so that dates can only come from the pickers, which keeps their text in the
            // pickers' format.
            txtDateTo.Enabled = false;
            txtDateFrom.Enabled = false;

            var btnSubmit = FindViewById<Button>(Resource.Id.btnSubmit);

            var btnFrom = FindViewById<ImageButton>(Resource.Id.btnFrom);
            var btnTo = FindViewById<ImageButton>(Resource.Id.btnTo);

            btnFrom.Click += DateFromSelect_OnClick;
            btnTo.Click += DateToSelect_OnClick;

            btnSubmit.Click += async (c, e) =>
            {
                // An empty employer name counts as nothing to add. No request is sent and the user
                // returns to the list.
                if (string.IsNullOrEmpty(txtEmployerName.Text))
                {
                    this.StartActivity(typeof(SubContractorsActivity));
                    this.Finish();
                }
                else
                {
                    var client = WebApiHelper.GetClient();
                    // This is a GET request, so RestSharp sends these parameters in the query
                    // string.
                    var request = new RestRequest("UploadSubContractorEmploymentHistory", Method.GET);
                    request.AddParameter("SubbyCode", data.SubbyCode);
                    request.AddParameter("EmployerName", txtEmployerName.Text);
                    request.AddParameter("EmployerAddress", txtEmployerAddress.Text);
                    request.AddParameter("DateFrom", txtDateFrom.Text);
                    request.AddParameter("DateTo", txtDateTo.Text);
                    request.AddParameter("ReasonForLeaving", txtReasonForLeaving.Text);
                    request.AddParameter("RelationshipToReferee", txtRelationshipToReferee.Text);
                    request.AddParameter("ApiKey", "YOUR_API_KEY");
                    request.AddParameter("callback", "/");

                    // The request runs off the UI thread. When the response is not successful, a
                    // message says so.
                    IRestResponse response = await client.ExecuteAsync(request);

                    if (response.IsSuccessful)
                    {
                        // Trims two leading characters and one trailing one before parsing, so
                        // ab{"Code":"1"}c becomes {"Code":"1"}. Fewer than three characters makes
                        // Remove throw.
                        response.Content = response.Content.Remove(0, 1);
                        response.Content = response.Content.Remove(0, 1); // twice remove escape sp char'/'.
                        response.Content = response.Content.Remove(response.Content.Length - 1);



                        EmplResponse emplResponse = JsonConvert.DeserializeObject<EmplResponse>(response.Content);

                        // Code "1" means accepted. Any other code shows the server's Message as an
                        // error and leaves the form as it is.
                        if (emplResponse.Code == "1")
                        {
                            // The history is marked done locally only after the server has
                            // accepted it.
                            data.isEmploymentHistoryCpl = true;

                            db.Update_Subcontractor(data);

                            Android.Support.V7.App.AlertDialog.Builder alert;
                            alert = new Android.Support.V7.App.AlertDialog.Builder(this);
                            // Add more keeps this screen with its fields still filled, so another
                            // employer can be entered and submitted.
                            alert.SetNeutralButton("Add more", (senderAlert, argsAlert) =>
                            {
                                alert.Create().Hide();
                            });
                            alert.SetPositiveButton("Complete", (senderAlert, argsAlert) =>
                            {
                                alert.Create().Hide();

                                // Complete ends the signup flow by clearing the stored signup
                                // record before going to the list.
                                db.Clear_Signup();

                                this.StartActivity(typeof(SubContractorsActivity));
                                this.Finish();
                            });



                            alert.SetTitle("Confirm");
                            alert.SetMessage(emplResponse.Message);
                            alert.Create().Show();
                        }
                        else
                        {
                            Android.Support.V7.App.AlertDialog.Builder alert;
                            alert = new Android.Support.V7.App.AlertDialog.Builder(this);
                            alert.SetNegativeButton("Ok", (senderAlert, argsAlert) =>
                            {
                                alert.Create().Hide();
                            });
                            alert.SetTitle("Error");
                            alert.SetMessage(emplResponse.Message);
                            alert.Create().Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, "Employment history could not be sent. Please try again.", ToastLength.Long).Show();
                    }
                }
            };



        }



        private void DateFromSelect_OnClick(object sender, EventArgs eventArgs)
        {
            // The callback writes the picked date into the field in the current culture's short
            // date format.
            DatePickerHelper frag = DatePickerHelper.NewInstance(delegate (DateTime date) { txtDateFrom.Text = date.ToShortDateString(); });
            frag.Show(FragmentManager, DatePickerFragment.TAG);
        }

        private void DateToSelect_OnClick(object sender, EventArgs eventArgs)
        {
            DatePickerHelper frag = DatePickerHelper.NewInstance(delegate (DateTime date) { txtDateTo.Text = date.ToShortDateString(); });
            frag.Show(FragmentManager, DatePickerFragment.TAG);
        }

        /// <summary>
        /// Reply shape: Code "1" means success, and Message is shown in both the confirm and the
        /// error dialogs.
        /// </summary>
        public class EmplResponse
        {
            public string Code { get; set; }

            public string Message { get; set; }
        }
    }
}
