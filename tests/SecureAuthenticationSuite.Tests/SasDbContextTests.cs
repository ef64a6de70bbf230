/*
 * Points the per-user data folder at a fresh temporary directory and lets SasDbContext.Init create
 * the database file there. One row is then written to each table through one context and read back
 * through a second. Rows are saved in stages because each later row needs the generated Id of an
 * earlier one. The finally block restores the environment variable and deletes the folder whatever
 * the outcome.
 */
using System;
using System.IO;
using System.Linq;
using IRP.Common.Enumerator;
using Secure.Auth.Suite.Common.Models.Data;
using Xunit;

namespace Secure.Auth.Suite.Tests
{
    public class SasDbContextTests
    {
        [Fact]
        public void LocalStore_InitCreatesDatabase_AndAnAccountsRowsReadBack()
        {
            // LocalApplicationData follows XDG_DATA_HOME on Linux, where that folder exists.
            var dataHome = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // This is set before the first context is created, so the file checked below lies
            // under the temporary folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            try
            {
                // Init runs on its own context, which is disposed before the file check.
                using (var dbCtx = new SasDbContext(false))
                    dbCtx.Init();
                Assert.True(File.Exists(Path.Combine(dataHome, "Lormetia Communications", "Secure Authentication Suite", "secure_auth_suite.db")));

                var now = DateTime.UtcNow;
                using (var dbCtx = new SasDbContext(true))
                {
                    var account = new Account { UserId = "alice@example.com", Name = "Alice", Token = new byte[0], Status = AccountStatus.ACTIVE, IsDefault = true, CreatedTime = now };
                    dbCtx.Accounts.Add(account);
                    // Saving here assigns account.Id, which the device and profile rows refer to;
                    // without this save they would hold the default key.
                    dbCtx.SaveChanges();

                    var device = new Device { UserId = account.Id, DeviceId = "uuid-1", Product = Product.STRONG_DEVICE_AUTHENTICATION, Status = DeviceStatus.READY, Token = new byte[0] };
                    dbCtx.Devices.Add(device);
                    dbCtx.Profiles.Add(new Profile { UserId = account.Id, ProfileName = "Device Authentication", CertificateType = CertificateType.DEV_AUTH, RenewalThreshold = 30 });
                    // Saving again sets device.Id before the certificate and attribute rows
                    // reference it.
                    dbCtx.SaveChanges();

                    var certificate = new Certificate { DeviceId = device.Id, SerialNumber = "01AB", Content = new byte[] { 1, 2, 3 }, Status = CertificateStatus.VALID, ValidTo = now.AddDays(30) };
                    dbCtx.Certificates.Add(certificate);
                    dbCtx.Attributes.Add(new Secure.Auth.Suite.Common.Models.Data.Attribute { DeviceId = device.Id, Name = "Model Name", Value = "Latitude" });
                    // The certificate must be saved before the notification can take its Id.
                    dbCtx.SaveChanges();
                    dbCtx.Notifications.Add(new Notification { CertificateId = certificate.Id, UserId = account.Id, Message = "Expiring today", TriggerTime = 1700000000000 });
                    dbCtx.SaveChanges();
                }

                // A new context has no tracked entities from the first one, so these reads come
                // from the database file.
                using (var dbCtx = new SasDbContext(true))
                {
                    var account = dbCtx.Accounts.Single(x => x.UserId == "alice@example.com");
                    var device = dbCtx.Devices.Single(x => x.UserId == account.Id && x.Product == Product.STRONG_DEVICE_AUTHENTICATION);
                    Assert.Equal(DeviceStatus.READY, device.Status);
                    Assert.Equal(CertificateType.DEV_AUTH, dbCtx.Profiles.Single(x => x.UserId == account.Id).CertificateType);
                    var certificate = dbCtx.Certificates.Single(x => x.DeviceId == device.Id);
                    Assert.Equal(new byte[] { 1, 2, 3 }, certificate.Content);
                    Assert.Equal("Latitude", dbCtx.Attributes.Single(x => x.DeviceId == device.Id).Value);
                    Assert.Equal(1700000000000, dbCtx.Notifications.Single(x => x.CertificateId == certificate.Id).TriggerTime);
                }
            }
            finally
            {
                // Passing null removes the variable for the rest of the process.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                Directory.Delete(dataHome, true);
            }
        }
    }
}
