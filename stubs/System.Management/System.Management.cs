// Stand-in for WMI's System.Management, which no machine here has. It serves only the class
// Win32_NetworkAdapterConfiguration: one object for each network adapter that has a hardware
// address, in the order the system lists them, with MACAddress formatted as WMI gives it.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (path != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException("The stand-in serves only Win32_NetworkAdapterConfiguration");
            var instances = new ManagementObjectCollection();
            instances.AddRange(NetworkInterface.GetAllNetworkInterfaces()
                .Select(adapter => adapter.GetPhysicalAddress().GetAddressBytes())
                .Where(address => address.Length > 0)
                .Select(address => new ManagementObject(string.Join(":", address.Select(b => b.ToString("X2"))))));
            return instances;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject
    {
        public readonly Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>();

        internal ManagementObject(string macAddress)
        {
            Properties["MACAddress"] = new PropertyData { Value = macAddress };
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }
}
