/*
 * Holds one UDP table entry: the associated process, an IP address and port, and whether that
 * address is IPv4.
 */
using System.Diagnostics;
using System.Net;

namespace Ralleza.Windows.Models
{
    public class UdpTableItem
    {
        public Process Process
        {
            get;
            set;
        }

        public IPAddress IP
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public bool IpV4
        {
            get;
            set;
        }
    }
}
