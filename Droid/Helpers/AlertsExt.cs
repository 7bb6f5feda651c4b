using Android.App;
using Android.Content;

namespace Droid.Helpers
{
    /// <summary>
    /// The app's standard dialogs; each is shown at once and returned so the caller can dismiss it.
    /// </summary>
    public class AlertsExt
    {
        public AlertDialog ShowNoInternetError(string message, Context context)
        {
            return Show(context, "No Internet Connection", message, true);
        }

        public AlertDialog ShowWarning(string message, Context context)
        {
            return Show(context, "Warning", message, true);
        }

        public AlertDialog ShowProgress(Context context)
        {
            // Not cancelable and given no button, so back and outside taps leave it up; the caller
            // must dismiss the returned dialog.
            return Show(context, null, "Please wait...", false);
        }

        private AlertDialog Show(Context context, string title, string message, bool closable)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetCancelable(closable);
            if (closable)
            {
                // The empty handler is enough, since pressing an alert button closes the dialog.
                builder.SetPositiveButton("OK", (sender, args) => { });
            }
            return builder.Show();
        }
    }
}
