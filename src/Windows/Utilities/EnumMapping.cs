/*
 * Translates node and certificate validity values into the data model's device and certificate
 * status values through two static lookup tables.
 */
using Secure.Auth.Suite.Windows.Models;
using Secure.Auth.Suite.Common.Models.Data;
using System.Collections;
using DeviceStatus = Secure.Auth.Suite.Common.Models.Data.DeviceStatus;
using System.Security.Cryptography.X509Certificates;
using IRP.Common.Enumerator;

namespace Secure.Auth.Suite.Windows.Utilities
{
  public class EnumMapping
  {
    /// <summary>
    /// Keys of two enum types share this table; boxed enums compare by type and value, so equal
    /// numbers don't collide. INVALID has no entry, so its lookup returns null.
    /// </summary>
    public static Hashtable ToDeviceStatus = new Hashtable()
    {
        {NodeStatus.PENDING, DeviceStatus.PENDING},
        {NodeStatus.APPROVED, DeviceStatus.APPROVED },
        {NodeStatus.REJECTED, DeviceStatus.REJECTED },
        {NodeStatus.ACTIVE, DeviceStatus.ACTIVE },
        {NodeStatus.BLOCKED, DeviceStatus.BLOCKED },
        {CertificateValidity.REVOKED, DeviceStatus.APPROVED },
        {CertificateValidity.EXPIRING, DeviceStatus.EXPIRING },
        {CertificateValidity.EXPIRED, DeviceStatus.EXPIRED },
        {CertificateValidity.VALID, DeviceStatus.ACTIVE }
    };

    /// <summary>
    /// EXPIRING has no entry here, so its lookup returns null.
    /// </summary>
    public static Hashtable ToCertificateStatus = new Hashtable()
    {
      { CertificateValidity.VALID, CertificateStatus.VALID },
      { CertificateValidity.REVOKED, CertificateStatus.REVOKED },
      { CertificateValidity.EXPIRED, CertificateStatus.EXPIRED },
      { CertificateValidity.INVALID, CertificateStatus.INVALID },
    };
  }
}
