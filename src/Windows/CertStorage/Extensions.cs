/*
 * Provides certificate helpers: wrapping request bytes in PEM markers, setting a friendly name on
 * a certificate held in the current user's personal store, and producing a Base64 CMS signature
 * over UTF-8 text. The methods are independent and share no state.
 */
using System;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Secure.Auth.Suite.Windows.CertStorage
{
    public static class Extensions
    {
        public static string ToPemEncodeBase64(this byte[] data)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("-----BEGIN CERTIFICATE REQUEST-----");
            // InsertLineBreaks wraps the Base64 at 76 characters, so the body spans several lines
            // between the markers.
            builder.AppendLine(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE REQUEST-----");

            return builder.ToString();
        }

        public static X509Certificate2 SetFriendlyName(this X509Certificate2 cert, String friendlyName)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // The lookup is by thumbprint, so the name is set on the store's copy and that copy is
            // returned; if the certificate is not in the store, the result is null and nothing is
            // renamed.
            X509Certificate2 fetchedCert = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false)
                                            .OfType<X509Certificate2>()
                                            .FirstOrDefault();
            if (fetchedCert != null)
                fetchedCert.FriendlyName = friendlyName;
            store.Close();

            return fetchedCert;
        }

        public static string SignCms(this X509Certificate2 cert, string inputData, X509Certificate2 extraCert)
        {
            if (cert == null || cert.HasPrivateKey == false)
                throw new Exception("Invalid/missing signing key");

            // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.pkcs.signedcms?view=netframework-4.7.1
            ContentInfo docToSign = new ContentInfo(Encoding.UTF8.GetBytes(inputData));
            // Passing false keeps the content attached, so the encoded message carries the signed
            // text itself.
            SignedCms signedDocument = new SignedCms(docToSign, false);

            CmsSigner cmsSigner = new CmsSigner(cert);
            SHA1Managed s = new SHA1Managed();
            // SHA-1 gives 20 bytes, which make 28 Base64 characters. These are stored as UTF-16 in
            // a DER octet string, so the attribute holds 56 bytes.
            String thumbprint = Convert.ToBase64String(s.ComputeHash(cert.GetPublicKey()));
            AsnWriter transactionId = new AsnWriter(AsnEncodingRules.DER);
            transactionId.WriteOctetString(Encoding.Unicode.GetBytes(thumbprint));

            // Being a signed attribute, the transaction ID is covered by the signature.
            cmsSigner.SignedAttributes.Add(new AsnEncodedData(Constants.P7_OID_TRANSACTIONID, transactionId.Encode()));
            // extraCert travels in the message's certificate set beside the signer's certificate.
            cmsSigner.Certificates.Add(extraCert);

            signedDocument.ComputeSignature(cmsSigner);

            // The result is the whole signed message in Base64, with no line breaks.
            return Convert.ToBase64String(signedDocument.Encode());
        }
    }
}
