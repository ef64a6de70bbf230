/*
 * Backs the accounts list screen: it receives the account collection from the parent and shows
 * every account except the switch-account entry. It opens a chosen account's products and starts
 * sign-in to add an account. It registers itself as the sign-in callback, so a completed sign-in
 * opens the new account and a cancel reloads this screen with the unfiltered collection.
 */
using log4net;
using Secure.Auth.Suite.Windows.Infrastructure;
using Secure.Auth.Suite.Windows.Models;
using Secure.Auth.Suite.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace Secure.Auth.Suite.Windows.ViewModel
{
    class AccountsViewModel : BindableObject, ISharedService
    {
        private ObservableCollection<AccountModel> _accounts;
        private ICollectionView _accountsView;

        private readonly ISharedAction _parentAction;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties

        public ICollectionView AccountsView
        {
            get => _accountsView;
            set
            {
                _accountsView = value;
                OnPropertyChanged(nameof(AccountsView));
            }
        }

        public ObservableCollection<AccountModel> Accounts
        {
            get => _accounts;
            set
            {
                _accounts = value;
                OnPropertyChanged(nameof(Accounts));
            }
        }

        public RelayCommand<AccountModel> PrimaryCommand => new RelayCommand<AccountModel>((AccountModel account) =>
        {
            _parentAction.Navigate(ViewStates.Products, account);
        });

        public RelayCommand SecondaryCommand => new RelayCommand(() =>
        {
            // Passes this view model as the callback target for the sign-in flow.
            _parentAction.OpenAuthModel(this, true);
        });

        #endregion


        public AccountsViewModel(ISharedAction parentAction, object model)
        {
            _parentAction = parentAction;
            // Expects model to be an ObservableCollection of AccountModel; the untouched
            // collection stays in Accounts for OnCancelled to pass back.
            this.Accounts = model as ObservableCollection<AccountModel>;

            // The view is built over a copy, so removing the entry here leaves Accounts intact;
            // later changes to Accounts are not reflected in the view.
            ObservableCollection<AccountModel> accounts = new ObservableCollection<AccountModel>(Accounts.ToList());
            // Only the first entry named like the switch-account resource is removed; for example,
            // five accounts with one such entry log a total of four.
            var switchAccount = accounts?.Where(x => x.Name == Resources.SWITCHACCOUNT).FirstOrDefault();

            if (switchAccount != null)
                accounts.Remove(switchAccount);

            this.AccountsView = CollectionViewSource.GetDefaultView(accounts);
            log.Info($"Total accounts : {accounts.Count}");
        }

        #region ISharedService

        /// <summary>
        /// The account added through SecondaryCommand opens on its products.
        /// </summary>
        public void OnAuthenticationCompleted(AccountModel account)
        {
            _parentAction.Navigate(ViewStates.Products, account);
        }

        /// <summary>
        /// Cancelling sign-in returns to the accounts screen.
        /// </summary>
        public void OnCancelled()
        {
            _parentAction.Navigate(ViewStates.Accounts, Accounts);
        }

        public void OnError(Exception exception)
        {
        }
        #endregion
    }
}
