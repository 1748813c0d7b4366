using System.Linq;
using System.Net.NetworkInformation;

namespace Norbezo.Utils
{
    public static class SystemHelper
    {
        /// <summary>
        /// The physical address of the first network card that has one, e.g. "00155D012345", or
        /// an empty string
        /// </summary>
        public static string GetMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => a.Length > 0) ?? string.Empty;
        }
    }
}
