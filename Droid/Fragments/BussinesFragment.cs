/*
 * Fourth page of the sign-up wizard. It loads the shared sign-up record from the local database
 * and shows its company registration, tax reference, VAT number and VAT returns due date. On
 * submit it writes the edited values back. The due date box is read-only and is filled through a
 * date picker. Once validation passes, the record is saved before the next-of-kin page replaces
 * this one in the content frame, so that page reads the updated record when it loads.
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
using Java.Lang;
using System;

namespace Droid.Fragments
{
    public class BussinesFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Each page creates its own DatabaseService. The sign-up record it reads and updates is
        /// the state the wizard pages share.
        /// </summary>
        DatabaseService db = new DatabaseService();
        UploadSubContractorModel model;
        AlertsExt al = new AlertsExt();
        View view;
        EditText txtCompanyRegNo;
        EditText txtUniqueTaxPayerRef;
        EditText txtVatReturnsDueDate;
        EditText txtVatNumber;
        ImageButton btnVatReturnsDueDate;
        Button btnSubmitOperatorPageFour;
        Android.App.AlertDialog _dialog;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.Layout_Register_BusinessDetails, container, false);

            // Read each time the view is created, including after Back, so the fields show what
            // was last saved rather than what was last on screen.
            model = db.Get_Signup();

            txtCompanyRegNo = view.FindViewById<EditText>(Resource.Id.txtCompanyRegNo);
            txtUniqueTaxPayerRef = view.FindViewById<EditText>(Resource.Id.txtUniqueTaxPayerRef);
            txtVatReturnsDueDate = view.FindViewById<EditText>(Resource.Id.txtVatReturnsDueDate);
            txtVatNumber = view.FindViewById<EditText>(Resource.Id.txtVatNumber);

            btnVatReturnsDueDate = view.FindViewById<ImageButton>(Resource.Id.btnVatReturnsDueDate);
            btnSubmitOperatorPageFour = view.FindViewById<Button>(Resource.Id.btnSubmitOperatorPageFour);

            btnVatReturnsDueDate.Click += DateSelect_OnClick;
            // Disabled so the date can only arrive through the picker, which writes a short date
            // string.
            txtVatReturnsDueDate.Enabled = false;

            //Fill Data
            txtCompanyRegNo.Text = model.CompanyRegNo;
            txtUniqueTaxPayerRef.Text = model.UniqueTaxPayerRef;
            txtVatReturnsDueDate.Text = model.VatReturnsDueDate;
            txtVatNumber.Text = model.VatNumber;

            // Every field is copied into the model before validation, so the model holds the
            // on-screen values even when validation fails, though nothing is saved in that case.
            btnSubmitOperatorPageFour.Click += (c, e) =>
            {
                model.CompanyRegNo = txtCompanyRegNo.Text;
                model.UniqueTaxPayerRef = txtUniqueTaxPayerRef.Text;
                model.VatReturnsDueDate = txtVatReturnsDueDate.Text;
                model.VatNumber = txtVatNumber.Text;

                var valid = ValidateModel(model);

                if (!valid.Status)
                {
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);

                    alert.SetPositiveButton("Close", (senderAlert, argsAlert) =>
                    {
                        alert.Create().Hide();

                        // Moves focus to the field named by the validation result.
                        valid.EditControl.RequestFocus();
                    });
                    alert.SetTitle("Error");
                    alert.SetMessage(valid.Message);
                    alert.SetCancelable(false);
                    alert.Create().Show();
                }
                else
                {
                    // The save comes before navigation so the next page, which loads its own copy
                    // of the record, sees these values.
                    var response = db.Update_Signup(model);

                    Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
                    NextOfKinFragment pageFive = new NextOfKinFragment();

                    transaction.Replace(Resource.Id.content_frame, pageFive);
                    // The transaction goes on the back stack without a name, so Back pops it and
                    // rebuilds this page from the saved record.
                    transaction.AddToBackStack(null);
                    transaction.Commit();

                    (((AppCompatActivity)Activity).SupportActionBar).Title = "Next Of Kin Details (5/5)";
                }
            };
            return view;
        }

        /// <summary>
        /// Starts with Status false and sets it true before returning, so every model passes and
        /// Message and EditControl stay null.
        /// </summary>
        private PageFourResponse ValidateModel(UploadSubContractorModel model)
        {
            PageFourResponse response = new PageFourResponse() { Status = false };

          
            response.Status = true;

            return response;
        }

        private void DateSelect_OnClick(object sender, System.EventArgs eventArgs)
        {
            ShowCalendarPicker();
        }

        private void ShowCalendarPicker()
        {
            var frag = DatePickerFragment.NewInstance(delegate (DateTime date)
            {
                // ToShortDateString uses the current culture, so the stored text follows the
                // device's date format.
                txtVatReturnsDueDate.Text = date.ToShortDateString();
            });

            // Shown through this fragment's FragmentManager under the fragment's own tag.
            frag.Show(FragmentManager, Tag);
        }

        public override void OnResume()
        {
            // Also runs when Back returns here from the next page, resetting the action bar title
            // that page set.
            base.OnResume();

            (((AppCompatActivity)Activity).SupportActionBar).Title = "Business Details (4/5)";
        }

        /// <summary>
        /// Result of ValidateModel. Status says whether the page may be saved, and Message and
        /// EditControl give the error text and the field to focus when it may not.
        /// </summary>
        private class PageFourResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
            public EditText EditControl { get; set; }
        }
    }
}
