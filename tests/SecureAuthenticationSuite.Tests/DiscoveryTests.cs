/*
 * Checks two helpers used for discovery and registration errors. ThrowIfNullOrEmpty turns an empty
 * endpoint list into a SasException carrying the given text. GetMsg shows an IrpException's own
 * message but replaces any other exception's message with the fallback text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using IRP.Common.CustomException;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Models;
using Secure.Auth.Suite.Windows.Utilities;
using Xunit;

namespace Secure.Auth.Suite.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void DiscoveryFailure_EmptyServiceRecordThrows_AndOnlyServerMessagesAreShown()
        {
            var error = Assert.Throws<SasException>(() => new List<IPEndPoint>().ThrowIfNullOrEmpty("Unable to find IRP record found"));
            Assert.Equal("Unable to find IRP record found", error.Message);

            Assert.Equal("Node 42 is PENDING.", new IrpException("Node 42 is PENDING.").GetMsg("Registration failed"));
            Assert.Equal("Registration failed", new InvalidOperationException("internal detail").GetMsg("Registration failed"));
        }
    }
}
