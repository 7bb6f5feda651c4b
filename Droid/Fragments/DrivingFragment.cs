/*
 * Third page of the sign-up wizard. It loads the shared sign-up record and shows driving licence,
 * national insurance, passport, visa and CBT details, plus spinners for licence country and
 * insurance excess band. Four image buttons open one date picker, and the button pressed decides
 * which read-only date box gets the date. On submit every field and both spinner texts are copied
 * into the record. The record is then validated and saved, and the business details page replaces
 * this one on the back stack. The CBT fields sit in a container shown only while the biker switch
 * is on.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Droid.Activities;
using Droid.Helpers;
using Droid.Models;
using static AuditApp.Droid.Helpers.AmsModels;
using Droid.Repositories;
using System;
using System.Linq;

namespace Droid.Fragments
{
    public class DrivingFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// The record is shared with the other pages through the database. Each page reads it when
        /// its view is created and writes it back on submit.
        /// </summary>
        DatabaseService db = new DatabaseService();
        UploadSubContractorModel model;
        AlertsExt al = new AlertsExt();
        View view;
        Android.App.AlertDialog _dialog;

        Spinner spDrivingLicenseCountryOfIssue;
        Spinner spInsuranceExcessBand;

        EditText txtDrivingLicenceNumber;
        EditText txtDrivingLicenseHeldFrom;

        ImageButton btnDLHeldFrom;

        EditText txtDrivingLicenceExpiry;
        ImageButton btnDLExpiry;

        EditText txtNINumber;

        EditText txtPassportNumber;

        EditText txtVisaExpiryDate;
        ImageButton btnVisaExpiryDate;

        Switch cbIsBiker;

        EditText txtCBTNumber;

        EditText txtCBTExpDate;
        ImageButton btnCBTExpDate;


        Button btnSubmitOperatorPageThree;

        LinearLayout BikerContainer;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.Layout_Register_DrivingAndDocs, container, false);

            // Read on every view creation, so returning with Back shows the last saved values.
            model = db.Get_Signup();

            cbIsBiker = view.FindViewById<Switch>(Resource.Id.cbIsBiker);
            BikerContainer = view.FindViewById<LinearLayout>(Resource.Id.BikerContainer);


            txtCBTExpDate = view.FindViewById<EditText>(Resource.Id.txtCBTExpDate);
            txtCBTNumber = view.FindViewById<EditText>(Resource.Id.txtCBTNumber);


            txtDrivingLicenceExpiry = view.FindViewById<EditText>(Resource.Id.txtDrivingLicenceExpiry);
            txtDrivingLicenceNumber = view.FindViewById<EditText>(Resource.Id.txtDrivingLicenceNumber);
            txtDrivingLicenseHeldFrom = view.FindViewById<EditText>(Resource.Id.txtDrivingLicenseHeldFrom);
            txtNINumber = view.FindViewById<EditText>(Resource.Id.txtNINumber);

            btnDLHeldFrom = view.FindViewById<ImageButton>(Resource.Id.btnDLHeldFrom);

            txtPassportNumber = view.FindViewById<EditText>(Resource.Id.txtPassportNumber);
            txtVisaExpiryDate = view.FindViewById<EditText>(Resource.Id.txtVisaExpiryDate);

            btnCBTExpDate = view.FindViewById<ImageButton>(Resource.Id.btnCBTExpDate);
            btnDLExpiry = view.FindViewById<ImageButton>(Resource.Id.btnDLExpiry);
            btnSubmitOperatorPageThree = view.FindViewById<Button>(Resource.Id.btnSubmitOperatorPageThree);

            btnVisaExpiryDate = view.FindViewById<ImageButton>(Resource.Id.btnVisaExpiryDate);
            spDrivingLicenseCountryOfIssue = view.FindViewById<Spinner>(Resource.Id.spDrivingLicenseCountryOfIssue);
            spInsuranceExcessBand = view.FindViewById<Spinner>(Resource.Id.spInsuranceExcessBand);

            // Starts hidden, and the switch is not restored from the model. After returning, the
            // CBT fields stay hidden until the switch is turned on again, though their saved
            // values are still filled in.
            BikerContainer.Visibility = ViewStates.Gone;

            //Disable Editext
            txtCBTExpDate.Enabled = false;
            // These four date boxes are filled only by the picker, which keeps their text in
            // ToShortDateString form.
            txtDrivingLicenceExpiry.Enabled = false;
            txtVisaExpiryDate.Enabled = false;
            txtDrivingLicenseHeldFrom.Enabled = false;

            //Fill Data
            txtCBTExpDate.Text = model.CBTExpDate;
            txtCBTNumber.Text = model.CBTNumber;
            txtDrivingLicenceExpiry.Text = model.DrivingLicenceExpiry;
            txtDrivingLicenceNumber.Text = model.DrivingLicenceNumber;
            txtDrivingLicenseHeldFrom.Text = model.DrivingLicenseHeldFrom;
            txtNINumber.Text = model.NINumber;
            txtPassportNumber.Text = model.PassportNumber;
            txtVisaExpiryDate.Text = model.VisaExpiryDate;

            // Cached lookup data, used here for the insurance excess bands.
            var data = db.Get_CachData();

            // Entries read as BandID, then " - ", then BandName, for example "2 - Standard".
            var spInsuranceExcessBandAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem,
                data.InsuranceExcessBands.Select(x => x.BandID + " - " + x.BandName).ToArray());

            spInsuranceExcessBandAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleListItem1);

            spInsuranceExcessBand.Adapter = spInsuranceExcessBandAdapter;


            //Country
            var countries = Droid.Helpers.LocalData.GetCountries(); ;

            // Country names from LocalData fill the licence country spinner in the order given.
            var spCountryOfIssueAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, countries);

            spCountryOfIssueAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleListItem1);

            spDrivingLicenseCountryOfIssue.Adapter = spCountryOfIssueAdapter;
            // The saved country text is matched exactly against the list, so a country missing
            // from the list gives an index of -1.
            spDrivingLicenseCountryOfIssue.SetSelection(countries.ToList().IndexOf(model.DrivingLicenseCountryOfIssue));

            // The match is made against the same "BandID - BandName" text that the spinner stores
            // on save, so the saved band is selected on return; an unsaved one gives -1 and the
            // spinner default.
            spInsuranceExcessBand.SetSelection(data.InsuranceExcessBands.Select(x => x.BandID + " - " + x.BandName).ToList().IndexOf(model.InsuranceExcessBand));

            // Only the visibility of the CBT container depends on the switch. Its fields are
            // copied into the model on submit whether they are shown or not.
            cbIsBiker.CheckedChange += (sender, e) =>
            {
                if (e.IsChecked)
                {
                    BikerContainer.Visibility = ViewStates.Visible;
                }
                else
                {
                    BikerContainer.Visibility = ViewStates.Gone;
                }
            };

            // All four buttons share one handler. The sender is passed on so the picker callback
            // can tell which button was pressed.
            btnDLHeldFrom.Click += DateSelect_OnClick;
            btnDLExpiry.Click += DateSelect_OnClick;
            btnVisaExpiryDate.Click += DateSelect_OnClick;
            btnCBTExpDate.Click += DateSelect_OnClick;

            btnSubmitOperatorPageThree.Click += async (c, e) =>
            {
                //Assign Field values to object properties
                model.CBTExpDate = txtCBTExpDate.Text;
                model.CBTNumber = txtCBTNumber.Text;
                model.DrivingLicenceExpiry = txtDrivingLicenceExpiry.Text;
                model.DrivingLicenceNumber = txtDrivingLicenceNumber.Text;
                model.DrivingLicenseHeldFrom = txtDrivingLicenseHeldFrom.Text;
                model.NINumber = txtNINumber.Text;
                model.PassportNumber = txtPassportNumber.Text;
                model.VisaExpiryDate = txtVisaExpiryDate.Text;

                // Spinners are saved as their display text, so the country is stored by name, and
                // the band in the same combined form used to reselect it.
                model.DrivingLicenseCountryOfIssue = spDrivingLicenseCountryOfIssue.SelectedItem.ToString();
                model.InsuranceExcessBand = spInsuranceExcessBand.SelectedItem.ToString();

                var valid = ValidateModel(model);

                if (!valid.Status)
                {
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);

                    alert.SetPositiveButton("Close", (senderAlert, argsAlert) =>
                    {
                        alert.Create().Hide();

                        valid.EditControl.RequestFocus();
                    });
                    alert.SetTitle("Error");
                    alert.SetMessage(valid.Message);
                    alert.SetCancelable(false);
                    alert.Create().Show();
                }
                else
                {
                    // Saved before navigating so the business details page, which loads its own
                    // copy, sees these values.
                    var myResponse = db.Update_Signup(model);

                    Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();

                    BussinesFragment pageFour = new BussinesFragment();

                    transaction.Replace(Resource.Id.content_frame, pageFour);
                    // Added to the back stack so Back returns here, and this page then reloads
                    // from the saved record.
                    transaction.AddToBackStack(null);
                    transaction.Commit();

                    (((AppCompatActivity)Activity).SupportActionBar).Title = "Business Details (4/5)";
                };
            };

            return view;
        }

 
        /// <summary>
        /// Sets Status true for every model, so this page always goes on to save, and Message and
        /// EditControl stay null.
        /// </summary>
        private PageThreeResponse ValidateModel(UploadSubContractorModel model)
        {
            PageThreeResponse response = new PageThreeResponse() { Status = false };

            response.Status = true;

            return response;
        }

        private void DateSelect_OnClick(object sender, System.EventArgs eventArgs)
        {
            ShowCalendarPicker(sender);
        }

        private void ShowCalendarPicker(object sender)
        {

            // The callback captures the sender, so the date goes to the box next to the button
            // that opened the picker.
            var frag = DatePickerFragment.NewInstance(delegate (DateTime date)
            {

                ImageButton btn = (ImageButton)sender;

                // For example, a date picked after pressing btnDLExpiry lands in the licence
                // expiry box. An id that matches no case changes nothing.
                switch (btn.Id)
                {
                    case Resource.Id.btnDLHeldFrom:
                        txtDrivingLicenseHeldFrom.Text = date.ToShortDateString();
                        break;
                    case Resource.Id.btnDLExpiry:
                        txtDrivingLicenceExpiry.Text = date.ToShortDateString();
                        break;
                    case Resource.Id.btnCBTExpDate:
                        txtCBTExpDate.Text = date.ToShortDateString();
                        break;
                    case Resource.Id.btnVisaExpiryDate:
                        txtVisaExpiryDate.Text = date.ToShortDateString();
                        break;
                }
            });

            // Shown with this fragment's FragmentManager and tag.
            frag.Show(FragmentManager, Tag);
        }

        /// <summary>
        /// Validation result. Status allows saving, and Message and EditControl give the error
        /// dialog's text and the field to focus.
        /// </summary>
        private class PageThreeResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
            public EditText EditControl { get; set; }
        }

        public override void OnResume()
        {
            // Runs again when Back returns from the business page, restoring this page's title.
            base.OnResume();

            (((AppCompatActivity)Activity).SupportActionBar).Title = "Driving and Docs Details (3/5)";
        }
    }
}
