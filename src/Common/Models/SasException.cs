/*
 * Exception type that every validation guard throws, carrying the caller's message and an optional
 * inner exception.
 */
using System;

namespace Secure.Auth.Suite.Common.Models
{
    public class SasException : Exception
    {
        public SasException(string message) : base(message)
        {
        }

        public SasException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
