/*
 * Entity for the certificates table. Each row links a stored certificate to a device and a profile
 * by their integer ids.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Secure.Auth.Suite.Common.Models.Data
{
    [Table("certificates")]
    public class Certificate
    {
        [Column("id"), System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [Column("device_id")]
        public int DeviceId { get; set; }

        [Column("profile_id")]
        public int ProfileId { get; set; }

        /// <summary>
        /// The serial number and the hash of the issuer distinguished name are kept as separate
        /// text columns.
        /// </summary>
        [Column("serial_number")]
        public string SerialNumber { get; set; }

        [Column("issuerDN_hash")]
        public string IssuerDNHash { get; set; }

        /// <summary>
        /// The raw certificate bytes, kept in a binary column.
        /// </summary>
        [Column("content")]
        public byte[] Content { get; set; }

        [Column("valid_from")]
        public DateTime ValidFrom { get; set; }

        [Column("valid_to")]
        public DateTime ValidTo { get; set; }

        /// <summary>
        /// Uses the same CertificateStatus enum that X509CertExtensions.Validate returns.
        /// </summary>
        [Column("status")]
        public CertificateStatus Status { get; set; }

        [Column("token_id")]
        public byte[] TokenId { get; set; }
        
        [Column("created_time")]
        public DateTime CreatedTime { get; set; }

        [Column("modified_time")]
        public DateTime ModifiedTime { get; set; }
    }
}
