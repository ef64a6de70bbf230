/*
 * Extends the shared Account type with client-side fields: a passphrase, a selection flag, an
 * error status, and product and profile lists that start empty.
 */
using System.Collections.Generic;
using Secure.Auth.Suite.Common.Models.Data;

namespace Secure.Auth.Suite.Windows.Models
{
    public class AccountModel : Account
    {
        public string Passphrase;
        public bool IsSelected;
        public AccountErrorStatus ErrorStatus;
        public List<ProductModel> SupportedProducts = new List<ProductModel>();
        public List<Profile> Profiles = new List<Profile>();
    }
}
