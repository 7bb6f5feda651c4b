using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AuditApp.Droid.Helpers;
using Droid.Activities;
using Droid.Repositories;
using Newtonsoft.Json;
using static AuditApp.Droid.Helpers.AmsModels;

namespace Droid.Helpers
{
    /// <summary>
    /// The groups of one audit with whether each is answered in the operator's saved answers;
    /// tapping a group opens its questions unless the audit is completed.
    /// </summary>
    class AuditGroupAdapter : BaseAdapter<AuditGroup>
    {
        List<AuditGroup> mItems;
        Activity mContext;
        bool mCompleted;
        bool mIsDvla;
        List<AuditQuestionsActivity.TempList> mAnswers;

        public AuditGroupAdapter(Activity context, List<AuditGroup> items, bool completed, bool isDvla)
        {
            mItems = items;
            mContext = context;
            mCompleted = completed;
            mIsDvla = isDvla;
            // Answers are read once here, so the ticks show the answers as they were when the
            // adapter was made; a new adapter is needed to refresh them.
            mAnswers = AuditQuestionsActivity.GetAnswers();
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // The id is the row's position, not a group key.
            return position;
        }

        public override AuditGroup this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView ?? LayoutInflater.From(mContext).Inflate(Resource.Layout.AuditGroupRow, null, false);
            AuditGroup group = mItems[position];

            row.FindViewById<TextView>(Resource.Id.txtGroupHeading).Text = group.Heading;
            row.FindViewById<ImageView>(Resource.Id.imgGroupDone).SetImageResource(AuditQuestionsActivity.IsAnswered(group, mAnswers) ? Resource.Drawable.checkcircleic : Resource.Drawable.closecircleic);

            // A fresh listener on every bind, so a recycled row opens the group now bound to it,
            // not the one it first showed.
            row.SetOnClickListener(new AuditLocalAdapter.LocalOnclickListener
            {
                HandleOnClick = () =>
                {
                    if (mCompleted)
                    {
                        Toast.MakeText(mContext, "This audit is completed", ToastLength.Short).Show();
                        return;
                    }
                    Intent intent = new Intent(mContext, typeof(AuditQuestionsActivity));
                    intent.PutExtra("AGROUP", group.AGROUP);
                    intent.PutExtra("isDvla", mIsDvla);
                    mContext.StartActivity(intent);
                    // Finishing leaves no group list behind the questions screen.
                    mContext.Finish();
                }
            });

            return row;
        }
    }
}
