using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Secure.Auth.Suite.Common.Extensions
{
    public static class CertificateExtensions
    {
        /// <summary>
        /// Use this method to convert X509 certificate in PEM format
        /// </summary>
        /// <param name="certContent">PEM string of certificate</param>
        /// <returns></returns>
        public static X509Certificate2 ParseCertificate(this string certContent)
        {
            // PemToDer throws FormatException when the body is not valid base64, and the
            // X509Certificate2 constructor throws CryptographicException when the bytes are not a
            // certificate.
            var cert = new X509Certificate2(certContent.PemToDer(PemHeader.Certificate));
            return cert;
        }

        /// <summary>
        /// Convert PEM encoded certificate to X509 certificate DER bytes
        /// </summary>
        /// <param name="pemStr"></param>
        /// <returns></returns>
        public static byte[] PemToDer(this string pemStr, PemHeader pemLabel)
        {
            // The marker text comes from the enum's Description, or from the member name if there
            // is none. For example, a label described as "CERTIFICATE" gives "-----BEGIN
            // CERTIFICATE-----".
            var sBegin = "-----BEGIN " + pemLabel.GetEnumDescription() + "-----";
            var sEnd = "-----END " + pemLabel.GetEnumDescription() + "-----";
            // Only the markers for the given label are removed. A PEM with any other label keeps
            // its marker text, and base64 decoding then fails with FormatException.
            var sContent = pemStr.Replace(sBegin, "").Replace(sEnd, "").Replace("\r\n", "").Replace("\n", "").Trim();
            return Convert.FromBase64String(sContent);
        }

        /// <summary>
        /// Convert X509 certificate request to PEM encoded base64 string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ToPemEncodeBase64(this byte[] data)
        {
            // The output is always labelled as a certificate request, whatever the bytes contain.
            return data.DerToPem(PemHeader.CertificateRequest);
        }

        /// <summary>
        /// Convert X509 certificate to PEM encoded base64 string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string DerToPem(this byte[] data, PemHeader pemLabel)
        {
            var sBegin = "-----BEGIN "+ pemLabel.GetEnumDescription() +"-----";
            var sEnd = "-----END "+ pemLabel.GetEnumDescription() +"-----";
            var builder = new StringBuilder();
            builder.AppendLine(sBegin);
            // InsertLineBreaks wraps the base64 at 76 characters per line. AppendLine adds
            // Environment.NewLine, so the output has CRLF or LF depending on the platform, and
            // PemToDer accepts both.
            builder.AppendLine(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine(sEnd);
            return builder.ToString();
        }

        public static string SerialNumber(this X509Certificate2 certificate)
        {
            // The serial number is returned as a hexadecimal string.
            return certificate.SerialNumber;
        }

        /// <summary>
        /// Extracts valid_to attribute from certificate
        /// </summary>
        public static DateTime ValidTo(this X509Certificate2 certificate)
        {
            // NotAfter is given in local time, not UTC.
            return certificate.NotAfter;
        }

        /// <summary>
        /// Extracts valid_from attribute from certificate
        /// </summary>
        public static DateTime ValidFrom(this X509Certificate2 certificate)
        {
            return certificate.NotBefore;
        }

        /// <summary>
        /// Extracts UPN name from certificate subjectAlternativeName field
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string UPN(this X509Certificate2 certificate, bool forIssuer = false)
        {
            // With forIssuer set, the names are read from the issuer fields of this certificate,
            // not from a separate issuer certificate.
            return certificate.GetNameInfo(X509NameType.UpnName, forIssuer);
        }

        /// <summary>
        /// Extracts DNSName attribute from certificate subjectAlternativeName field
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string DNSName(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, forIssuer);
        }

        /// <summary>
        /// Extracts RFC822Name attribute from certificate subjectAlternativeName field
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string RFC822Name(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetNameInfo(X509NameType.EmailName, forIssuer);
        }

        /// <summary>
        /// Extracts SimpleName attribute from certificate
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string SimpleName(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetNameInfo(X509NameType.SimpleName, forIssuer);
        }

        /// <summary>
        /// Extracts CommonName attribute from certificate distinguished name
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string CommonName(this X509Certificate2 certificate, bool forIssuer = false)
        {
            // The key must match the attribute short name written by Format. If no line matches,
            // the result is an empty string.
            return certificate.GetDistinguishedName(forIssuer).GetProperty("CN");
        }

        /// <summary>
        /// Extracts Email attribute from certificate distinguished name
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string Email(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetDistinguishedName(forIssuer).GetProperty("E");
        }

        /// <summary>
        /// Extracts UserId attribute from certificate distinguished name
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string UserId(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetDistinguishedName(forIssuer).GetProperty("UID");
        }

        /// <summary>
        /// Extracts Country attribute from certificate distinguished name
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string Country(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetDistinguishedName(forIssuer).GetProperty("C");
        }

        /// <summary>
        /// Extracts Locality attribute from certificate distinguished name
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string Locality(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetDistinguishedName(forIssuer).GetProperty("L");
        }

        /// <summary>
        /// Extracts Organization attribute from certificate distinguished name
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string Organization(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetDistinguishedName(forIssuer).GetProperty("O");
        }

        /// <summary>
        /// Extracts OrganizationUnit attribute from certificate distinguished name
        /// </summary>
        /// <param name="forIssuer">Indicates subject certificate or issuer certificate, Defaults to subject certificate</param>
        public static string OrganizationUnit(this X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetDistinguishedName(forIssuer).GetProperty("OU");
        }

        #region private methods
        private static string GetDistinguishedName(this X509Certificate2 certificate, bool forIssuer = false)
        {
            // Format(true) puts each attribute on its own line, and GetProperty depends on that to
            // split the name.
            if(!forIssuer)
                return certificate.SubjectName.Format(true);
            else
                return certificate.IssuerName.Format(true);
        }

        /// <summary>
        /// Parse distinguished name to retrieve required attribute
        /// </summary>
        private static string GetProperty(this string fullName, string property)
        {
            // The name is split on all three line-ending forms because Format uses the platform
            // newline.
            foreach (var str in fullName.Split(new[] {"\r\n", "\r", "\n"}, StringSplitOptions.None))
                if (str.StartsWith(property + "="))
                {
                    // Every "KEY=" in the line is removed, including any inside the value. For
                    // example, "CN=a CN=b" becomes "a b".
                    return str.Replace(property + "=", "");
                }

            // When the attribute is absent, the result is an empty string, never null.
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Throws CryptographicException when the content is not a recognised certificate.
        /// </summary>
        public static X509Certificate2 ToXCert(this byte[] content)
        {
            return new X509Certificate2(content);
        }
    }
}
