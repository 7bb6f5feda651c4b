/*
 * GetView fills a SubbyRow layout from one item and attaches a click listener to the row. That
 * listener builds a three-button alert, and each button calls Open, which starts the chosen
 * activity with the row's SubContractorsId as a string extra and then finishes the activity that
 * owns the adapter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AuditApp.Droid.Helpers;
using Droid.Activities;
using Droid.Models;
using Newtonsoft.Json;

namespace Droid.Helpers
{
    /// <summary>
    /// Rows of the stored sub-contractors with what is done for each; tapping a row offers the
    /// DVLA audit, the health and safety audit and the employment history.
    /// </summary>
    class SubbyViewAdapter : BaseAdapter<SubContractors>
    {
        List<SubContractors> mItems;
        Activity mContext;

        public SubbyViewAdapter(Activity context, List<SubContractors> items)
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
            return mItems[position].SubContractorsId;
        }

        public override SubContractors this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when one is offered and inflates only otherwise; every field
            // below is rewritten, so nothing from the previous item stays visible.
            View row = convertView ?? LayoutInflater.From(mContext).Inflate(Resource.Layout.SubbyRow, null, false);
            SubContractors item = mItems[position];
            // Counts the entries in the Documents JSON: an array of two image objects shows
            // Images: 2, and a null Documents shows 0.
            int imageCount = item.Documents == null ? 0 : JsonConvert.DeserializeObject<List<SubContractorImages>>(item.Documents).Count;

            row.FindViewById<TextView>(Resource.Id.txtSubbyName).Text = item.OperatorName + " (" + item.SubbyCode + ")";
            // Gives, for example, DVLA: done, H&S: to do, Employment: to do, Images: 2.
            row.FindViewById<TextView>(Resource.Id.txtSubbyStatus).Text = "DVLA: " + Done(item.isDVLACpl) + ", H&S: " + Done(item.isHandS) + ", Employment: " + Done(item.isEmploymentHistoryCpl) + ", Images: " + imageCount;

            // Set again on every bind, replacing the listener a recycled row carried, so the
            // dialog always names the item now shown.
            row.SetOnClickListener(new AuditLocalAdapter.LocalOnclickListener
            {
                HandleOnClick = () =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(mContext);
                    builder.SetTitle(item.OperatorName);
                    builder.SetPositiveButton("DVLA audit", (s, e) => Open(typeof(DvlaAuditActivity), item));
                    builder.SetNeutralButton("H&S audit", (s, e) => Open(typeof(HandSAuditActivity), item));
                    builder.SetNegativeButton("Employment history", (s, e) => Open(typeof(EmploymentHistoryActivity), item));
                    builder.Show();
                }
            });

            return row;
        }

        private static string Done(bool done)
        {
            return done ? "done" : "to do";
        }

        private void Open(Type activity, SubContractors item)
        {
            Intent intent = new Intent(mContext, activity);
            intent.PutExtra("SubbyId", item.SubContractorsId.ToString());
            mContext.StartActivity(intent);
            // The owning activity closes after starting the new one, so back from there does not
            // return to this list.
            mContext.Finish();
        }
    }
}
