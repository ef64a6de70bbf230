// Stand-in for the IRP server (see README.md): it plays the server in-process from the folder that
// the environment variable IRP_SERVER_DIR names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using IRP.Common;
using IRP.Common.Enumerator;

namespace IRP
{
    /// <summary>
    /// server.json as the administrator writes it.
    /// </summary>
    internal class ServerConfig
    {
        public Dictionary<string, List<string>> Domains { get; set; } = new Dictionary<string, List<string>>();
        public ServerCapabilities Capabilities { get; set; }
        public OidcSettings Oidc { get; set; } = new OidcSettings();
        public Hierarchy Hierarchy { get; set; } = new Hierarchy();
        public List<ServerUser> Users { get; set; } = new List<ServerUser>();
        public List<Profile> Profiles { get; set; } = new List<Profile>();
        public bool AutoApprove { get; set; }
    }

    internal class OidcSettings
    {
        public string Authority { get; set; }
        public string ClientId { get; set; }
    }

    internal class ServerUser : User
    {
        public string Passphrase { get; set; }
    }

    /// <summary>
    /// A registered node as nodes.json keeps it: its owner and the serial number of the last
    /// certificate issued to it.
    /// </summary>
    internal class ServerNode : Node
    {
        public string Owner { get; set; }
        public string CertificateSerial { get; set; }
    }

    internal static class Server
    {
        private const string CONFIG_FILE = "server.json";
        private const string NODES_FILE = "nodes.json";
        private const string CA_KEY_FILE = "ca.pfx";
        private const string CA_CERT_FILE = "ca.cer";

        private static readonly object _lock = new object();

        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private static string Folder => Environment.GetEnvironmentVariable("IRP_SERVER_DIR");

        /// <summary>
        /// Null when IRP_SERVER_DIR is unset or holds no server.json.
        /// </summary>
        internal static ServerConfig LoadConfig()
        {
            if (string.IsNullOrEmpty(Folder) || !File.Exists(Path.Combine(Folder, CONFIG_FILE)))
                return null;

            return JsonSerializer.Deserialize<ServerConfig>(File.ReadAllText(Path.Combine(Folder, CONFIG_FILE)), _json);
        }

        /// <summary>
        /// Resolves "host:port" entries with DNS, one endpoint for each address of the host.
        /// </summary>
        internal static List<IPEndPoint> Resolve(IEnumerable<string> hostPorts)
        {
            var endpoints = new List<IPEndPoint>();
            foreach (var hostPort in hostPorts)
            {
                var separator = hostPort.LastIndexOf(':');
                var port = int.Parse(hostPort.Substring(separator + 1));
                endpoints.AddRange(Dns.GetHostAddresses(hostPort.Substring(0, separator)).Select(a => new IPEndPoint(a, port)));
            }

            return endpoints;
        }

        /// <summary>
        /// Runs change on the stored nodes under a lock and writes them back afterwards.
        /// </summary>
        internal static T WithNodes<T>(Func<List<ServerNode>, T> change)
        {
            lock (_lock)
            {
                var path = Path.Combine(Folder, NODES_FILE);
                var nodes = File.Exists(path)
                    ? JsonSerializer.Deserialize<List<ServerNode>>(File.ReadAllText(path), _json)
                    : new List<ServerNode>();
                var result = change(nodes);
                File.WriteAllText(path, JsonSerializer.Serialize(nodes, _json));
                return result;
            }
        }

        /// <summary>
        /// The stand-in's own CA, made on first use. Its public certificate is written beside the
        /// key as ca.cer, so that it can be trusted on the client machine.
        /// </summary>
        internal static X509Certificate2 LoadCa(bool create)
        {
            lock (_lock)
            {
                var keyPath = Path.Combine(Folder, CA_KEY_FILE);
                if (File.Exists(keyPath))
                    return X509CertificateLoader.LoadPkcs12FromFile(keyPath, string.Empty, X509KeyStorageFlags.Exportable);

                if (!create)
                    return null;

                using (var key = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=IRP Stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                    request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                    request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

                    var ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
                    File.WriteAllBytes(keyPath, ca.Export(X509ContentType.Pfx, string.Empty));
                    File.WriteAllBytes(Path.Combine(Folder, CA_CERT_FILE), ca.Export(X509ContentType.Cert));
                    return X509CertificateLoader.LoadPkcs12FromFile(keyPath, string.Empty, X509KeyStorageFlags.Exportable);
                }
            }
        }
    }
}
