/*
 * Reports whether any network interface that is up has a description containing one of a few
 * keywords. The matched descriptions come back through the out parameter. One instance is created
 * lazily and shared.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Serilog;


namespace Ralleza.Windows.Core.Services
{
    internal class VpnChecker
    {
        private static readonly Lazy<VpnChecker> _instance = new Lazy<VpnChecker>(() => new VpnChecker());

        private VpnChecker()
        {
        }

        public static VpnChecker Instance => _instance.Value;

        /// <summary>
        /// Returns false with vpns null when no network is available or an exception occurs. When
        /// nothing matches, it returns false with an empty list.
        /// </summary>
        public bool IsVpnEnabled(out IEnumerable<string> vpns)
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    vpns = null;
                    return false;
                }

                var vpnList = new List<string>();
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        // Lowercased so matching ignores case, which means the reported
                        // descriptions are lowercase as well.
                        var description = networkInterface.Description.ToLower();

                        if (description.Contains("wireguard") ||
                            description.Contains("vpn") ||
                            description.Contains("tap-") ||
                            description.Contains("tunnel"))
                        {
                            vpnList.Add(description);
                        }
                    }
                }

                vpns = vpnList;

                return vpns.Any();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unhandled exception");

                vpns = null;
                return false;
            }
        }
    }
}
