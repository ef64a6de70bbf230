/*
 * String constants for operating-system names and for device attribute labels, internal to this
 * assembly. Because they are const, their values are copied into calling code at compile time.
 */
namespace Secure.Auth.Suite.Common.Utils
{
    /// <summary>
    /// Within Secure.Auth.Suite.Common.Utils the unqualified name OperatingSystem resolves to this
    /// class instead of System.OperatingSystem, so code in this namespace needs the full name to
    /// reach the framework type.
    /// </summary>
    internal static class OperatingSystem
    {
        internal const string OS_ANDROID = "Android";
        internal const string OS_IOS = "iOS";
        internal const string OS_MACOS = "Mac OS";
        internal const string OS_WINDOWS = "Windows";
    }

    /// <summary>
    /// One label per IDeviceAttributes property, in the same order, except AndroidDeviceId, which
    /// has no label.
    /// </summary>
    internal static class AttributeConstants
    {
        internal const string ATTR_MODELNAME = "Model Name";
        internal const string ATTR_DEVICENAME = "Device Name";
        internal const string ATTR_MAC = "MAC Address";
        internal const string ATTR_IMEI = "IMEI";
        internal const string ATTR_OSNAME = "OS Name";
        internal const string ATTR_OSVERSION = "OS Version";
        internal const string ATTR_STORAGESIZE = "Storage Size";
        internal const string ATTR_MANUFACTURERNAME = "Manufacturer Name";
        internal const string ATTR_PROCESSORDETAILS = "Processor Details";
        internal const string ATTR_SECURESTORAGESUPPORT = "Secure Storage Support";
        internal const string ATTR_DOMAINJOINED = "Domain Joined";
        internal const string ATTR_VENDORDEVICEID = "Vendor Device Id";
        internal const string ATTR_SERIALNUMBER = "Serial Number";
    }
}
