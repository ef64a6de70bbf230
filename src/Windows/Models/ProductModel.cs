using Secure.Auth.Suite.Common.Models.Data;

namespace Secure.Auth.Suite.Windows.Models
{
    /// <summary>
    /// One product of an account, with its licence key and the device row that holds its status.
    /// </summary>
    public class ProductModel
    {
        public string UserId { get; set; }
        public Product Type { get; set; }
        public string LicenseKey { get; set; }
        public DeviceStatus Status { get; set; }
        public Device Device { get; set; }
    }
}
