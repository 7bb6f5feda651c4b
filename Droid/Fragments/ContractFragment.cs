/*
 * First page of the sign-up flow: it shows a contract PDF and keeps the Next button disabled until
 * the terms switch is on. Next then replaces this page with the sign-up page and adds the change
 * to the back stack. The PDF file name comes from locally cached data. The file is downloaded on a
 * worker thread and loaded into the viewer on the UI thread, with a progress dialog covering the
 * wait.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Droid.Helpers;
using Droid.Models;
using static AuditApp.Droid.Helpers.AmsModels;
using Droid.Repositories;
using Syncfusion.SfPdfViewer.Android;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Droid.Fragments
{
    public class ContractFragment : Android.Support.V4.App.Fragment
    {
        View view;
        AlertDialog alert;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.Layout_Franchies_Contract, container, false);

            Switch termsSwitch = view.FindViewById<Switch>(Resource.Id.switchTerms);
            Button btnAcceptContract = view.FindViewById<Button>(Resource.Id.btnAcceptContract);
            // Disabled, with an explanatory label, until the switch is turned on. The switch
            // handler below is the only place that enables it.
            btnAcceptContract.Enabled = false;

            btnAcceptContract.Text = "You must accept contract";

            btnAcceptContract.Click += (c, e) =>
            {
                Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
                SignupFragment pageTwo = new SignupFragment();

                transaction.Replace(Resource.Id.content_frame, pageTwo);
                transaction.AddToBackStack(null);
                transaction.Commit();
            };

            // Turning the switch off again disables the button and restores the label, so the
            // button state follows the switch.
            termsSwitch.CheckedChange += (sender, e) =>
            {
                if (e.IsChecked)
                {
                    btnAcceptContract.Enabled = true;
                    btnAcceptContract.Text = "Next";
                }
                else
                {
                    btnAcceptContract.Enabled = false;
                    btnAcceptContract.Text = "You must accept contract";
                }
            };

            return view;
        }
       
        /// <summary>
        /// This is async void, so a failed download is caught here: the progress dialog closes
        /// and a message says so.
        /// </summary>
        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            AlertsExt alerts = new AlertsExt();
            // Kept for the worker, which may finish after Back has detached this fragment.
            var activity = Activity;

            // The progress dialog is created on the UI thread and kept in the alert field, which
            // both the worker and the catch block dismiss.
            Activity.RunOnUiThread(
            () => 
            {
                this.alert = alerts.ShowProgress(this.Activity);
            });

            DatabaseService db = new DatabaseService();

            // The file name to download is read from the contract details in this cached data.
            DataForCaching data = db.Get_CachData();

            var download = Task.Run(() =>
            {
                Stream stream = null;
                using (var webClient = new WebClient())
                {
                    // DownloadData blocks until the transfer ends, which is why it runs inside
                    // Task.Run rather than on the UI thread. The contract file name is appended to
                    // the base address.
                    var pdfData = webClient.DownloadData((System.Environment.GetEnvironmentVariable("AUDIT_CONTRACTS_URL") ?? "https://contracts.example/") + data.SubbyContractDetails.ContractVersionFileName);
                    //Steam object

                    if (pdfData != null && pdfData.Length > 0)
                    {
                        // A null or empty download leaves the stream null.
                        stream = new MemoryStream(pdfData);
                    }

                }

                SfPdfViewer pdfviewcontrol = view.FindViewById<SfPdfViewer>(Resource.Id.pdfViewerControl);

                // Viewer and dialog updates must happen on the UI thread, hence the hand-off from
                // the worker.
                activity.RunOnUiThread(
                () => 
                {
                    pdfviewcontrol.LoadDocument(stream);
                });

                activity.RunOnUiThread(
                () => 
                {
                    this.alert.Dismiss();
                });
            });

            try
            {
                // Awaiting rethrows any exception raised on the worker, so it reaches the catch
                // block instead of staying inside the task.
                await download;
            }
            catch (Exception)
            {
                this.alert.Dismiss();
                Toast.MakeText(activity, "The contract could not be loaded. Please check your connection and try again.", ToastLength.Long).Show();
            }
        }

        public async void GetPDF()
        {
        }

    }
}
