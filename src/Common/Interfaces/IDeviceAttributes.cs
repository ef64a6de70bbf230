/*
 * Exposes read-only hardware and operating-system facts about the current device, all as strings
 * except the two flags for secure storage and domain membership; AttributeConstants holds a label
 * for each property except AndroidDeviceId.
 */
namespace Secure.Auth.Suite.Common.Interfaces
{
    public interface IDeviceAttributes
    {
        string ModelName { get; }
        string DeviceName { get; }
        string MacAddress { get; }
        string IMEI { get; }
        string AndroidDeviceId { get; }
        string OSName { get; }
        string OSVersion { get; }
        string StorageSize { get; }
        string ManufacturerName { get; }
        string ProcessorDetails { get; }
        bool SecureStorageSupport { get; }
        bool DomainJoined { get; }
        string VendorDeviceId { get;}
        string SerialNumber { get;}
    }
}
