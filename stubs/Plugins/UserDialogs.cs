// Stand-in for the Acr.UserDialogs package (Android-only, no registry serves it): the loading
// dialog is the host's loading overlay.
using Android.Content;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        static IUserDialogs instance;

        public static IUserDialogs Instance
        {
            // Works without Init here, unlike Acr.UserDialogs on Android, which throws until Init
            // is called.
            get { return instance ?? (instance = new OverlayDialogs()); }
        }

        public static void Init(Context context)
        {
            instance = new OverlayDialogs();
        }

        sealed class OverlayDialogs : IUserDialogs
        {
            static readonly object Gate = new object();

            public void ShowLoading(string title = null)
            {
                lock (Gate)
                {
                    var device = AndroidHost.Device.Current;
                    if (device != null)
                    {
                        device.Overlay = title ?? "Loading...";
                    }
                }
            }

            public void HideLoading()
            {
                lock (Gate)
                {
                    var device = AndroidHost.Device.Current;
                    if (device != null)
                    {
                        device.Overlay = null;
                    }
                }
            }
        }
    }
}
