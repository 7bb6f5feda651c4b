/*
 * Lists the locally stored audits with a sync icon per row and, on tapping an unsynced row, asks
 * for confirmation and then uploads it. The upload reloads the audit from DbAudits and uploads
 * every question image and the signature whose path has no "http" in it, saving the serialized
 * audit after each file. It then posts the saved audit to /api/ams/audit and marks the row synced
 * only if the response is OK. Afterwards the hosting AuditLocal activity is handed the fresh
 * database list to refresh with. The single `_dialog` field is shared between showing the confirm
 * dialog and its two buttons, which dismiss it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AuditApp.Droid.Activities;
using AuditApp.Droid.Repositories;
using static AuditApp.Droid.Repositories.DbModels;
using Java.Interop;
using Plugin.Connectivity;
using static AuditApp.Droid.Helpers.AmsModels;
using Acr.UserDialogs;
using System.IO;
using Microsoft.AppCenter.Crashes;
using Droid.Helpers;

namespace AuditApp.Droid.Helpers
{
    class AuditLocalAdapter : BaseAdapter<AuditHelper>
    {
        /// <summary>
        /// Rows are read from this list by position; the adapter keeps the caller's list reference
        /// rather than a copy.
        /// </summary>
        List<AuditHelper> mItems;
        /// <summary>
        /// Holds the confirm dialog most recently shown by any row, so both buttons dismiss
        /// whichever dialog is current.
        /// </summary>
        Android.App.AlertDialog _dialog;
        Activity mContext;

        public AuditLocalAdapter(Activity context, List<AuditHelper> items)
        {
            mItems = items;
            mContext = context;
        }
        public override int Count
        {
            get { return mItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // Uses the audit's Id, converted to Int32 and widened to long, as the row id instead
            // of the position.
            return Convert.ToInt32(mItems[position].Id);
        }

        public override AuditHelper this[int position]
        {
            get { return mItems[position]; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;

            // A recycled row is reused as is; every view below is rewritten on each call, so a
            // reused row shows none of the previous audit's data.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.ImageItemsListViewItem, null, false);
            }

            TextView itemName = row.FindViewById<TextView>(Resource.Id.itemName);
            itemName.Text = mItems[position].Name;
            TextView createdAt = row.FindViewById<TextView>(Resource.Id.createdAt);
            createdAt.Text = "Created At: " + mItems[position].CreatedAt.ToString();
            ImageView imgSync = row.FindViewById<ImageView>(Resource.Id.imgSync);
            // A check icon marks synced audits and a close icon marks unsynced ones.
            if (mItems[position].IsSynced)
            {
                imgSync.SetImageResource(Resource.Drawable.checkcircleic);
            }
            else
            {
                imgSync.SetImageResource(Resource.Drawable.closecircleic);
            }
            // A fresh listener replaces any listener left on a recycled row, so the captured
            // position always matches the audit this row now shows.
            LocalOnclickListener mOnclickListener = new LocalOnclickListener();
            mOnclickListener.HandleOnClick = () =>
            {
                // Synced audits only get a toast; no dialog is built for them.
                if (mItems[position].IsSynced)
                {
                    Toast.MakeText(mContext, "Audit already synced with the server", ToastLength.Short).Show();
                    return;
                }


                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(mContext);
                builder.SetTitle("Confirm");
                builder.SetMessage(mItems[position].Name);
                builder.SetPositiveButton("Upload Now", async (senderAlert, args) =>
                {
                    try
                    {
                        // The confirm dialog is closed before the long-running upload starts.
                        _dialog.Dismiss();

                        //update
                        DbAudits db = new DbAudits();
                        // The stored row is reloaded, its audit is deserialized and reserialized,
                        // and the result is saved before any upload. The deserialized `audit`
                        // object is then edited in place and saved again after each file.
                        var auditId = mItems[position].Id;
                        var auditRow = db.Get_Audit_By_Id(auditId);
                        var audit = db.DeSerializeAudit(auditRow.AuditObj);
                        auditRow.AuditObj = db.SerializeAudit(audit);
                        db.Update_Audit(auditRow);


                        //upload all images first.
                        int imgCount = 0;


                        // UserDialogs is bound to this activity before any of the loading overlays
                        // below are shown.
                        UserDialogs.Init(mContext);

                        // Below API 26 (Android O), a plain overlay covers the uploads and the
                        // no-progress upload is used. From O upward, the progress variant is given
                        // the context and no overlay is shown here.
                        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
                        {
                            mContext.RunOnUiThread( () =>
                            {
                                UserDialogs.Instance.ShowLoading("Uploading...");
                            });
                        }


                        // Groups whose question list is null are skipped. Questions are visited in
                        // stored order.
                        foreach (AuditGroup group in audit.AuditGroups.Where(x => x.AuditGroupQuestions != null))
                        {
                            foreach (AuditGroupQuestion question in group.AuditGroupQuestions)
                            {
                                if (!string.IsNullOrEmpty(question.ImageUrl))
                                {
                                    // A path containing "http" in any letter case counts as
                                    // already uploaded and is skipped. So a second attempt after a
                                    // partial failure only uploads the files that are still local.
                                    if (!question.ImageUrl.ToLower().Contains("http"))//not an uploaded image url
                                    {
                                        var uploadedUrl = "";
                                        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
                                        {
                                            uploadedUrl = await FileUpload.UploadToBlobNoprogress(question.ImageUrl);
                                        }
                                        else
                                        {
                                            uploadedUrl = await FileUpload.UploadToBlobProgress(question.ImageUrl, this.mContext);
                                        }

                                        //upload was successful
                                        if (!string.IsNullOrEmpty(uploadedUrl))
                                        {
                                            // Only a non-empty result containing "http" counts as
                                            // uploaded. In that case the local file is deleted and
                                            // the question is pointed at the returned URL.
                                            // Otherwise the local path stays and the file is tried
                                            // again on the next attempt.
                                            if (uploadedUrl.ToLower().Contains("http"))
                                            {
                                                //delete
                                                try
                                                {
                                                    File.Delete(question.ImageUrl);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Dictionary<string, string> properties = new Dictionary<string, string>
                                                    {
                                                        { "Pos", "Delete audit Images from device" },
                                                        { "UserId", LocalVars.GetUserData().AuditUserName },
                                                    };
                                                    // A failed delete is only reported to App Center;
                                                    // the question still takes the uploaded URL.
                                                    Crashes.TrackError(ex, properties);
                                                }
                                                question.ImageUrl = uploadedUrl;
                                            }
                                        }
                                        // The count goes up for every local file that was tried,
                                        // even when the upload came back empty. For example, three
                                        // local images with one empty result still give "3 images"
                                        // in the toast.
                                        imgCount++;
                                        // Saving after every file means that URLs obtained before
                                        // a later exception stay in the database.
                                        auditRow.AuditObj = db.SerializeAudit(audit);
                                        db.Update_Audit(auditRow);
                                    }

                                }
                            }
                        }

                        // The signature follows the same rules as the question images and adds one
                        // to the same count.
                        if (!string.IsNullOrEmpty(audit.SignatureUrl))
                        {
                            if (!audit.SignatureUrl.ToLower().Contains("http"))//not an uploaded image url
                            {
                                var uploadedUrl = "";
                                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
                                {
                                    uploadedUrl = await FileUpload.UploadToBlobNoprogress(audit.SignatureUrl);
                                }
                                else
                                {
                                    uploadedUrl = await FileUpload.UploadToBlobProgress(audit.SignatureUrl, this.mContext);
                                }
                                
                                //upload was successful
                                if (!string.IsNullOrEmpty(uploadedUrl))
                                {
                                    if (uploadedUrl.ToLower().Contains("http"))
                                    {
                                        //delete
                                        try
                                        {
                                            File.Delete(audit.SignatureUrl);
                                        }
                                        catch (Exception ex)
                                        {
                                            Dictionary<string, string> properties = new Dictionary<string, string>
                                            {
                                                { "Pos", "Delete audit signature from device" },
                                                { "UserId", LocalVars.GetUserData().AuditUserName },
                                            };
                                            Crashes.TrackError(ex, properties);
                                        }
                                        audit.SignatureUrl = uploadedUrl;
                                    }
                                }
                                imgCount++;
                                auditRow.AuditObj = db.SerializeAudit(audit);
                                db.Update_Audit(auditRow);
                            }
                        }

                        // Hides the overlay that was shown only below API 26.
                        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
                        {
                            mContext.RunOnUiThread(() =>
                            {
                                UserDialogs.Instance.HideLoading();
                            });
                        }


                        //submit includes images and signature
                        AuditHelper auditUpdate = db.Get_Audit_By_Id(auditId); //fetch the updated audit rep

                        // On every API level, a "Please wait..." overlay covers the post.
                        mContext.RunOnUiThread(() =>
                        {
                            UserDialogs.Instance.ShowLoading("Please wait...");
                        });

                        var api = new WebApiHelper();
                        // The posted audit is the one read back from the database, so the server
                        // receives exactly what was last saved, including the replaced URLs.
                        var returned = await api.Post("/api/ams/audit", db.DeSerializeAudit(auditUpdate.AuditObj),
                        WebApiHelper.HttpMethod.Post);

                        mContext.RunOnUiThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });

                        // Only an OK response sets IsSynced. Any other response leaves the row
                        // unsynced and shows the returned content.
                        if (returned.isOK)
                        {
                            // auditUpdate already holds the serialized audit with the uploaded
                            // URLs, so saving it records both the URLs and the synced flag.
                            auditUpdate.IsSynced = true;
                            db.Update_Audit(auditUpdate);
                            Toast.MakeText(mContext, "Audit successfully synced with " + imgCount.ToString() + " images.", ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(mContext, "Error: " + returned.Content, ToastLength.Short).Show();
                        }
                        ((AuditLocal)mContext).RefreshAdapter(db.Get_AuditList());
                    }
                    catch (Exception ex)
                    {
                        // The report carries the exception's message, stack trace and inner
                        // message, tagged with the action name.
                        Dictionary<string, string> properties = new Dictionary<string, string>
                        {
                            { "Message", ex.Message },
                            { "StackTrace", ex.StackTrace },
                            { "InnerException", ex.InnerException?.Message },
                            { "Action", "Submit init" },
                        };
                        Crashes.TrackError(ex, properties);
                        // Any exception, including a failed upload or post, ends the attempt with
                        // a generic toast and no loading overlay; URLs saved before the failure
                        // remain stored.
                        mContext.RunOnUiThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });
                        Toast.MakeText(mContext, "An error has occured", ToastLength.Short).Show();
                    }


                });
                // Close only dismisses the dialog and leaves the audit untouched.
                builder.SetNeutralButton("Close", (senderAlert, args) =>
                {
                    _dialog.Dismiss();
                });
                // Show returns the dialog, which is stored so the button handlers, which only run
                // after this assignment, can dismiss it.
                _dialog = builder.Show();
            };
            row.SetOnClickListener(mOnclickListener);

            return row;
        }

        /// <summary>
        /// A Java-side click listener that forwards OnClick to a managed Action. HandleOnClick must
        /// be set before the first click, since it is invoked without a null check.
        /// </summary>
        public class LocalOnclickListener : Java.Lang.Object, View.IOnClickListener
        {
            public void OnClick(View v)
            {
                HandleOnClick();
            }
            public Action HandleOnClick { get; set; }
        }

    }
}
