/*
 * Settings for issuing certificates: hierarchy, certificate type, validity, key and hash
 * algorithms, keystore location and credentials, and an OTA URI. The table name comes from the
 * Table attribute. Unlike the other entities, the snake_case names are given as DataMember names
 * rather than Column attributes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using IRP.Common.Enumerator;

namespace Secure.Auth.Suite.Common.Models.Data
{
    [Table("profiles")]
    public class Profile
    {
        [DataMember(Name = "id"), System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [DataMember(Name = "user_id")]
        public int UserId { get; set; }

        [DataMember(Name = "profile_name")]
        public string ProfileName { get; set; }

        [DataMember(Name = "hierarchy_name")]
        public string HierarchyName { get; set; }

        [DataMember(Name = "certificate_type")]
        public CertificateType CertificateType { get; set; }

        /// <summary>
        /// An integer with no unit declared here, like ValidationThreshold and ValidityDays.
        /// </summary>
        [DataMember(Name = "renewal_threshold")]
        public int RenewalThreshold { get; set; }

        [DataMember(Name = "validation_threshold")]
        public int ValidationThreshold { get; set; }

        [DataMember(Name = "allow_revocation")]
        public bool AllowRevocation { get; set; }

        [DataMember(Name = "validity_days")]
        public int ValidityDays { get; set; }

        [DataMember(Name = "key_algorithm")]
        public KeyAlgorithm KeyAlgorithm { get; set; }

        /// <summary>
        /// Resolves to an enum type in an imported namespace, not to the
        /// System.Security.Cryptography class, which is not imported here.
        /// </summary>
        [DataMember(Name = "hash_algorithm")]
        public HashAlgorithm HashAlgorithm { get; set; }

        [DataMember(Name = "keystore_type")]
        public KeyStoreType KeystoreType { get; set; }

        [DataMember(Name = "keystore_name")]
        public string KeystoreName { get; set; }

        [DataMember(Name = "keystore_auto")]
        public bool KeystoreAuto { get; set; }

        [DataMember(Name = "keystore_path")]
        public string KeystorePath { get; set; }

        /// <summary>
        /// The keystore PIN is held as a plain string property.
        /// </summary>
        [DataMember(Name = "keystore_pin")] 
        public string KeystorePin { get; set; }

        [DataMember(Name = "ota_uri")]
        public string OtaUri { get; set; }

        [DataMember(Name = "created_time")]
        public System.DateTime CreatedTime { get; set; }
        [DataMember(Name = "modified_time")]
        public System.DateTime ModifiedTime { get; set; }
    }
}
