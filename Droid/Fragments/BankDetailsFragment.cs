/*
 * Shows and collects the bank-details step of a five-step sign-up flow, prefilling the form from
 * the sign-up record that db.Get_Signup returns. A payment-type spinner decides whether the bank
 * fields are visible: "Bank account" shows them, while "Please select" and "Cheque" hide them, and
 * "Cheque" also shows a warning. On submit, a cheque choice moves straight to the DrivingFragment
 * page. Any other choice first sends the account number, sort code and roll number to the server's
 * duplicate check, then validates the form with ValidateModel, saves it with db.Update_Signup and
 * replaces this page with DrivingFragment. The _dialog field carries whichever progress or warning
 * dialog is on screen between these steps.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Droid.Helpers;
using AuditApp.Droid.Helpers;
using Droid.Models;
using static AuditApp.Droid.Helpers.AmsModels;
using Droid.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static Android.Widget.AdapterView;

namespace Droid.Fragments
{
    public class BankDetailsFragment : Fragment
    {
        /// <summary>
        /// Sign-up record loaded in OnCreateView; the submit handler writes the form values back
        /// into this same object before validating and saving it.
        /// </summary>
        private UploadSubContractorModel model;
        DatabaseService db = new DatabaseService();
        AlertsExt al = new AlertsExt();

        private View view;
        private EditText txtBankAccountName;
        private EditText txtBankAccountNumber;
        private EditText txtBankName;
        private EditText txtBankRollNumber;
        private EditText txtBankSortCode;
        private Spinner spBankPaymentType;
        private Button btnSubmitOperatorPageTwo;
        private LinearLayout BankContainer;

        /// <summary>
        /// Holds the dialog currently on screen: the progress dialog while the duplicate check
        /// runs, then the warning that replaces it. Each branch dismisses the old dialog before
        /// assigning a new one.
        /// </summary>
        private Android.App.AlertDialog _dialog;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.bank_details_layout, container, false);

            // Reloaded each time the view is built, and the form fields below are prefilled from
            // it.
            model = db.Get_Signup();

            txtBankAccountName = (EditText)view.FindViewById(Resource.Id.txtBankAccountName);            
            txtBankAccountNumber = (EditText)view.FindViewById(Resource.Id.txtBankAccountNumber);
            txtBankName = (EditText)view.FindViewById(Resource.Id.txtBankName);
            txtBankRollNumber = (EditText)view.FindViewById(Resource.Id.txtBankRollNumber);
            txtBankSortCode = (EditText)view.FindViewById(Resource.Id.txtBankSortCode);
            spBankPaymentType = (Spinner)view.FindViewById(Resource.Id.spBankPaymentType);
            btnSubmitOperatorPageTwo = (Button)view.FindViewById(Resource.Id.btnSubmitOperatorPageTwo);
            BankContainer = (LinearLayout)view.FindViewById(Resource.Id.BankContainer);

            // Gives a numeric keyboard; the hyphens come from the TextChanged handler below, not
            // from the user.
            txtBankSortCode.InputType = Android.Text.InputTypes.ClassNumber;

            ArrayAdapter adapter_PaymentType = ArrayAdapter.CreateFromResource(this.Activity, Resource.Array.PaymentType_array, Android.Resource.Layout.SimpleSpinnerItem);
            adapter_PaymentType.SetDropDownViewResource(Android.Resource.Layout.SimpleListItem1);
            spBankPaymentType.Adapter = adapter_PaymentType;

            // Hidden by default, and shown below only when the loaded record already has a bank
            // name, account number or sort code.
            BankContainer.Visibility = ViewStates.Gone;

            txtBankAccountName.Text = model.BankAccountName;
            txtBankAccountNumber.Text = model.BankAccountNumber;
            txtBankName.Text = model.BankName;
            txtBankRollNumber.Text = model.BankRollNumber;
            txtBankSortCode.Text = model.BankSortCode;

            if (!string.IsNullOrEmpty(model.BankName) || !string.IsNullOrEmpty(model.BankAccountNumber) || !string.IsNullOrEmpty(model.BankSortCode))
            {
                BankContainer.Visibility = ViewStates.Visible;
                var list = Resources.GetStringArray(Resource.Array.PaymentType_array).ToList();
                // Selects the "Bank account" entry by its text so the spinner matches the visible
                // fields; the position comes from the same string array the adapter was built
                // from.
                spBankPaymentType.SetSelection(list.IndexOf("Bank account"));
            }            

            // Eight characters fit six digits plus the two hyphens the TextChanged handler
            // inserts, e.g. "12-34-56".
            txtBankSortCode.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(8) });

            // Entries are matched by their exact text, so these strings must match the
            // PaymentType_array resource; any other entry leaves the container as it was.
            spBankPaymentType.ItemSelected += delegate (object sender, ItemSelectedEventArgs e)
            {
                if (spBankPaymentType.GetItemAtPosition(e.Position).ToString() == "Bank account")
                {
                    BankContainer.Visibility = ViewStates.Visible;
                }
                if (spBankPaymentType.GetItemAtPosition(e.Position).ToString() == "Please select")
                {
                    BankContainer.Visibility = ViewStates.Gone;
                }
                if (spBankPaymentType.GetItemAtPosition(e.Position).ToString() == "Cheque")
                {
                    BankContainer.Visibility = ViewStates.Gone;

                    // The warning is not cancelable, so it can only be closed with its OK button.
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);

                    alert.SetPositiveButton("OK", (senderAlert, argsAlert) =>
                    {
                        alert.Create().Hide();
                    });

                    alert.SetTitle("Warning");
                    alert.SetMessage("You only get 2 payments by cheque then you must update us with bank account.");
                    alert.SetCancelable(false);

                    alert.Create().Show();                    
                }
            };

            // Appends a hyphen when the text reaches 2 or 5 characters and moves the cursor to the
            // end: typing 1,2 gives "12-", then 3,4 gives "12-34-". Setting Text here raises
            // TextChanged again, but the new lengths are 3 and 6, so no further hyphen is added.
            txtBankSortCode.TextChanged += delegate (object sender, TextChangedEventArgs e)
            {
                if (txtBankSortCode.Text.Length == 2)
                {
                    txtBankSortCode.Text += "-";
                    txtBankSortCode.SetSelection(txtBankSortCode.Text.Length);
                }
                if (txtBankSortCode.Text.Length == 5)
                {
                    txtBankSortCode.Text += "-";
                    txtBankSortCode.SetSelection(txtBankSortCode.Text.Length);
                }
            };

            // The handler is async so the duplicate check can be awaited without blocking the UI
            // thread before navigation.
            btnSubmitOperatorPageTwo.Click += async delegate (object c, EventArgs e)
            {
                // don't force pages to be filled if cheques
                if(spBankPaymentType.SelectedItem.ToString() == "Cheque")
                {
                    // Cheque path: no network call, no validation and no save. The page is
                    // replaced by DrivingFragment and added to the back stack, so Back returns
                    // here.
                    FragmentTransaction OperatorTransaction = Activity.SupportFragmentManager.BeginTransaction();
                    var pageThree = new DrivingFragment();
                    OperatorTransaction.Replace(Resource.Id.content_frame, pageThree);
                    OperatorTransaction.AddToBackStack(null);
                    OperatorTransaction.Commit();

                    ((AppCompatActivity)Activity).SupportActionBar.Title = "Driving and Docs (3/5)";
                } 
                else
                {                    
                    // Every choice other than "Cheque", including "Please select", goes through
                    // the online duplicate check, which is why a connection is required.
                    if (NetworkCheck.isConnected())
                    {
                        this.Activity.RunOnUiThread(() =>
                        {                            
                            _dialog = al.ShowProgress(this.Activity);
                        });

                        // calling webservice to check if supplied criteria is a duplicate
                        WebApiHelper client = new WebApiHelper();

                        // Each value is trimmed and escaped before it goes into the query. The
                        // call goes through Post with HttpMethod.Get, which appends the API key
                        // and callback parameters after this string, so the string must already
                        // contain the "?".
                        var response = await client.Post("IsSubContractorBankDetailsDuplicate?BankAccountNumber=" + Uri.EscapeDataString(txtBankAccountNumber.Text.Trim()) + "&BankSortCode=" + Uri.EscapeDataString(txtBankSortCode.Text.Trim()) + "&BankRollNUmber=" + Uri.EscapeDataString(txtBankRollNumber.Text.Trim()), null, WebApiHelper.HttpMethod.Get);

                        if (response.isOK)
                        {
                            // chop off the wrapping characters at the start and end before deserialise
                            response.Content = response.Content.Remove(0, 1);
                            // Together with the Remove above, this drops the first two characters,
                            // and the next line drops the last one; e.g. a 30-character body
                            // becomes 27 characters before it is deserialised.
                            response.Content = response.Content.Remove(0, 1);
                            response.Content = response.Content.Remove(response.Content.Length - 1);

                            var responseObj = JsonConvert.DeserializeObject<CheckSubbyNameResponse>(response.Content);

                            var isDuplicate = responseObj.IsDataDuplicate;

                            // Only the exact value "N" counts as not duplicate; any other value
                            // falls through to the "already in use" warning.
                            if (isDuplicate == "N")
                            {
                                // Form values are copied into the model only after the duplicate
                                // check passes, and before validation, so ValidateModel sees them.
                                model.BankAccountName = txtBankAccountName.Text;
                                model.BankAccountNumber = txtBankAccountNumber.Text;
                                model.BankName = txtBankName.Text;
                                model.BankRollNumber = txtBankRollNumber.Text;
                                model.BankSortCode = txtBankSortCode.Text;

                                PageTwoResponse valid = ValidateModel(model);

                                // On failure the progress dialog is closed and an error dialog
                                // names the first missing field; closing that dialog moves focus
                                // to the field.
                                if (!valid.Status)
                                {
                                    _dialog.Dismiss();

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
                                    // Blanks the bank fields if the spinner shows "Cheque" at this
                                    // point, so no bank data is saved with a cheque choice.
                                    if (spBankPaymentType.SelectedItem.ToString() == "Cheque")
                                    {
                                        model.BankAccountName = "";
                                        model.BankAccountNumber = "";
                                        model.BankName = "";
                                        model.BankRollNumber = "";
                                        model.BankSortCode = "";
                                    }

                                    // The sort code is stored without hyphens, e.g. "12-34-56"
                                    // becomes "123456"; the text box keeps its hyphens.
                                    model.BankSortCode = model.BankSortCode.Replace("-", "");

                                    // Saves the updated model before moving to the next page.
                                    var recordUpdateResponse = db.Update_Signup(model);

                                    this.Activity.RunOnUiThread(() =>
                                    {
                                        _dialog.Dismiss();                                        
                                    });

                                    FragmentTransaction OperatorTransaction = Activity.SupportFragmentManager.BeginTransaction();
                                    var pageThree = new DrivingFragment();
                                    OperatorTransaction.Replace(Resource.Id.content_frame, pageThree);
                                    OperatorTransaction.AddToBackStack(null);
                                    OperatorTransaction.Commit();

                                    ((AppCompatActivity)Activity).SupportActionBar.Title = "Driving and Docs (3/5)";
                                }

                            }
                            else
                            {
                                // Duplicate result: the progress dialog is swapped for a warning
                                // and the user stays on this page.
                                _dialog.Dismiss();

                                _dialog = al.ShowWarning("Bank details already in use.", Activity);
                            }
                        }                        
                        else
                        {
                            // A non-success status from the check causes the same swap, with a
                            // retry message.
                            _dialog.Dismiss();

                            _dialog = al.ShowWarning("Bank details could not be checked. Please try again.", Activity);
                        }
                    } 
                    else
                    {
                        // Null-conditional because no progress dialog is shown on this path;
                        // _dialog may still hold one from an earlier click.
                        _dialog?.Dismiss();
                        _dialog = al.ShowNoInternetError("Internet connection is required to continue. Please make sure your connection is active and try again.", Activity);
                    }
                }
            };

            return view;
        }

        /// <summary>
        /// Checks the required fields in the order bank name, account number, sort code, and
        /// returns on the first empty one, so only one error is reported per submit. Account name
        /// and roll number are never required, and every check is skipped while the spinner shows
        /// "Cheque".
        /// </summary>
        private PageTwoResponse ValidateModel(UploadSubContractorModel model)
        {
            // Starts as a failure; Status becomes true only after all checks pass.
            PageTwoResponse response = new PageTwoResponse() { Status = false };

            if (string.IsNullOrEmpty(model.BankName) && spBankPaymentType.SelectedItem.ToString() != "Cheque")
            {
                response.Message = "Bank name is required";
                response.EditControl = txtBankName;

                return response;
            }

            if (string.IsNullOrEmpty(model.BankAccountNumber) && spBankPaymentType.SelectedItem.ToString() != "Cheque")
            {
                response.Message = "Bank account number is required";
                response.EditControl = txtBankAccountNumber;

                return response;
            }

            if (string.IsNullOrEmpty(model.BankSortCode) && spBankPaymentType.SelectedItem.ToString() != "Cheque")
            {
                response.Message = "Bank sort code is required";
                response.EditControl = txtBankSortCode;

                return response;
            }

            response.Status = true;

            return response;
        }

        /// <summary>
        /// Result of ValidateModel: Message is shown to the user, and EditControl receives focus
        /// when the error dialog is closed. Both stay null when Status is true.
        /// </summary>
        private class PageTwoResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
            public EditText EditControl { get; set; }
        }

        /// <summary>
        /// Resets the action-bar title whenever this page becomes active again, including after
        /// Back from the DrivingFragment page, which sets its own title.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            ((AppCompatActivity)Activity).SupportActionBar.Title = "Bank Details (2/5)";
        }
    }
}
