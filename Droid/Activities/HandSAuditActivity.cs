/*
 * Shows one audit checklist for a subcontractor and, once the stored progress row says the audit
 * is ready, uploads its answers to the web API. It follows the same path as the DVLA audit screen,
 * but it selects the cached audit with AuditID "33" and uses the isHandS flag of the AuditTemp
 * row. OnCreate finds the subcontractor, makes sure a progress row exists for its code, sets the
 * complete button's visibility from the flag and fills the list. Completing posts a response
 * header, then one item per saved answer, and returns to the subcontractor list only when every
 * request succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Droid.Helpers;
using Droid.Models;
using static AuditApp.Droid.Helpers.AmsModels;
using static AuditApp.Droid.Helpers.TestApi;
using Droid.Repositories;

using Newtonsoft.Json;

using RestSharp;

namespace Droid.Activities
{

    [Activity(Label = "HandSAuditActivity")]

    public class HandSAuditActivity : Activity
    {

        /// <summary>
        /// Database wrapper for the cached audits, subcontractors, progress rows and the signed-in
        /// user.
        /// </summary>
        private DatabaseService db = new DatabaseService();

        private Audit _tempAudit = new Audit();

        protected override void OnCreate(Bundle savedInstanceState)

        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Audit_Modules);

            // Falls back to TempSubbyId, the id written by the last visit to either audit screen,
            // when the intent carries no usable SubbyId.
            string SubbyId = Intent.GetStringExtra("SubbyId") ?? "";

            if (string.IsNullOrEmpty(SubbyId))

            {

                SubbyId = LocalData.GetData("TempSubbyId");

            }

            var data = db.Get_CachData();

            var SubbyData = db.Get_SubContractor(SubbyId);

            var model = new AuditTemp();

            var audit = data.Audits.Where(x => x.AuditID == "33").FirstOrDefault();

            // Progress rows are keyed by subcontractor code.
            var temp = db.Get_AuditTemp(SubbyData.SubbyCode);

            // No row, or a row with isHandS false, writes a fresh row with isHandS false and the
            // serialized audit. Only a row with isHandS true is reloaded, so its saved answers are
            // kept.
            if (temp != null)

            {

                if (!temp.isHandS)

                {

                    model.isHandS = false;

                    model.OperatorNumber = SubbyData.SubbyCode;

                    model.SavedAuditStr = JsonConvert.SerializeObject(audit);



                    db.Add_AuditTemp(model);

                }

                else

                {

                    model = db.Get_AuditTemp(SubbyData.SubbyCode);

                }

            }

            else

            {

                model.isHandS = false;

                model.OperatorNumber = SubbyData.SubbyCode;

                model.SavedAuditStr = JsonConvert.SerializeObject(audit);

                db.Add_AuditTemp(model);

            }

            LocalData.AddData("TempSubbyId", SubbyData.SubContractorsId.ToString());

            TextView tvAuditName = FindViewById<TextView>(Resource.Id.textView11);

            ListView _list = FindViewById<ListView>(Resource.Id.audit_listView);

            var btnBack = FindViewById<Button>(Resource.Id.button3);

            var btnComp = FindViewById<Button>(Resource.Id.button2);

            // The complete button appears only for a row that was already stored with isHandS
            // true.
            if (model.isHandS)

            {

                btnComp.Visibility = ViewStates.Visible;

            }

            else

            {

                btnComp.Visibility = ViewStates.Gone;

            }

            // Back leaves for the list without uploading or writing anything.
            btnBack.Click += (c, e) =>

            {

                this.StartActivity(typeof(SubContractorsActivity));

                this.Finish();

            };



            tvAuditName.Text = audit.AuditName;



            btnComp.Click += async (c, e) =>

            {

                // The uploads run on a worker behind a wait dialog, so the screen stays responsive.
                var progress = new AlertsExt().ShowProgress(this);

                // This stays false unless the header comes back with status "1". After that, each
                // item's success is ANDed in, so any failed item keeps the user on this screen.
                bool uploaded = false;

                await Task.Run(() =>
                {

                    var templist = JsonConvert.DeserializeObject<List<AuditQuestionsActivity.TempList>>(model.SavedAuditQuestionsStr);



                    // AuditQuestionSubmit 



                    var client = WebApiHelper.GetClient();

                    var UserData = db.Get_UserData();

                    // Builds the header request as a query string from the audit version, the
                    // stored user ID, the account number, Identyfier and the subcontractor code.
                    var request = new RestRequest($"CreateAuditResponseHeader?AuditVersionID={audit.AuditVersionID}&AuditUserID={UserData.AuditUserID}&CustomerCode={audit.AccountNumber}&VehicleReg={audit.Identyfier}&OperatorCode={SubbyData.SubbyCode}&ApiKey=YOUR_API_KEY&callback=/",Method.GET);



                    // Runs synchronously on the worker. A failed HTTP status skips the item
                    // uploads entirely.
                    IRestResponse response = client.Execute(request);



                    AuditResponseHeader header = new AuditResponseHeader();



                    if (response.IsSuccessful)

                    {



                        // Removes two leading characters and the last one so the rest parses as
                        // JSON, so ab{"x":1}c becomes {"x":1}.
                        response.Content = response.Content.Remove(0, 1);

                        response.Content = response.Content.Remove(0, 1); // twice remove escape sp char'/'.

                        response.Content = response.Content.Remove(response.Content.Length - 1);



                        header = JsonConvert.DeserializeObject<AuditResponseHeader>(response.Content);



                        // Answers are posted only under a header whose status is "1"; the user returns
                        // to the list only once every answer is posted.
                        if (header.AuditResponseHeaderStatus == "1")

                        {

                            uploaded = true;

                            var myData = db.Get_AuditTemp(SubbyData.SubbyCode);



                            // Answers come from the model chosen in OnCreate, which holds them
                            // only when the stored row was reloaded.
                            var templist2 = JsonConvert.DeserializeObject<List<AuditQuestionsActivity.TempList>>(model.SavedAuditQuestionsStr);



                            foreach (AuditQuestionsActivity.TempList answer in templist2)

                            {

                                // One POST per answer, sent in list order. A failure is recorded
                                // but the loop carries on.
                                var itemRequest = new RestRequest("CreateAuditReponseItem", Method.POST);



                                // With an image path, the item is multipart with the photo
                                // attached. Otherwise it is sent as plain form fields.
                                if (!string.IsNullOrEmpty(answer.ImageUrl))

                                {

                                    // The photo is re-encoded as JPEG at quality 100 before
                                    // upload, whatever the stored file's format.
                                    Bitmap bitmap = BitmapFactory.DecodeFile(answer.ImageUrl);

                                    byte[] bitmapData;



                                    using (var stream = new MemoryStream())

                                    {

                                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);

                                        bitmapData = stream.ToArray();

                                    }

                                    // Releases the pixel memory as soon as the bytes have been
                                    // copied out.
                                    bitmap.Recycle();



                                    itemRequest.AddHeader("Content-Type", "multipart/form-data");

                                    itemRequest.AddFile("file", bitmapData, "image/jpeg", null);

                                    // The image name is the subcontractor code plus .jpg for every
                                    // question, such as AB12.jpg.
                                    itemRequest.AddParameter("ImageName", SubbyData.SubbyCode + ".jpg", ParameterType.GetOrPost);

                                }

                                else

                                {

                                    itemRequest.AddHeader("content-type", "application/x-www-form-urlencoded");

                                }

                                itemRequest.AddParameter("ApiKey", "YOUR_API_KEY", ParameterType.GetOrPost);

                                // Ties the item to the header ID the server just returned.
                                itemRequest.AddParameter("HeaderID", header.AuditResponseHeaderID, ParameterType.GetOrPost);

                                itemRequest.AddParameter("ItemID", answer.AITEM, ParameterType.GetOrPost);

                                itemRequest.AddParameter("QuestionResponse", answer.Answer, ParameterType.GetOrPost);

                                itemRequest.AddParameter("Notes", answer.Notes, ParameterType.GetOrPost);



                                IRestResponse itemResponse = client.Execute(itemRequest);

                                uploaded &= itemResponse.IsSuccessful;

                            }

                        }

                    }

                });

                progress.Dismiss();

                // An answer that did not reach the server keeps the user here to try again.
                if (!uploaded)
                {
                    Toast.MakeText(this, "The audit could not be uploaded. Please try again.", ToastLength.Long).Show();
                    return;
                }



                // Reached only when uploaded is true. Finishing drops this screen from the back
                // stack.
                this.StartActivity(typeof(SubContractorsActivity));



                this.Finish();

            };



            // The adapter flag comes from the row read before any write, which matches the
            // complete button's state. The last argument is false here and true on the DVLA
            // screen.
            _list.Adapter = new AuditGroupAdapter(this, audit.AuditGroups, temp != null && temp.isHandS,false);

        }

    }

}
