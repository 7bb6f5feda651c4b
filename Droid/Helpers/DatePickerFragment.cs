/*
 * Wraps a date picker dialog in a support-library dialog fragment: NewInstance stores the
 * callback, OnCreateDialog makes this fragment the dialog's listener, and OnDateSet builds the
 * DateTime that is passed on.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace Droid.Helpers
{
    /// <summary>
    /// DatePickerHelper's twin for support-library fragments: today's date to start with, the
    /// chosen date handed to the callback.
    /// </summary>
    public class DatePickerFragment : Android.Support.V4.App.DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();

        Action<DateTime> _dateSelectedHandler = delegate { };

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            DatePickerFragment frag = new DatePickerFragment();
            frag._dateSelectedHandler = onDateSelected;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            DateTime currently = DateTime.Now;
            // The picker counts months from zero, so DateTime month 3 goes in as 2.
            return new DatePickerDialog(Activity, this, currently.Year, currently.Month - 1, currently.Day);
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Adds back the one taken off above, so a picked month 11 becomes month 12.
            _dateSelectedHandler(new DateTime(year, monthOfYear + 1, dayOfMonth));
        }
    }
}
