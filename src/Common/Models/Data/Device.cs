/*
 * Entity for the devices table. Its integer Id is the key, and DeviceId is a separate text
 * identifier.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Secure.Auth.Suite.Common.Models.Data
{
    [Table("devices")]
    public class Device
    {
        [Column("id"), System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [Column("device_id")]
        public string DeviceId { get; set; }

        [Column("device_name")]
        public string DeviceName { get; set; }

        /// <summary>
        /// An integer reference, unlike Account.UserId, which is text.
        /// </summary>
        [Column("user_id")]
        public int UserId { get; set; }

        /// <summary>
        /// The C# name is Product while the column is product_id. The value is held as the Product
        /// enum.
        /// </summary>
        [Column("product_id")]
        public Product Product { get; set; }

        [Column("token")]
        public byte[] Token { get; set; }

        [Column("status")]
        public DeviceStatus Status { get; set; }

        [Column("created_time")]
        public DateTime CreatedTime { get; set; }

        [Column("modified_time")]
        public DateTime ModifiedTime { get; set; }
    }
}
