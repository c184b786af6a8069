using Plugin.DeviceInfo;

namespace AccessControl.Helpers
{
    public class SessionHelper
    {
        // Prefix of every request to the backend server; by default the server on this machine.
        public static string SERVER_URL = "http://127.0.0.1:5080";

        // The code that ScanConfigPage read, for ControlPage to look up when it appears again.
        public static string SCAN_DATA;

        public static bool LOGIN;

        public static string GetUUID()
        {
            return CrossDeviceInfo.Current.Id;
        }
    }
}
