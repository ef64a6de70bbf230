/*
 * Shared status enums for devices, accounts, certificates and licensed products; each member
 * carries a Description text for display. Members without explicit numbers count up from 0 in
 * declaration order, so reordering them changes their numeric values.
 */
using System.ComponentModel;

namespace Secure.Auth.Suite.Common.Models.Data
{
    /// <summary>
    /// Values run from UNAVAILABLE = 0 to READY = 9.
    /// </summary>
    public enum DeviceStatus
    {
        [Description("Unavailable")]
        UNAVAILABLE,
        [Description("Inactive")]
        INACTIVE,
        [Description("Pending")]
        PENDING,
        [Description("Approved")]
        APPROVED,
        [Description("Rejected")]
        REJECTED,
        [Description("Blocked")]
        BLOCKED,
        [Description("Active")]
        ACTIVE,
        [Description("Expired")]
        EXPIRED,
        [Description("Expiring")]
        EXPIRING,
        [Description("Ready")]
        READY
    }

    /// <summary>
    /// ACTIVE is the only member, so its value is 0.
    /// </summary>
    public enum AccountStatus
    {
        [Description("Active")]
        ACTIVE
    }

    /// <summary>
    /// Same four members and texts as CertificateValidity in the Windows models, which adds
    /// EXPIRING.
    /// </summary>
    public enum CertificateStatus
    {
        [Description("Certificate is invalid")]
        INVALID,
        [Description("Certificate is valid")]
        VALID,
        [Description("Certificate is expired")]
        EXPIRED,
        [Description("Certificate is revoked")]
        REVOKED
    }

    /// <summary>
    /// The explicit numbers 4, 7, 8, 9 and 10 are product identifiers. UNKNOWN is 0, and the gaps
    /// are deliberate.
    /// </summary>
    public enum Product
    {
        [Description("Unknown Product")]
        UNKNOWN,
        [Description("Smartcard Logon")]
        SMARTCARD_LOGON = 4,
        [Description("Passwordless Workstation Logon")]
        PASSWORDLESS_WORKSTATION_LOGON = 7,
        [Description("Strong Device Authentication")]
        STRONG_DEVICE_AUTHENTICATION = 8,
        [Description("Signed Data Protection")]
        SIGNED_DATA_PROTECTION = 9,
        [Description("Identity Key")]
        IDENTITY_KEY = 10
    }
}
