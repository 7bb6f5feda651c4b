// Stand-in for Xamarin.Essentials (the served package is a reference assembly that throws on this
// platform): Connectivity and DeviceInfo read the host device.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var device = AndroidHost.Device.Current;
                if (device == null)
                {
                    return NetworkAccess.Unknown;
                }
                // Only Internet or None here, where Xamarin.Essentials can also give Local or
                // ConstrainedInternet.
                return device.NetworkConnected ? NetworkAccess.Internet : NetworkAccess.None;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                var profiles = new List<ConnectionProfile>();
                var device = AndroidHost.Device.Current;
                if (device != null && device.NetworkConnected)
                {
                    if (device.WiFi)
                    {
                        profiles.Add(ConnectionProfile.WiFi);
                    }
                    if (device.Cellular)
                    {
                        profiles.Add(ConnectionProfile.Cellular);
                    }
                }
                return profiles;
            }
        }
    }

    public static class DeviceInfo
    {
        public static string Manufacturer
        {
            // Fixed in this stub; Xamarin.Essentials reports the device's real manufacturer.
            get { return "Generic"; }
        }
    }
}
