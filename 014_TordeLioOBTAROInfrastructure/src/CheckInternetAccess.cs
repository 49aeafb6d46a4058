using System.Linq;
using System.Net.NetworkInformation;

namespace TordeLio.OBTARO.Infrastructure
{
    public static class CheckInternetAccess
    {
        /// <summary>
        /// True when a network interface other than loopback or a tunnel is up.
        /// </summary>
        public static bool IsAvailableNetworkActive()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;
            return NetworkInterface.GetAllNetworkInterfaces().Any(ni =>
                ni.OperationalStatus == OperationalStatus.Up
                && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }
    }
}
