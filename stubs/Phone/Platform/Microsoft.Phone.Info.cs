/*
 * Stand-in for Microsoft.Phone.Info: the OS version the device reports (PHONE_FIRMWARE).
 */
using PhoneStandIn;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static string DeviceFirmwareVersion
        {
            get { return Device.Firmware; }
        }
    }
}
