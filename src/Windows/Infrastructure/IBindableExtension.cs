/*
 * Lets a bindable extension reload its state, optionally from a given model.
 */
namespace Secure.Auth.Suite.Windows.Infrastructure
{
    internal interface IBindableExtension
    {
        void Reload(BindableObject model = null);
    }
}
