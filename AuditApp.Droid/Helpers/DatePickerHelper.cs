/*
 * Wraps a DatePickerDialog in a DialogFragment that opens on today's date and passes the picked
 * date to the callback given to NewInstance. Android months are zero-based, so one is subtracted
 * when opening and added back when the date is read.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace AuditApp.Droid.Helpers
{
    public class DatePickerHelper : DialogFragment, DatePickerDialog.IOnDateSetListener
    {

        public static readonly string TAG = "X:" + typeof(DatePickerHelper).Name.ToUpper();
        /// <summary>
        /// The empty default delegate lets OnDateSet call it even when the fragment was not built
        /// through NewInstance.
        /// </summary>
        Action<DateTime> _dateSelectedHandler = delegate { };

        public static DatePickerHelper NewInstance(Action<DateTime> onDateSelected)
        {
            DatePickerHelper frag = new DatePickerHelper();
            frag._dateSelectedHandler = onDateSelected;

            return frag;
        }


        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {

            DateTime currently = DateTime.Now;

            return new DatePickerDialog (Activity, this, currently.Year, currently.Month-1, currently.Day);
        }



        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // For example, monthOfYear 0 becomes January (month 1); the time part is midnight.
            DateTime selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
            _dateSelectedHandler(selectedDate);
        }
    }
}
