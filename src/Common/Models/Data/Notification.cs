/*
 * Entity for the notifications table, linking a message to a certificate and a user by their
 * integer ids.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Secure.Auth.Suite.Common.Models.Data
{
    [Table("notifications")]
    public class Notification
    {
        [Column("id"), System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [Column("certificate_id")]
        public int CertificateId { get; set; }

        [Column("user_id")]
        public int UserId { get; set; }

        [Column("message")]
        public string Message { get; set; }

        /// <summary>
        /// Held as a long, unlike the DateTime created and modified columns.
        /// </summary>
        [Column("trigger_time")]
        public long TriggerTime { get; set; }

        [Column("created_time")]
        public DateTime CreatedTime { get; set; }

        [Column("modified_time")]
        public DateTime ModifiedTime { get; set; }
    }
}
