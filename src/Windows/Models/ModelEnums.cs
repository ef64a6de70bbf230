/*
 * Account error, license and certificate validity states for the Windows models. Description texts
 * supply display strings; Unknown and Active show a single space, so no error text appears for
 * them. CertificateValidity repeats CertificateStatus and adds EXPIRING with value 4.
 * LicenseStatus has no descriptions.
 */
using System.ComponentModel;

namespace Secure.Auth.Suite.Windows.Models
{
    public enum AccountErrorStatus
    {
        [Description(" ")]
        Unknown,
        [Description(" ")]
        Active,
        [Description("Unable to find IRP server record.")]
        DiscoveryFailure,
        [Description("Unable to connect to IRP service.")]
        ConnectionFailure,
        [Description("Unable to authenticate user.")]
        CredentialFailure
    }

    public enum LicenseStatus
    {
        VALID,
        INVALID,
        AVAILABLE,
        UNKNOWN
    }

    public enum CertificateValidity
    {
        [Description("Certificate is invalid")]
        INVALID,
        [Description("Certificate is valid")]
        VALID,
        [Description("Certificate is expired")]
        EXPIRED,
        [Description("Certificate is revoked")]
        REVOKED,
        [Description("Certificate is expiring soon")]
        EXPIRING
    }
}
