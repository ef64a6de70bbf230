/*
 * Implements IDeviceAttributes by answering each property from one dictionary that
 * General.GetDeviceAttributes fills when the object is built, looked up by keys from
 * AttributeConstants.
 */
using System.Collections.Generic;
using Secure.Auth.Suite.Common.Interfaces;
using Secure.Auth.Suite.Common.Utils;
using Secure.Auth.Suite.Windows.Utilities;

namespace Secure.Auth.Suite.Windows.Models
{
    /// <summary>
    /// This machine's attributes as WMI reports them; what it does not report is empty.
    /// </summary>
    public class DeviceAttribute : IDeviceAttributes
    {
        /// <summary>
        /// This is filled once per instance, so the values are a snapshot from construction; seeing
        /// later changes needs a new DeviceAttribute.
        /// </summary>
        private readonly Dictionary<string, string> _attributes = General.GetDeviceAttributes();

        public string ModelName => GetValue(AttributeConstants.ATTR_MODELNAME);
        public string DeviceName => GetValue(AttributeConstants.ATTR_DEVICENAME);
        public string MacAddress => GetValue(AttributeConstants.ATTR_MAC);
        public string IMEI => GetValue(AttributeConstants.ATTR_IMEI);
        /// <summary>
        /// This property always returns an empty string and never consults the dictionary.
        /// </summary>
        public string AndroidDeviceId => string.Empty;
        public string OSName => GetValue(AttributeConstants.ATTR_OSNAME);
        public string OSVersion => GetValue(AttributeConstants.ATTR_OSVERSION);
        public string StorageSize => GetValue(AttributeConstants.ATTR_STORAGESIZE);
        public string ManufacturerName => GetValue(AttributeConstants.ATTR_MANUFACTURERNAME);
        public string ProcessorDetails => GetValue(AttributeConstants.ATTR_PROCESSORDETAILS);
        /// <summary>
        /// True only for the exact lowercase text "true"; "True", "1" or a missing key all give
        /// false, and the same holds for DomainJoined.
        /// </summary>
        public bool SecureStorageSupport => GetValue(AttributeConstants.ATTR_SECURESTORAGESUPPORT) == "true";
        public bool DomainJoined => GetValue(AttributeConstants.ATTR_DOMAINJOINED) == "true";
        public string VendorDeviceId => GetValue(AttributeConstants.ATTR_VENDORDEVICEID);
        public string SerialNumber => GetValue(AttributeConstants.ATTR_SERIALNUMBER);

        private string GetValue(string label)
        {
            // A label that is not in the dictionary gives string.Empty instead of the exception
            // the indexer would throw.
            return _attributes.TryGetValue(label, out var value) ? value : string.Empty;
        }
    }
}
