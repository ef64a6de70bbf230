/*
 * Top-level screens, authentication view states, sign-in methods and mail kinds; GSuite, AAD and
 * OIDC share names with this program's external authentication classes.
 */
namespace Secure.Auth.Suite.Windows.ViewModel
{
    public enum ViewStates
    {
        Home,
        Accounts,
        Products,
        Registration,
        Settings
    }

    public enum AuthState
    {
        Credential,
        AuthProgress
    }

    public enum IRPAuthType
    {
        UPA,
        GSuite,
        AAD,
        OIDC,
        SCA,
        NON
    }

    public enum MailType
    {
        OpenMail,
        ReadMail,
        SendLog,
        SupportMail
    }

}
