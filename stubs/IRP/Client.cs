// Stand-in for the IRP client library's Client (see README.md). Every call is answered in-process
// by the stand-in server of Server.cs.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IRP.Common;
using IRP.Common.CustomException;
using IRP.Common.Enumerator;
using IRP.Common.Interface;

namespace IRP
{
    public class Client
    {
        private readonly List<IPEndPoint> _endpoints;
        private string _userId;

        public IPEndPoint ConnectedEndPoint { get; private set; }

        public ServerCapabilities Capabilities { get; private set; }

        /// <summary>
        /// The server runs in-process, so there is no server certificate for trust to validate.
        /// </summary>
        public Client(List<IPEndPoint> endpoints, ITrustValidation trust)
        {
            _endpoints = endpoints;
        }

        /// <summary>
        /// The endpoints that server.json lists for the domain; empty for an unknown domain or
        /// when no server is set up.
        /// </summary>
        public static List<IPEndPoint> FindService(string domain, Protocol protocol)
        {
            var config = Server.LoadConfig();
            var hostPorts = config?.Domains.FirstOrDefault(d => string.Equals(d.Key, domain, StringComparison.OrdinalIgnoreCase)).Value;
            return Server.Resolve(hostPorts ?? new List<string>());
        }

        /// <summary>
        /// Connects to the first given endpoint that the server serves; ConnectedEndPoint stays
        /// null when there is none.
        /// </summary>
        public void TryConnect()
        {
            var config = Server.LoadConfig();
            if (config == null)
                return;

            var served = Server.Resolve(config.Domains.Values.SelectMany(x => x));
            ConnectedEndPoint = _endpoints.FirstOrDefault(e => served.Contains(e));
            if (ConnectedEndPoint != null)
                Capabilities = config.Capabilities;
        }

        /// <summary>
        /// The authority travels Base64 encoded, as the client library hands it on.
        /// </summary>
        public (string authority, string clientId) GetOidcParameters()
        {
            var oidc = RequireConnection().Oidc;
            return (Convert.ToBase64String(Encoding.UTF8.GetBytes(oidc.Authority ?? string.Empty)), oidc.ClientId);
        }

        /// <summary>
        /// Signs in with a client certificate that the server's CA issued to an ACTIVE node, or
        /// with a user's passphrase; on an OIDC server an unexpired ID token naming the user counts
        /// as the passphrase.
        /// </summary>
        public void Connect(Credential credential)
        {
            _userId = null;
            var config = RequireConnection();

            if (credential.ClientCert != null)
            {
                _userId = AuthenticateNode(credential.ClientCert.XCert ?? X509CertificateLoader.LoadCertificate(credential.ClientCert.RawContent));
                return;
            }

            if (string.IsNullOrEmpty(credential.Passphrase))
                throw new AuthenticationException("A passphrase is required.");

            var user = config.Users.FirstOrDefault(u => string.Equals(u.Id, credential.EntityId, StringComparison.OrdinalIgnoreCase))
                       ?? throw new InvalidCredentialException("Unknown user.");

            var accepted = user.Passphrase == credential.Passphrase ||
                           (config.Capabilities.HasFlag(ServerCapabilities.OIDC) && TokenNamesUser(credential.Passphrase, user));
            if (!accepted)
                throw new AuthenticationException("Invalid credential.");

            _userId = user.Id;
        }

        public bool IsAuthenticated()
        {
            return _userId != null;
        }

        public User GetUser(string userId, bool logCsrResponse)
        {
            return RequireAuthentication().Users.FirstOrDefault(u => string.Equals(u.Id, userId, StringComparison.OrdinalIgnoreCase))
                   ?? throw new ObjectNotFoundException($"User {userId} not found.");
        }

        public Hierarchy GetHierarchy(string hierarchyName, bool logCsrResponse)
        {
            return RequireAuthentication().Hierarchy;
        }

        public List<Profile> GetProfile(ProfileType profileType)
        {
            return RequireAuthentication().Profiles;
        }

        /// <summary>
        /// The licence part of the server is a licence server, and this stand-in always refuses:
        /// it grants no licence token.
        /// </summary>
        public EntityCapability GetEntityCapability(EntityCapabilities capability, string userId, EntityType entityType,
            bool refresh, bool logCsrResponse)
        {
            RequireAuthentication();
            return new EntityCapability { Token = string.Empty };
        }

        /// <summary>
        /// Stores the node PENDING, or APPROVED where server.json approves new nodes at once.
        /// </summary>
        public void RegisterNode(Node node, bool logCsrResponse)
        {
            var config = RequireAuthentication();
            Server.WithNodes(nodes =>
            {
                if (nodes.Any(n => n.Id == node.Id))
                    throw new IrpException($"Node {node.Id} is already registered.");

                nodes.Add(new ServerNode
                {
                    Id = node.Id,
                    Name = node.Name,
                    MacId = node.MacId,
                    SerialNumber = node.SerialNumber,
                    Attributes = node.Attributes,
                    Status = config.AutoApprove ? NodeStatus.APPROVED : NodeStatus.PENDING,
                    Owner = _userId
                });
                return true;
            });
        }

        /// <summary>
        /// Replaces the node's name, MAC, serial number and attributes; its status stays.
        /// </summary>
        public void UpdateNode(Node node, bool logCsrResponse)
        {
            RequireAuthentication();
            Server.WithNodes(nodes =>
            {
                var stored = Find(nodes, node.Id);
                stored.Name = node.Name;
                stored.MacId = node.MacId;
                stored.SerialNumber = node.SerialNumber;
                stored.Attributes = node.Attributes;
                return true;
            });
        }

        public Node GetNode(string nodeId, bool logCsrResponse)
        {
            RequireAuthentication();
            return Server.WithNodes(nodes => Find(nodes, nodeId));
        }

        /// <summary>
        /// Signs the PEM request in csrBinary with the stand-in's CA, keeping its subject and
        /// extensions, and sets the node ACTIVE. The node must be APPROVED or ACTIVE.
        /// </summary>
        public Certificate RequestNewCertificate(byte[] csrBinary, string uuid, string profileName,
            CertificateType? certificateType, int? clientCertificateExpirationDays, bool logCsrResponse)
        {
            var config = RequireAuthentication();
            var profile = config.Profiles.FirstOrDefault(p => p.ProfileName == profileName)
                          ?? throw new ObjectNotFoundException($"Profile {profileName} not found.");

            return Server.WithNodes(nodes =>
            {
                var node = Find(nodes, uuid);
                if (node.Status != NodeStatus.APPROVED && node.Status != NodeStatus.ACTIVE)
                    throw new IrpException($"Node {uuid} is {node.Status} and cannot be issued a certificate.");

                var request = CertificateRequest.LoadSigningRequestPem(Encoding.UTF8.GetString(csrBinary),
                    HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);

                using (var ca = Server.LoadCa(true))
                {
                    request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));

                    var validity = TimeSpan.FromDays(clientCertificateExpirationDays ?? profile.Validity.TotalDays);
                    var notAfter = DateTimeOffset.UtcNow.Add(validity) < ca.NotAfter ? DateTimeOffset.UtcNow.Add(validity) : ca.NotAfter;
                    var serialNumber = RandomNumberGenerator.GetBytes(16);
                    serialNumber[0] &= 0x7F;

                    using (var issued = request.Create(ca, DateTimeOffset.UtcNow.AddMinutes(-5), notAfter, serialNumber))
                    {
                        node.Status = NodeStatus.ACTIVE;
                        node.CertificateSerial = issued.SerialNumber;

                        return new Certificate
                        {
                            CertificateName = issued.GetNameInfo(X509NameType.SimpleName, false),
                            RawContent = issued.RawData,
                            XCert = X509CertificateLoader.LoadCertificate(issued.RawData)
                        };
                    }
                }
            });
        }

        #region private methods
        private ServerConfig RequireConnection()
        {
            return ConnectedEndPoint == null ? throw new IrpException("Not connected to the IRP service.") : Server.LoadConfig();
        }

        private ServerConfig RequireAuthentication()
        {
            return IsAuthenticated() ? RequireConnection() : throw new IrpException("Not authenticated.");
        }

        private static ServerNode Find(List<ServerNode> nodes, string nodeId)
        {
            return nodes.FirstOrDefault(n => n.Id == nodeId) ?? throw new ObjectNotFoundException($"Node {nodeId} not found.");
        }

        /// <summary>
        /// The owner of the ACTIVE node whose certificate, issued by the stand-in's CA, this is.
        /// </summary>
        private static string AuthenticateNode(X509Certificate2 certificate)
        {
            using (var ca = Server.LoadCa(false))
            using (var chain = new X509Chain())
            {
                ServerNode node = null;
                if (ca != null)
                {
                    chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                    chain.ChainPolicy.CustomTrustStore.Add(ca);
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    if (chain.Build(certificate))
                        node = Server.WithNodes(nodes => nodes.FirstOrDefault(n =>
                            n.CertificateSerial == certificate.SerialNumber && n.Status == NodeStatus.ACTIVE));
                }

                return node?.Owner ?? throw new AuthenticationException("The client certificate is not accepted.");
            }
        }

        /// <summary>
        /// An unexpired JWT with a claim (email, upn, preferred_username or sub) that names the user.
        /// </summary>
        private static bool TokenNamesUser(string token, ServerUser user)
        {
            var handler = new JwtSecurityTokenHandler();
            if (!handler.CanReadToken(token))
                return false;

            var jwt = handler.ReadJwtToken(token);
            var names = new[] { user.Id, user.EmailAddress, user.Upn };
            return jwt.ValidTo > DateTime.UtcNow && jwt.Claims
                .Where(c => c.Type == "email" || c.Type == "upn" || c.Type == "preferred_username" || c.Type == "sub")
                .Any(c => names.Contains(c.Value, StringComparer.OrdinalIgnoreCase));
        }
        #endregion
    }
}
