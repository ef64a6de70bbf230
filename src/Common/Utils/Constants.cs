/*
 * Holds the database file name as an assembly-internal compile-time constant.
 */
namespace Secure.Auth.Suite.Common.Utils
{
    internal static class Constants
    {
        internal const string DB_NAME = "secure_auth_suite.db";
    }
}
