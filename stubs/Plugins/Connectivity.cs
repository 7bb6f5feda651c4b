// Stand-in for the Xam.Plugin.Connectivity package (Android-only, no registry serves it): reads
// the host's network state; IsReachable really pings the host it is given.
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// This stub's interface declares only IsConnected and IsReachable, while the package's
    /// IConnectivity also declares IsRemoteReachable, ConnectionTypes, Bandwidths and the
    /// ConnectivityChanged event.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsReachable(string host, int msTimeout = 5000);
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly IConnectivity Instance = new HostConnectivity();

        public static IConnectivity Current
        {
            get { return Instance; }
        }

        sealed class HostConnectivity : IConnectivity
        {
            public bool IsConnected
            {
                get
                {
                    var device = AndroidHost.Device.Current;
                    return device != null && device.NetworkConnected;
                }
            }

            public async Task<bool> IsReachable(string host, int msTimeout = 5000)
            {
                if (string.IsNullOrEmpty(host) || !IsConnected)
                {
                    return false;
                }
                try
                {
                    using (var ping = new Ping())
                    {
                        var reply = await ping.SendPingAsync(host, msTimeout).ConfigureAwait(false);
                        return reply.Status == IPStatus.Success;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
