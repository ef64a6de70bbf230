// Stand-in for the IRP client library's data types (see README.md); only the members the program uses.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using IRP.Common.Enumerator;

namespace IRP.Common
{
    /// <summary>
    /// Signs a client in either with ClientCert or with EntityId and Passphrase.
    /// </summary>
    public class Credential
    {
        public string EntityId { get; set; }
        public string Passphrase { get; set; }
        public Certificate ClientCert { get; set; }
    }

    public class Certificate
    {
        public string CertificateName { get; set; }
        public byte[] RawContent { get; set; }
        public X509Certificate2 XCert { get; set; }

        public void Load(string passphrase, X509KeyStorageFlags flags)
        {
            XCert = new X509Certificate2(RawContent, passphrase, flags);
        }
    }

    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Upn { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string Locality { get; set; }
        public string StateOrProvince { get; set; }
        public string CountryCode { get; set; }
    }

    public class Hierarchy
    {
        public string Name { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
    }

    public class Attribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Node
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MacId { get; set; }
        public string SerialNumber { get; set; }
        public NodeStatus Status { get; set; }
        public List<Attribute> Attributes { get; set; } = new List<Attribute>();
    }

    public class Profile
    {
        public string ProfileName { get; set; }
        public string HierarchyName { get; set; }
        public CertificateType CertType { get; set; }
        public TimeSpan RenewalThreshold { get; set; }
        public TimeSpan ValidationThreshold { get; set; }
        public TimeSpan Validity { get; set; }
        public KeyAlgorithm KeyAlgorithm { get; set; }
        public HashAlgorithm HashAlgorithm { get; set; }
        public KeyStoreType KeyStoreType { get; set; }
        public string KeyStoreName { get; set; }
        public string KeyStorePath { get; set; }
        public bool KeyStoreAuto { get; set; }
        public bool AllowRevocation { get; set; }
    }

    /// <summary>
    /// A product licence; Token is the licence token, empty when none is granted.
    /// </summary>
    public class EntityCapability
    {
        public string Token { get; set; }
    }
}
