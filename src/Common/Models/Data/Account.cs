/*
 * Entity mapped to the accounts table. Each property is bound to a snake_case column through data
 * annotations, and Id is the key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Secure.Auth.Suite.Common.Models.Data
{
    [Table("accounts")]
    public class Account
    {
        [Column("id"), Key]
        public int Id { get; set; }

        [Column("user_id")]
        public string UserId { get; set; }

        [Column("email")]
        public string Email { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("organization")]
        public string Organization { get; set; }

        [Column("domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Stored as raw bytes in the token column, not as text.
        /// </summary>
        [Column("token")]
        public byte[] Token { get; set; }

        [Column("contact_name")]
        public string ContactName { get; set; }

        [Column("contact_email")]
        public string ContactEmail { get; set; }

        [Column("contact_phone")]
        public string ContactPhone { get; set; }

        /// <summary>
        /// Stored through the AccountStatus enum, whose members are not defined here.
        /// </summary>
        [Column("status")]
        public AccountStatus Status { get; set; }

        /// <summary>
        /// The C# name differs from its column name, default.
        /// </summary>
        [Column("default")]
        public bool IsDefault { get; set; }

        [Column("created_time")]
        public DateTime CreatedTime { get; set; }

        [Column("modified_time")]
        public DateTime ModifiedTime { get; set; }
    }
}
