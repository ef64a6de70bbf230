/*
 * Common contract for external sign-in providers: sign in or out asynchronously, then read the
 * held token.
 */
using System.Threading.Tasks;

namespace Secure.Auth.Suite.Common.Interfaces
{
    public interface IExternalAuthentication
    {
        string GetToken();
        Task<bool> SignInAsync();
        Task<bool> SignOutAsync();
    }
}
