/*
 * Lists the stored subcontractors, highest SubContractorsId first, with a button back to the main
 * screen. OnCreate reads the list from the database and hands it, sorted, to SubbyViewAdapter. The
 * audit and signup screens return here when they finish.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using Droid.Helpers;
using Droid.Models;
using Droid.Repositories;

namespace Droid.Activities
{

    [Activity(Label = "SubContractorsActivity",ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]

    public class SubContractorsActivity : Activity
    {

        private DatabaseService db = new DatabaseService();



        private List<SubContractors> SubbyList = new List<SubContractors>();

        private List<SubContractorImages> SubbyImages = new List<SubContractorImages>();

        private ListView lvSubbyView;

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Subbies_View);

            // The list may be null. In that case no adapter is set and the list view stays empty.
            SubbyList = db.Get_SubContractors();

            lvSubbyView = FindViewById<ListView>(Resource.Id.subbyView);

            var returnBtn = FindViewById<Button>(Resource.Id.button3);



            // Returns to the main screen and finishes, so this list is not left on the back stack.
            returnBtn.Click += (c, e) =>

            {

                this.StartActivity(typeof(MainActivity));

                this.Finish();

            };



            if (SubbyList != null)

            {

                // Sorts by id in descending order, so ids 3, 7 and 5 are shown as 7, 5, 3.
                var sortedSubbies = SubbyList.OrderByDescending(x => x.SubContractorsId).ToList();

                lvSubbyView.Adapter = new SubbyViewAdapter(this, sortedSubbies);

            }

        }

        private void PopulateSubbyList()
        {

            SubbyList = db.Get_SubContractors();

        }
    }
}
