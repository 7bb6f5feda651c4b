/*
 * Builds the home screen's view from its layout; the fragment manager that hosts this fragment
 * places the view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Content.Res;
using Syncfusion.SfPdfViewer.Android;
using Net = Android.Net;

namespace Droid.Fragments
{
    /// <summary>
    /// The landing screen. It only inflates the home layout and holds no state or handlers.
    /// </summary>
    public class HomeFragment : Android.Support.V4.App.Fragment
    {

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passing false keeps the view unattached, because with true Inflate would return the
            // container instead of the new view, and the fragment manager adds the view itself.
            return inflater.Inflate(Resource.Layout.Layout_Home, container, false);
        }
    }
}
