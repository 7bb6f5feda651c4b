using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using AuditApp.Droid.Helpers;
using AuditApp.Droid.Repositories;
using static AuditApp.Droid.Repositories.DbModels;

namespace AuditApp.Droid.Activities
{
    /// <summary>
    /// The audits stored on this device; tapping an unsynced one uploads it.
    /// </summary>
    [Activity(Label = "Local audits")]
    public class AuditLocal : Activity
    {
        private ListView lvAudits;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AuditLocal);

            // The list is read once here; later changes show only when RefreshAdapter is called
            // with a new list.
            lvAudits = FindViewById<ListView>(Resource.Id.lvAudits);
            RefreshAdapter(new DbAudits().Get_AuditList());
        }

        /// <summary>
        /// Each call builds a fresh adapter instead of changing the list of the one already set.
        /// </summary>
        public void RefreshAdapter(List<AuditHelper> audits)
        {
            lvAudits.Adapter = new AuditLocalAdapter(this, audits);
        }
    }
}
