// Stand-in for the AndHUD package (Android-only, no registry serves it): the progress HUD is the
// host's loading overlay; the app only dismisses it.
using Android.Content;

namespace AndroidHUD
{
    public class AndHUD
    {
        public static readonly AndHUD Shared = new AndHUD();

        readonly object gate = new object();

        public void Dismiss(Context context = null)
        {
            lock (gate)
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
