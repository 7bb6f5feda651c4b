/*
 * ShowAlert builds an alert that neither back nor an outside tap can close, and returns it so the
 * caller can dismiss it. GetData and AddData reach one private preferences file through the
 * application context, so they need no activity instance.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Droid.Repositories;

namespace Droid.Helpers
{
    /// <summary>
    /// Base activity of the login screen, and small values kept in shared preferences.
    /// </summary>
    public class LocalData : Activity
    {
        public AlertDialog ShowAlert(Context context, string message, int icon)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            builder.SetIcon(icon);
            builder.SetMessage(message);
            builder.SetCancelable(false);
            return builder.Show();
        }

        public static string GetData(string key)
        {
            // A key that was never stored gives null.
            return Application.Context.GetSharedPreferences("LocalData", FileCreationMode.Private).GetString(key, null);
        }

        public static void AddData(string key, string value)
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("LocalData", FileCreationMode.Private).Edit();
            editor.PutString(key, value);
            // Commit writes to storage before it returns, unlike Apply.
            editor.Commit();
        }

        /// <summary>
        /// The cached countries' names in their display order.
        /// </summary>
        public static string[] GetCountries()
        {
            return new DatabaseService().Get_CachData().Countries.OrderBy(x => x.DisplayOrder).Select(x => x.CountryName).ToArray();
        }
    }
}
