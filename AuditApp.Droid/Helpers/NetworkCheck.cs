/*
 * Static checks report whether internet access is available and whether Wi-Fi or cellular is
 * active, and an instance method tests whether the network can reach a host.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Essentials;

namespace AuditApp.Droid.Helpers
{
    public class NetworkCheck
    {
        /// <summary>
        /// Returns true only when NetworkAccess is Internet; every other access state gives false.
        /// </summary>
        public static bool isConnected()
        {
            var isInternetAvailable = false;
            var current = Xamarin.Essentials.Connectivity.NetworkAccess;

            if (current == NetworkAccess.Internet)
            {
                isInternetAvailable = true;
            }
            else
            {
                return false;
            }

            return isInternetAvailable;
        }

        public static bool isWiFi()
        {
            var isWifi = false;


            // Check for network access
            var profiles = Connectivity.ConnectionProfiles;

            if (profiles.Contains(ConnectionProfile.WiFi))
            {
                // Active Wi-Fi connection.
                isWifi = true;
            }

            return isWifi;
        }

        /// <summary>
        /// Returns true for any active cellular profile, whatever the radio type.
        /// </summary>
        public static bool isLTE()
        {
            var isCellular = false;


            // Check for network access
            var profiles = Connectivity.ConnectionProfiles;

            if (profiles.Contains(ConnectionProfile.Cellular))
            {
                // Active cellualar connection.
                isCellular = true;
            }

            return isCellular;
        }

        public async Task<bool> isReacheable()
        {

            // For the exact upper-case manufacturer string checked here, only the connected state
            // is used and no host is probed.
            bool isHuawei = DeviceInfo.Manufacturer == "HUAWEI";
            bool isReacheable = false;
            if (isHuawei)
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    isReacheable = true;
                }
            }
            else
            {
                // Probes the host named in AUDIT_REACHABILITY_HOST, or the literal fallback when
                // that variable is unset, with a 5000 ms timeout.
                isReacheable = await CrossConnectivity.Current.IsReachable(Environment.GetEnvironmentVariable("AUDIT_REACHABILITY_HOST") ?? "8.8.8.8", 5000);
            }


            return isReacheable;
        }
    }
}
