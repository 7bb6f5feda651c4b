/*
 * Lists locally stored sign-ups with their name, creation date and an icon chosen from their
 * synced, audit and signature flags. Tapping a row opens SignupEdit or SignupEditSynced with the
 * record's ID and finishes the current activity. For a sign-up with all three flags set, it shows
 * the operator's number in a dialog instead. The dialog is kept in a field shared by all rows.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AuditApp.Droid.Activities;
using static AuditApp.Droid.Repositories.DbModels;
using System;
using System.Collections.Generic;

namespace AuditApp.Droid
{
    class SignupLocalAdapter : BaseAdapter<SignupHelper>
    {

        /// <summary>
        /// Holds the most recently shown dialog so its Close button can dismiss it.
        /// </summary>
        AlertDialog _dialog;
        List<SignupHelper> mItems;
        Activity mContext;

        public SignupLocalAdapter(Activity context, List<SignupHelper> items)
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
            // Uses the record's Id rather than the position, so the ID stays with the item.
            return Convert.ToInt32(mItems[position].Id);
        }

        public override SignupHelper this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.SignupLocalListView, null, false);
            }

            TextView txtName = row.FindViewById<TextView>(Resource.Id.SignupNameTextView);
            txtName.Text = mItems[position].Name;

            TextView txtCreatedAt = row.FindViewById<TextView>(Resource.Id.SignupDateTextView);
            txtCreatedAt.Text = "Created At: " + mItems[position].CreatedAt;

            ImageView btnSend = row.FindViewById<ImageView>(Resource.Id.btnSignup);

          
             int editOptions = 0;
            // All three flags set gives option 2, the dialog. Synced with neither audit nor
            // signature gives 1, the synced editor. Any other mix, such as synced and audited but
            // unsigned, or not synced, stays 0, the plain editor.
            if (mItems[position].IsSynced && mItems[position].IsAudit && mItems[position].IsSignature)
            {
                btnSend.SetImageResource(Resource.Drawable.ic_call_white_48dp);
                editOptions = 2;
            }
            else if(mItems[position].IsSynced && !mItems[position].IsAudit && !mItems[position].IsSignature)
            {
                btnSend.SetImageResource(Resource.Drawable.ic_edit_white_48dp);
                editOptions = 1;
            }
            else
            {
                btnSend.SetImageResource(Resource.Drawable.ic_edit_send_48dp);
            }

            // A new listener is attached on every GetView and replaces the old one on a recycled
            // row, so position and editOptions in the closure always match the row's current item.
            LocalOnclickListener listener = new LocalOnclickListener()
            {
                HandleOnClick = () =>
                {
                    switch (editOptions)
                    {
                        case 0:
                            Intent intent = new Intent(mContext, typeof(SignupEdit));
                            // The target activity receives the record ID as a string under the key
                            // "id".
                            intent.PutExtra("id", mItems[position].Id.ToString());
                            mContext.StartActivity(intent);
                            // Finishing removes this list from the back stack, so going back from
                            // the editor does not return to it.
                            mContext.Finish();
                            break;
                        case 1:
                            Intent intentSynced = new Intent(mContext, typeof(SignupEditSynced));
                            intentSynced.PutExtra("id", mItems[position].Id.ToString());
                            mContext.StartActivity(intentSynced);
                            mContext.Finish();
                            break;
                        case 2:
                            AlertDialog.Builder alert = new AlertDialog.Builder(mContext);
                            alert.SetTitle(mItems[position].Name);
                            alert.SetMessage("Operator's number: " + mItems[position].OperatorCode);
                            alert.SetPositiveButton("Close", async (senderAlert, args) =>
                            {
                                // _dialog is assigned by Show below before the button can be
                                // pressed.
                                _dialog.Dismiss();
                            });
                            _dialog = alert.Show();
                            break;
                    }
                    
                }
            };
            row.SetOnClickListener(listener);

            return row;
        }

        /// <summary>
        /// Lets a C# Action serve as an Android click listener. Deriving from Java.Lang.Object is
        /// required to implement a Java interface in Xamarin.Android.
        /// </summary>
        public class LocalOnclickListener : Java.Lang.Object, View.IOnClickListener
        {
            public void OnClick(View v)
            {
                HandleOnClick.Invoke();
            }

            public Action HandleOnClick { get; set; }
        }
    }


}
