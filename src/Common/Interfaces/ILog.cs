/*
 * Logging contract with four levels: Debug, Information, Warning and Error. Each level takes a
 * message with an optional title, and only Warning and Error also accept an exception.
 */
using System;

namespace Secure.Auth.Suite.Common.Interfaces
{
    public interface ILog
    {
        void Debug(string log);
        void Debug(string title, string log);
        void Information(string log);
        void Information(string title, string log);
        void Warning(string log);
        void Warning(string log, Exception ex);
        void Warning(string title, string log);
        void Warning(string title, string log, Exception ex);
        void Error(string log);
        void Error(string log, Exception ex);
        void Error(string title, string log);
        void Error(string title, string log, Exception ex);
    }
}
