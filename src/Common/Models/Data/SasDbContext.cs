using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Secure.Auth.Suite.Common.Utils;

namespace Secure.Auth.Suite.Common.Models.Data
{
    /// <summary>
    /// The local SQLite store, kept in the user's local application data folder. A context made
    /// with existing false may create the database file; Init() then creates it and its tables.
    /// </summary>
    public class SasDbContext : DbContext
    {
        private readonly bool _existing;

        public DbSet<Account> Accounts { get; set; }
        public DbSet<Device> Devices { get; set; }
        public DbSet<Profile> Profiles { get; set; }
        public DbSet<Certificate> Certificates { get; set; }
        public DbSet<Attribute> Attributes { get; set; }
        public DbSet<Notification> Notifications { get; set; }

        /// <param name="existing">True opens the database that Init() created; false may create it.</param>
        public SasDbContext(bool existing)
        {
            _existing = existing;
        }

        private static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Lormetia Communications", "Secure Authentication Suite");

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            var connection = new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(DataFolder, Constants.DB_NAME),
                Mode = _existing ? SqliteOpenMode.ReadWrite : SqliteOpenMode.ReadWriteCreate
            };
            optionsBuilder.UseSqlite(connection.ToString());
        }

        public void Init()
        {
            Directory.CreateDirectory(DataFolder);
            Database.EnsureCreated();
        }
    }
}
