/*
 * Entity for the attributes table, holding a name and value pair linked to a device row through
 * DeviceId.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Secure.Auth.Suite.Common.Models.Data
{
    [Table("attributes")]
    public class Attribute
    {
        [Column("id"), System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [Column("device_id")]
        public int DeviceId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("value")]
        public string Value { get; set; }

        [Column("created_time")]
        public DateTime CreatedTime { get; set; }

        [Column("modified_time")]
        public DateTime ModifiedTime { get; set; }
    }
}
