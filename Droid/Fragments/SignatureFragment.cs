/*
 * Inflates the signature setup layout and returns it as this fragment's view, keeping it in a
 * field. It adds no handlers, data loading or navigation of its own.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Droid.Fragments
{
    public class SignatureFragment : Android.Support.V4.App.Fragment
    {
        View view;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.Layout_Signature_Setup, container, false);

            return view;
        }
    }
}
