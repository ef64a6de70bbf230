/*
 * Exception helpers that treat IrpException specially, for logging and for choosing user-facing
 * text.
 */
using log4net;
using System;
using IRP.Common.CustomException;
using System.Net.Sockets;

namespace Secure.Auth.Suite.Windows.Utilities
{
    public static class Extensions
    {
        public static void PrintIrpFailureInfo(this Exception e, ILog log)
        {
            // Logs only when an IrpException carries an original message.
            if (e is IrpException ie && ie.OriginalMessage != null)
            {
                log.Error(ie.OriginalMessage);
            }
        }

        /// <summary>
        /// Any other exception type yields altMsg instead of its own message.
        /// </summary>
        public static string GetMsg(this Exception e, string altMsg)
        {
            if (!(e is IrpException))
            {
                return altMsg;
            }
            return e.Message;
        }
    }
}
