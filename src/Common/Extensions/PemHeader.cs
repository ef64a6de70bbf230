/*
 * Names the PEM block types; each member's Description text is the label that appears between a
 * PEM block's BEGIN and END markers, such as CERTIFICATE REQUEST.
 */
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace Secure.Auth.Suite.Common.Extensions
{
    public enum PemHeader
    {
        [Description("CERTIFICATE REQUEST")]
        CertificateRequest,
        [Description("CERTIFICATE")]
        Certificate,
        [Description("PRIVATE KEY")]
        PrivateKey,
        [Description("RSA PRIVATE KEY")]
        RsaPrivateKey,
        [Description("RSA PUBLIC KEY")]
        RsaPublicKey,
        [Description("EC PRIVATE KEY")]
        EcPrivateKey
    }
}
