/*
 * Exposes an account's products for binding and starts registration for a chosen product. The
 * constructor casts the passed model to an account and copies its products into a new observable
 * collection only when that cast succeeds. The InitiateAuth command matches the chosen product to
 * the owner's list by type and navigates to the registration view, passing that product's device.
 */
using Secure.Auth.Suite.Windows.Infrastructure;
using Secure.Auth.Suite.Windows.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace Secure.Auth.Suite.Windows.ViewModel
{
    public class ProductsViewModel : BindableObject
    {
        private ObservableCollection<ProductModel> _supportedProducts;
        public ObservableCollection<ProductModel> SupportedProducts
        {
            get { return _supportedProducts; }
            set
            {
                _supportedProducts = value;
                OnPropertyChanged(nameof(SupportedProducts));
            }
        }

        private AccountModel _owner;
        public AccountModel Owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                OnPropertyChanged(nameof(Owner));
            }
        }

        public RelayCommand<ProductModel> InitiateAuth
        {
            get
            {
                // A new command object is built on each read of this property.
                return new RelayCommand<ProductModel>(prod =>
                {
                    // Products are matched by Type, not by reference, so the first owner product
                    // with the same type supplies the device.
                    var product = Owner.SupportedProducts.Where(x => x.Type == prod.Type).FirstOrDefault();
                    var device = product.Device;
                    _parentAction.Navigate(ViewStates.Registration, device);
                });
            }
        }

        private ISharedAction _parentAction;

        public ProductsViewModel(ISharedAction parentAction, object model)
        {
            _parentAction = parentAction;
            // "as" gives null for a null model or any other type, which skips the copy below and
            // leaves SupportedProducts null.
            Owner = model as AccountModel;
            if (Owner != null)
            {
                SupportedProducts = new ObservableCollection<ProductModel>();
                // The items go into a separate collection, so later adds or removes on the owner's
                // list do not appear here.
                Owner.SupportedProducts.ToList().ForEach(x => SupportedProducts.Add(x));
            }
        }
    }
}
