/*
 * Binds a list of Postcode items to list rows, showing each item's street and town.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using ApiHelper;

using System.Collections.Generic;

namespace AuditApp.Droid
{
    class PostcodeAdapter : BaseAdapter<Postcode>
    {
        List<Postcode> mItems;
        Context mContext;

        public PostcodeAdapter(Context context, List<Postcode> items)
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
            // The ID is just the position, so it does not follow an item if the list is reordered.
            return position;
        }

        public override Postcode this[int position]
        {
            get { return mItems[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            // Reuses a recycled row when the list view supplies one and inflates a new row only
            // otherwise.
            if (row == null)
            {
                // No root and attachToRoot false, because the list view attaches the returned row
                // itself.
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.StreetListView, null, false);
            }

            TextView txtName = row.FindViewById<TextView>(Resource.Id.StreetTextView);
            txtName.Text = mItems[position].Street;

            TextView txtCity = row.FindViewById<TextView>(Resource.Id.TownTextView);
            txtCity.Text = mItems[position].Town;

            return row;
        }
    }

}
