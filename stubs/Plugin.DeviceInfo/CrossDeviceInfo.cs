// Stand-in for the Xam.Plugin.DeviceInfo package, which the registry does not serve: the device is
// this machine, and its id is the machine's name.
using System;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfo Current { get; } = new DeviceInfo();
    }

    public class DeviceInfo
    {
        public string Id => Environment.MachineName;
    }
}
