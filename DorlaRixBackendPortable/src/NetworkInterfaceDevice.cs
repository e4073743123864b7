/*
 * Plain data holder for one network interface's name, IPv4 and IPv6 addresses and MAC address, all
 * stored as strings.
 */
namespace DorlaRixBackend.Portable
{
    public class NetworkInterfaceDevice
    {
        public NetworkInterfaceDevice() { }

        public string Name { get; set; }
        public string Ipv4 { get; set; }
        public string Ipv6 { get; set; }
        public string Mac { get; set; }
    }
}
