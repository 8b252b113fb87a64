// Stands in for Xamarin.Essentials Connectivity: reports the network this machine has
// (System.Net.NetworkInformation) and raises ConnectivityChanged when that changes.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Xamarin.Essentials' enum also has Unknown and ConstrainedInternet. Without them, a default
    /// value is None here, where there it is Unknown.
    /// </summary>
    public enum NetworkAccess
    {
        None,
        Local,
        Internet
    }

    /// <summary>
    /// Carries only NetworkAccess, while the Xamarin.Essentials arguments also carry
    /// ConnectionProfiles.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static readonly object sync = new object();
        static EventHandler<ConnectivityChangedEventArgs> changed;
        static NetworkAccess last;

        /// <summary>
        /// Internet when an interface other than loopback is up and has a gateway, Local when one
        /// is up without a gateway, else None.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                && n.OperationalStatus != OperationalStatus.Down
                                && n.GetIPProperties().UnicastAddresses.Count > 0)
                    .ToList();
                if (up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0))
                    return NetworkAccess.Internet;
                return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (sync)
                {
                    if (changed == null)
                    {
                        last = NetworkAccess;
                        NetworkChange.NetworkAddressChanged += addressChanged;
                    }
                    changed += value;
                }
            }
            remove
            {
                lock (sync)
                {
                    changed -= value;
                    if (changed == null)
                        NetworkChange.NetworkAddressChanged -= addressChanged;
                }
            }
        }

        static void addressChanged(object sender, EventArgs e)
        {
            var now = NetworkAccess;
            EventHandler<ConnectivityChangedEventArgs> handlers;
            lock (sync)
            {
                if (now == last)
                    return;
                last = now;
                handlers = changed;
            }
            handlers?.Invoke(null, new ConnectivityChangedEventArgs(now));
        }
    }
}
