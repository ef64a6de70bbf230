// Stand-in for the IRP client library's enums (see README.md); only the members the program uses.
using System;

namespace IRP.Common.Enumerator
{
    public enum Protocol
    {
        TCP
    }

    [Flags]
    public enum ServerCapabilities
    {
        AD = 1,
        OIDC = 2,
        STRONGBOX = 4
    }

    /// <summary>
    /// The status an administrator gives a registered node; PENDING until approved.
    /// </summary>
    public enum NodeStatus
    {
        PENDING,
        APPROVED,
        REJECTED,
        ACTIVE,
        BLOCKED
    }

    public enum CertificateType
    {
        IdentityDecryption,
        IdentitySigning,
        AuthenticationServer,
        AccessClient,
        SmartCardLogon,
        DEV_AUTH
    }

    public enum EntityCapabilities
    {
        SDP,
        SDA,
        IK
    }

    public enum EntityType
    {
        UNKNOWN
    }

    public enum ProfileType
    {
        SCEPACS
    }

    public enum KeyAlgorithm
    {
        RSA
    }

    public enum HashAlgorithm
    {
        SHA256
    }

    public enum KeyStoreType
    {
        SOFTWARE
    }
}
