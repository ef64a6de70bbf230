// Stand-in for the IRP client library's exceptions (see README.md).
using System;

namespace IRP.Common.CustomException
{
    /// <summary>
    /// A failure the server reported; OriginalMessage keeps the server's own text.
    /// </summary>
    public class IrpException : Exception
    {
        public string OriginalMessage { get; }

        public IrpException(string message) : base(message)
        {
            OriginalMessage = message;
        }
    }

    public class ObjectNotFoundException : IrpException
    {
        public ObjectNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace IRP.Common.Interface
{
    public interface ITrustValidation
    {
        bool ValidateTrust(System.Security.Cryptography.X509Certificates.X509Certificate2 cert);
    }
}
