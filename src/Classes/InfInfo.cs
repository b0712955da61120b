/*
 * Wraps one NetworkInterface and exposes display-ready values for it: name, description, up and
 * loopback flags, a colon-separated MAC and the first IPv4 address. Each getter queries the
 * wrapped interface again on every access, so the values reflect its current state.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace AIOTV2.Classes
{
    public class InfInfo
    {
        /// <summary>
        /// Network interface
        /// </summary>
        private NetworkInterface inf;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="networkInterface">Network interface</param>
        public InfInfo(NetworkInterface networkInterface)
        {
            // The interface is stored without a null check and every getter dereferences it, so
            // callers must pass a non-null interface.
            this.inf = networkInterface;
        }

        /// <summary>
        /// Get name
        /// </summary>
        public string Name { get { return this.inf.Name; } }

        /// <summary>
        /// Check interface is up
        /// </summary>
        public bool IsUp
        {
            get
            {
                return this.inf.OperationalStatus == OperationalStatus.Up;
            }
        }
        
        public bool IsLoopback
        {
            get
            {
                return this.inf.NetworkInterfaceType == NetworkInterfaceType.Loopback;
            }
        }

        /// <summary>
        /// Get MAC
        /// </summary>
        public string MAC
        {
            get
            {
                string strMAC = this.inf.GetPhysicalAddress().ToString();
                // PhysicalAddress.ToString yields bare hex digits, which FormatMAC turns into
                // colon-separated pairs.
                return FormatMAC(strMAC);
            }
        }

        /// <summary>
        /// Get description
        /// </summary>
        public string Description
        {
            get { return this.inf.Description; }
        }

        /// <summary>
        /// Text format
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.inf.Description;
        }

        /// <summary>
        /// Return IP
        /// </summary>
        public string IP
        {
            get
            {
                UnicastIPAddressInformationCollection uniColl = this.inf.GetIPProperties().UnicastAddresses;

                if (uniColl.Count > 0)
                {
                    // Returns the first IPv4 address in collection order and skips IPv6 addresses,
                    // so an IPv6-only interface falls through to the fallback below.
                    foreach (UnicastIPAddressInformation uni in uniColl)
                    {
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return uni.Address.ToString();
                        }
                    }
                }
                return IPAddress.Any.ToString();
            }
        }

        /// <summary>
        /// Format MAC
        /// </summary>
        /// <param name="data">MAC address</param>
        /// <returns>Formatted MAC address</returns>
        public static string FormatMAC(string data)
        {
            // Inputs shorter than 12 characters, such as an empty address, are returned unchanged.
            if (data.Length < 12)
            {
                return data;
            }

            // Each index counts the colons already inserted: "001A2B3C4D5E" becomes
            // "00:1A2B3C4D5E", then "00:1A:2B3C4D5E", and finally "00:1A:2B:3C:4D:5E". Longer
            // input gets colons only after its first five pairs.
            data = data.Insert(2, ":");
            data = data.Insert(5, ":");
            data = data.Insert(8, ":");
            data = data.Insert(11, ":");
            data = data.Insert(14, ":");

            return data;
        }
    }
}
