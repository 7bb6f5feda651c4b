using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using ApiHelper;
using AuditApp.Droid;
using Droid.Helpers;
using Droid.Repositories;
using Newtonsoft.Json;
using static AuditApp.Droid.Helpers.AmsModels;

namespace Droid.Fragments
{
    /// <summary>
    /// Page one of the sign-up form: the personal details. With the isContinue argument it edits
    /// the pending sign-up, otherwise it starts an empty one.
    /// </summary>
    public class SignupFragment : Android.Support.V4.App.Fragment
    {
        DatabaseService db = new DatabaseService();
        UploadSubContractorModel model;
        bool isContinue;
        View view;
        EditText txtOperatorName;
        EditText txtStreet;
        EditText txtTown;
        EditText txtCounty;
        EditText txtPostCode;
        EditText txtTelephone;
        EditText txtEmail;
        EditText txtDOB;
        Spinner spCountryOfOrigin;
        Spinner spPreferredCommunication;
        List<Postcode> addresses = new List<Postcode>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.Layout_Register_PersonalDetails, container, false);

            // Without arguments or the flag a new model is started, and the first submit adds a
            // sign-up instead of updating one.
            isContinue = Arguments != null && Arguments.GetBoolean("isContinue");
            model = isContinue ? db.Get_Signup() : new UploadSubContractorModel();

            txtOperatorName = view.FindViewById<EditText>(Resource.Id.txtOperatorName);
            txtStreet = view.FindViewById<EditText>(Resource.Id.txtStreet);
            txtTown = view.FindViewById<EditText>(Resource.Id.txtTown);
            txtCounty = view.FindViewById<EditText>(Resource.Id.txtCounty);
            txtPostCode = view.FindViewById<EditText>(Resource.Id.txtPostCode);
            txtTelephone = view.FindViewById<EditText>(Resource.Id.txtTelephone);
            txtEmail = view.FindViewById<EditText>(Resource.Id.txtEmail);
            txtDOB = view.FindViewById<EditText>(Resource.Id.txtDOB);
            spCountryOfOrigin = view.FindViewById<Spinner>(Resource.Id.spCountryOfOrigin);
            spPreferredCommunication = view.FindViewById<Spinner>(Resource.Id.spPreferredCommunication);
            ListView lvAddresses = view.FindViewById<ListView>(Resource.Id.lvAddresses);

            // The date box is filled only by the picker, as on the other pages.
            txtDOB.Enabled = false;

            //Fill Data
            txtOperatorName.Text = model.OperatorName;
            txtStreet.Text = model.Street;
            txtTown.Text = model.Town;
            txtCounty.Text = model.County;
            txtPostCode.Text = model.PostCode;
            txtTelephone.Text = model.Telephone;
            txtEmail.Text = model.Email;
            txtDOB.Text = model.DOB;

            var countries = LocalData.GetCountries();
            var countryAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, countries);
            countryAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleListItem1);
            spCountryOfOrigin.Adapter = countryAdapter;
            // Math.Max(0, ...) falls back to the first entry when the stored value is null or not
            // in the list, since IndexOf gives -1.
            spCountryOfOrigin.SetSelection(Math.Max(0, countries.ToList().IndexOf(model.CountryOfOrigin)));

            ArrayAdapter communicationAdapter = ArrayAdapter.CreateFromResource(Activity, Resource.Array.PreferredCommunication_array, Android.Resource.Layout.SimpleSpinnerItem);
            communicationAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleListItem1);
            spPreferredCommunication.Adapter = communicationAdapter;
            // Same fallback to the first entry as for the country.
            spPreferredCommunication.SetSelection(Math.Max(0, Resources.GetStringArray(Resource.Array.PreferredCommunication_array).ToList().IndexOf(model.PreferredCommunication)));

            view.FindViewById<ImageButton>(Resource.Id.btnDOB).Click += (c, e) =>
            {
                // The date is stored as ToShortDateString, so its format follows the device
                // culture.
                DatePickerFragment.NewInstance(delegate (DateTime date) { txtDOB.Text = date.ToShortDateString(); }).Show(FragmentManager, Tag);
            };

            view.FindViewById<Button>(Resource.Id.btnFindAddress).Click += async (c, e) =>
            {
                var response = await new WebApiHelper().Post("PostcodeLookup?PostCode=" + Uri.EscapeDataString(txtPostCode.Text.Trim()), null, WebApiHelper.HttpMethod.Get);

                if (response.isOK)
                {
                    // The first two characters and the last one are cut off before parsing, as on
                    // the other pages.
                    response.Content = response.Content.Remove(0, 2);
                    response.Content = response.Content.Remove(response.Content.Length - 1);
                    addresses = JsonConvert.DeserializeObject<List<Postcode>>(response.Content);
                }
                else
                {
                    // A failed lookup clears the list, so an address from an earlier postcode
                    // cannot be picked.
                    addresses = new List<Postcode>();
                    Toast.MakeText(Activity, "No address found for this postcode", ToastLength.Short).Show();
                }
                lvAddresses.Adapter = new PostcodeAdapter(Activity, addresses);
            };

            lvAddresses.ItemClick += (c, e) =>
            {
                // Position indexes addresses, the same list the adapter was built from; both are
                // replaced together in the lookup.
                txtStreet.Text = addresses[e.Position].Street;
                txtTown.Text = addresses[e.Position].Town;
            };

            view.FindViewById<Button>(Resource.Id.btnSubmitOperatorPageOne).Click += (c, e) =>
            {
                //Assign Field values to object properties
                model.OperatorName = txtOperatorName.Text;
                model.Street = txtStreet.Text;
                model.Town = txtTown.Text;
                model.County = txtCounty.Text;
                model.PostCode = txtPostCode.Text;
                model.Telephone = txtTelephone.Text;
                model.Email = txtEmail.Text;
                model.DOB = txtDOB.Text;
                // ?. leaves the country null when the spinner has no item.
                model.CountryOfOrigin = spCountryOfOrigin.SelectedItem?.ToString();
                model.PreferredCommunication = spPreferredCommunication.SelectedItem.ToString();
                // Stamped with the logged-in user on every submit.
                model.UserID = db.Get_UserData().AuditUserID;
                // Once set, the contract version is kept. A new sign-up takes the cached current
                // one.
                model.ContractVersion = model.ContractVersion ?? db.Get_CachData().SubbyContractDetails.ContractVersionName;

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
                    // isContinue is set after the first save, so a resubmit after coming back
                    // updates instead of adding a second sign-up.
                    var response = isContinue ? db.Update_Signup(model) : db.Add_Signup(model);
                    isContinue = true;

                    Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
                    transaction.Replace(Resource.Id.content_frame, new BankDetailsFragment());
                    transaction.AddToBackStack(null);
                    transaction.Commit();

                    (((AppCompatActivity)Activity).SupportActionBar).Title = "Bank Details (2/5)";
                }
            };

            return view;
        }

        /// <summary>
        /// The checks run in order and stop at the first missing field.
        /// </summary>
        private PageOneResponse ValidateModel(UploadSubContractorModel model)
        {
            // The order of this list decides which missing field is reported first. County is not
            // required.
            var required = new List<Tuple<string, EditText, string>>
            {
                Tuple.Create(model.OperatorName, txtOperatorName, "Operator name is required"),
                Tuple.Create(model.Street, txtStreet, "Street is required"),
                Tuple.Create(model.Town, txtTown, "Town is required"),
                Tuple.Create(model.PostCode, txtPostCode, "Postcode is required"),
                Tuple.Create(model.Telephone, txtTelephone, "Telephone is required"),
                Tuple.Create(model.Email, txtEmail, "Email is required"),
                Tuple.Create(model.DOB, txtDOB, "Date of birth is required"),
            };

            // Null and empty both count as missing; whitespace passes.
            var missing = required.FirstOrDefault(x => string.IsNullOrEmpty(x.Item1));
            if (missing != null)
            {
                return new PageOneResponse { Status = false, Message = missing.Item3, EditControl = missing.Item2 };
            }

            return new PageOneResponse { Status = true };
        }

        private class PageOneResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
            public EditText EditControl { get; set; }
        }

        /// <summary>
        /// The title is set again on resume, so coming back from page two shows page one's title.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            (((AppCompatActivity)Activity).SupportActionBar).Title = "Personal Detail (1/5)";
        }
    }
}
