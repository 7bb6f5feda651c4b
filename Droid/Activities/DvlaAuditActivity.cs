/*
 * Shows one audit checklist for a subcontractor and, once the stored progress row marks it ready,
 * uploads its answers to the web API. OnCreate finds the subcontractor from the intent or from the
 * id last kept in LocalData. It picks the cached audit whose AuditID is "37" and makes sure an
 * AuditTemp row exists for the subcontractor's code. The row's isDVLA flag decides whether the
 * complete button shows, and it is also passed to the list adapter. Completing posts one response
 * header, then one item per saved answer under the header's ID, and returns to the subcontractor
 * list only if every request succeeded.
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

    [Activity(Label = "DvlaAuditActivity")]

    public class DvlaAuditActivity : Activity
    {

        /// <summary>
        /// Local database wrapper used for the cached audits, the subcontractors, the
        /// per-subcontractor AuditTemp row and the signed-in user.
        /// </summary>
        private DatabaseService db = new DatabaseService();

        private Audit _tempAudit = new Audit();

        protected override async void OnCreate(Bundle savedInstanceState)

        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Audit_Modules);



            // An intent with no SubbyId extra, or an empty one, falls back to the id saved under
            // TempSubbyId by the last visit to an audit screen.
            string SubbyId = Intent.GetStringExtra("SubbyId") ?? "";



            if (string.IsNullOrEmpty(SubbyId))

            {

                SubbyId = LocalData.GetData("TempSubbyId");

            }



            var data = db.Get_CachData();

            var SubbyData = db.Get_SubContractor(SubbyId);

            var model = new AuditTemp();

            // Picks the first cached audit whose AuditID is "37". Later steps read its name,
            // groups, version, account number and Identyfier.
            var audit = data.Audits.Where(x => x.AuditID == "37").FirstOrDefault();

            // Progress is looked up by subcontractor code, not by SubbyId.
            var temp = db.Get_AuditTemp(SubbyData.SubbyCode);

            // There are three cases. If there is no row, or the row's isDVLA is false, a fresh row
            // is written with isDVLA false and the audit serialized as JSON. Only a row with
            // isDVLA true is reloaded and kept, so its saved answers survive.
            if (temp != null)

            {

                if (!temp.isDVLA)

                {

                    model.isDVLA = false;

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

                model.isDVLA = false;

                model.OperatorNumber = SubbyData.SubbyCode;

                model.SavedAuditStr = JsonConvert.SerializeObject(audit);
                db.Add_AuditTemp(model);
            }

            // Remembers this subcontractor so that a later visit with no SubbyId extra can find it
            // again.
            LocalData.AddData("TempSubbyId", SubbyData.SubContractorsId.ToString());



            TextView tvAuditName = FindViewById<TextView>(Resource.Id.textView11);

            Button btnSave = FindViewById<Button>(Resource.Id.button3);

            Button btnComp = FindViewById<Button>(Resource.Id.button2);



            // The complete button shows only when the stored row already had isDVLA true. A
            // freshly written row always starts false.
            if (model.isDVLA)

            {

                btnComp.Visibility = ViewStates.Visible;

            }

            else

            {

                btnComp.Visibility = ViewStates.Gone;

            }



            // The handler itself runs on the UI thread. The worker below makes the blocking
            // network calls, and the code after the await resumes here to dismiss the dialog and
            // navigate.
            btnComp.Click += async (c, e) =>
            {

                // The uploads run on a worker behind a wait dialog, so the screen stays responsive.
                var progress = new AlertsExt().ShowProgress(this);

                // This stays false unless the header is created with status "1". It then starts
                // true and is ANDed with each item's result, so one failed item leaves it false.
                // With zero saved answers it stays true.
                bool uploaded = false;

                await Task.Run(() =>
                {



                    var templist = JsonConvert.DeserializeObject<List<AuditQuestionsActivity.TempList>>(model.SavedAuditQuestionsStr);



                    // AuditQuestionSubmit 





                    var body = new testbody();



                    body.Responses = new List<AuditResponseQuestions>();





                    foreach (AuditQuestionsActivity.TempList answer in templist)

                    {



                        body.Responses.Add(new AuditResponseQuestions()

                        {

                            AuditResponseHeaderID = "223854",

                            Notes = answer.Notes,

                            Response = answer.Answer,

                            AITEM = answer.AITEM.ToString()

                        });

                    }

                    body.ApiKey = "YOUR_API_KEY";



                    var client = WebApiHelper.GetClient();

                    var UserData = db.Get_UserData();

                    // The header values go straight into the query string. The user ID comes from
                    // the stored login, the customer code from AccountNumber, the vehicle reg from
                    // Identyfier and the operator code from the subcontractor code.
                    var request = new RestRequest($"CreateAuditResponseHeader?AuditVersionID={audit.AuditVersionID}&AuditUserID={UserData.AuditUserID}&CustomerCode={audit.AccountNumber}&VehicleReg={audit.Identyfier}&OperatorCode={SubbyData.SubbyCode}&ApiKey=YOUR_API_KEY&callback=/",Method.GET);



                    // Execute blocks this worker thread until the reply arrives. A non-success
                    // status skips everything below and leaves uploaded false.
                    IRestResponse response = client.Execute(request);



                    AuditResponseHeader header = new AuditResponseHeader();



                    if (response.IsSuccessful)

                    {



                        // Drops the first two characters and the last one before parsing, so
                        // ab{"x":1}c becomes {"x":1}. Content shorter than three characters makes
                        // Remove throw.
                        response.Content = response.Content.Remove(0, 1);

                        response.Content = response.Content.Remove(0, 1); // twice remove escape sp char'/'.

                        response.Content = response.Content.Remove(response.Content.Length - 1);



                        header = JsonConvert.DeserializeObject<AuditResponseHeader>(response.Content);



                        // Items are sent only when the header status is "1"; otherwise nothing else is
                        // posted and the screen stays for another try.
                        if (header.AuditResponseHeaderStatus == "1")

                        {

                            uploaded = true;

                            var myData = db.Get_AuditTemp(SubbyData.SubbyCode);



                            // Answers are read from the model captured in OnCreate, which holds
                            // saved answers only when the stored row was reloaded.
                            var templist2 = JsonConvert.DeserializeObject<List<AuditQuestionsActivity.TempList>>(model.SavedAuditQuestionsStr);



                            // One POST goes out per saved answer, each run on the worker. A failed item
                            // keeps the screen open with a message.
                            foreach (AuditQuestionsActivity.TempList answer in templist2)

                            {

                                // Each answer gets its own POST under the new header's ID. Items
                                // go in list order, and a failure does not stop the rest.
                                var itemRequest = new RestRequest("CreateAuditReponseItem", Method.POST);



                                // An answer with an image path is sent as multipart form data
                                // carrying the picture. Other answers go as URL-encoded form
                                // fields.
                                if (!string.IsNullOrEmpty(answer.ImageUrl))

                                {

                                    // The file is decoded into memory and re-encoded as JPEG at
                                    // quality 100, so the upload is JPEG whatever format the
                                    // stored file has.
                                    Bitmap bitmap = BitmapFactory.DecodeFile(answer.ImageUrl);

                                    byte[] bitmapData;



                                    using (var stream = new MemoryStream())

                                    {

                                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);

                                        bitmapData = stream.ToArray();

                                    }

                                    // Frees the bitmap's pixel memory once its bytes are copied
                                    // out, which matters when many answers carry photos.
                                    bitmap.Recycle();



                                    itemRequest.AddHeader("Content-Type", "multipart/form-data");

                                    itemRequest.AddFile("file", bitmapData, "image/jpeg", null);

                                    // Every image is named after the subcontractor code, so code
                                    // AB12 gives AB12.jpg whichever question the image belongs to.
                                    itemRequest.AddParameter("ImageName", SubbyData.SubbyCode + ".jpg", ParameterType.GetOrPost);

                                }

                                else

                                {

                                    itemRequest.AddHeader("content-type", "application/x-www-form-urlencoded");

                                }

                                itemRequest.AddParameter("ApiKey", "YOUR_API_KEY", ParameterType.GetOrPost);

                                // Links the item to the header ID the server just returned, not to
                                // any locally stored ID.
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



                // Finishing removes this screen, so Back from the list does not return to an audit
                // that has been uploaded.
                this.StartActivity(typeof(SubContractorsActivity));



                this.Finish();

            };



            // Leaves for the subcontractor list without uploading. This handler writes nothing to
            // the database.
            btnSave.Click += (c, e) =>

            {

                this.StartActivity(typeof(SubContractorsActivity));



                this.Finish();

            };



            tvAuditName.Text = audit.AuditName;



            var _list = FindViewById<ListView>(Resource.Id.audit_listView);

            // Passes the isDVLA state from the row read before any write, the same state that
            // controls the complete button. The last argument is true here and false on the H&S
            // audit screen.
            _list.Adapter = new AuditGroupAdapter(this, audit.AuditGroups, temp != null && temp.isDVLA,true);

        }



        /// <summary>
        /// Request shape holding a list of answer records and a key. The completion handler fills
        /// one on each tap.
        /// </summary>
        public class testbody

        {

            public List<AuditResponseQuestions> Responses { get; set; }

            public string ApiKey { get; set; }

        }

    }
}
