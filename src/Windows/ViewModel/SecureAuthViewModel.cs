/*
 * Drives sign-in and local account storage for a WPF window. On construction it prepares the local
 * database and loads saved accounts, then either shows the newest account's products or opens the
 * sign-in form. Authenticate runs on a background task: it finds the IRP service for the domain,
 * connects, picks an auth type from the server's capabilities, fills the credential from a stored
 * certificate or token, and then connects directly or through an OIDC sign-in. After a successful
 * sign-in it can copy the user, products and profiles into the database. The steps share
 * _selectedAccount, IRPCredential, AuthType and _irpClient, and bound properties are changed
 * through the captured dispatcher.
 */
using IRP;
using log4net;
using Newtonsoft.Json.Linq;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Interfaces;
using Secure.Auth.Suite.Common.Models.Data;
using Secure.Auth.Suite.Windows.Authentication;
using Secure.Auth.Suite.Windows.Infrastructure;
using Secure.Auth.Suite.Windows.Models;
using Secure.Auth.Suite.Windows.Properties;
using Secure.Auth.Suite.Windows.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Documents;
using System.Windows.Threading;
using ILog = log4net.ILog;

namespace Secure.Auth.Suite.Windows.ViewModel
{
    /// <summary>
    /// Child view models built in Navigate receive this instance and call back through
    /// ISharedService, so this class acts as both the shell view model and the service the children
    /// report to.
    /// </summary>
    public class SecureAuthViewModel : BindableObject, ISharedAction, ISharedService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Label of the secondary button; SecondaryCommand compares it with Resources.RESET and
        /// Resources.CANCEL to decide between clearing the form and cancelling, and OpenAuthModel
        /// picks which one it shows.
        /// </summary>
        private string _reset = Resources.RESET;
        private bool _showPassphrase;
        private bool _openAuth;
        private bool _showHomeScreen;
        private bool _isViewBusy;
        /// <summary>
        /// Set to true after an AuthenticationException and back to false after an
        /// InvalidCredentialException; while true, LoadUserCertificate skips the stored certificate
        /// and uses the stored token instead.
        /// </summary>
        private bool _forceIgnoreSCA;
        private string _userId = string.Empty;
        private string _domain = string.Empty;
        private string _passphrase = string.Empty;
        private string _error = string.Empty;
        /// <summary>
        /// The child view model currently shown; Navigate replaces it with a new instance on each
        /// view change.
        /// </summary>
        private BindableObject _vm;
        /// <summary>
        /// Several methods write this field directly, bypassing the SelectedAccount setter, so they
        /// raise no change notification and do not trigger OnAccountsChanged; Authenticate and
        /// SyncUser each replace it with a new AccountModel.
        /// </summary>
        private AccountModel _selectedAccount;
        private ViewStates _currentState;
        private AuthState _authState;

        /// <summary>
        /// Created by ConnectToIRPService and then used by IRPAuthentication, the sync methods and
        /// GetIrpClient; it stays null until the first connection attempt.
        /// </summary>
        private IRP.Client _irpClient;
        private List<IPEndPoint> _serviceRecord;
        /// <summary>
        /// Capability flags reported by the connected server; ConnectToIRPService and
        /// LoadIRPCredential both derive AuthType from them.
        /// </summary>
        private IRP.Common.Enumerator.ServerCapabilities _capabilities;
        private IExternalAuthentication _externalAuthentication;

        private IRPAuthType _authType;
        private IRP.Common.Credential _irpCredential;

        /// <summary>
        /// Captured when the object is created, so it is the dispatcher of the constructing thread;
        /// background work posts bound-property changes through it.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// The object that opened the sign-in form, set in OpenAuthModel; it is told about
        /// completion or cancellation.
        /// </summary>
        private ISharedService _service;

        /// <summary>
        /// OIDC authority and client id, filled only when the server has the OIDC capability;
        /// ProcessExternalAuthentication passes them to the external sign-in.
        /// </summary>
        private string _authority = string.Empty;
        private string _clientId = string.Empty;

        /// <summary>
        /// The constructor adds a placeholder entry named Resources.SWITCHACCOUNT first, so a count
        /// above one means at least one real account is loaded.
        /// </summary>
        public ObservableCollection<AccountModel> Accounts { get; set; }

        public IRPAuthType AuthType
        {
            get { return _authType; }
            set
            {
                _authType = value;
                OnPropertyChanged(nameof(AuthType));
            }
        }

        public IRP.Common.Credential IRPCredential
        {
            get { return _irpCredential; }
            set
            {
                _irpCredential = value;
                OnPropertyChanged(nameof(IRPCredential));
            }
        }
        
        public BindableObject ViewModel
        {
            get { return _vm; }
            set
            {
                _vm = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public string Reset
        {
            get { return _reset; }
            set
            {
                _reset = value;
                OnPropertyChanged(nameof(Reset));
            }
        }

        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                // Domain is raised as well because its getter falls back to the text after the '@'
                // in the user id.
                OnPropertyChanged(nameof(Domain));
                OnPropertyChanged(nameof(UserId));
            }
        }

        public string Domain
        {
            get
            {
                if (_domain.IsNullOrEmpty() && _userId.Contains("@"))
                {
                    return UserId.Split("@")[1];
                }

                return _domain;
            }
            set
            {
                _domain = value;
                OnPropertyChanged(nameof(Domain));
            }
        }

        public string Passphrase
        {
            get { return _passphrase; }
            set
            {
                _passphrase = value;
                OnPropertyChanged(nameof(Passphrase));
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public bool ShowPassphrase
        {
            get { return _showPassphrase; }
            set
            {
                _showPassphrase = value;
                OnPropertyChanged(nameof(ShowPassphrase));
            }
        }

        public bool OpenAuth
        {
            get { return _openAuth; }
            set
            {
                _openAuth = value;
                OnPropertyChanged(nameof(OpenAuth));
            }
        }

        public bool ShowHomeScreen
        {
            get { return _showHomeScreen; }
            set
            {
                _showHomeScreen = value;
                OnPropertyChanged(nameof(ShowHomeScreen));
            }
        }

        public bool IsViewBusy
        {
            get { return _isViewBusy; }
            set
            {
                _isViewBusy = value;
                OnPropertyChanged(nameof(IsViewBusy));
            }
        }

        public AccountModel SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                _selectedAccount = value;
                OnPropertyChanged(nameof(SelectedAccount));
                // Selecting the placeholder entry opens the accounts view through
                // OnAccountsChanged.
                OnAccountsChanged();
            }
        }

        public ViewStates CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                OnPropertyChanged(nameof(CurrentState));
            }
        }

        public AuthState AuthState
        {
            get { return _authState; }
            set
            {
                _authState = value;
                OnPropertyChanged(nameof(AuthState));
            }
        }

        public List<IPEndPoint> ServiceRecord
        {
            get { return _serviceRecord; }
            set
            {
                _serviceRecord = value;
                OnPropertyChanged(nameof(ServiceRecord));
            }
        }


        /// <summary>
        /// Supplies the device id and name that UpdateProduct writes when it inserts a new device
        /// row.
        /// </summary>
        private DeviceAttribute DeviceAttributes { get; set; }

        /// <summary>
        /// A new command object is built on every get. Begin starts a full sign-in that also syncs
        /// the account to the database, and Back returns to the products view of the selected
        /// account.
        /// </summary>
        public RelayCommand<DeviceAction> PrimaryCommand
        {
            get
            {
                return new RelayCommand<DeviceAction>(
                    param =>
                    {
                        switch (param)
                        {
                            case DeviceAction.Begin:
                                Authenticate(true);
                                break;
                            case DeviceAction.Back:
                                Navigate(ViewStates.Products, SelectedAccount);
                                break;
                            default:
                                break;
                        }
                    },
                    param =>
                    {
                        // Only Begin is constrained: it stays disabled while busy, without a user
                        // id or resolvable domain, or when the passphrase field is shown but
                        // empty. For example, "bob" with no domain set and no '@' keeps Begin
                        // disabled.
                        if (param == DeviceAction.Begin)
                        {
                            if (IsViewBusy) return false;

                            if (UserId.IsNullOrEmpty()) return false;

                            if (Domain.IsNullOrEmpty()) return false;
                            
                            if (ShowPassphrase && Passphrase.IsNullOrEmpty()) return false;
                        }

                        return true;
                    });
            }
        }

        public RelayCommand SettingsCommand
        {
            get { return new RelayCommand(() => { Navigate(ViewStates.Settings, SelectedAccount); }); }
        }

        /// <summary>
        /// Built without a can-execute check, so its actions are always enabled.
        /// </summary>
        public RelayCommand<DeviceAction> SecondaryCommand
        {
            get
            {
                return new RelayCommand<DeviceAction>(
                    param =>
                    {
                        switch (param)
                        {
                            case DeviceAction.Reset:
                                if (Reset == Resources.RESET)
                                {
                                    // The form fields are cleared on the dispatcher because they
                                    // are bound; the account field is cleared directly, so no
                                    // change notification or navigation follows.
                                    _dispatcher.Invoke(() =>
                                    {
                                        UserId = string.Empty;
                                        Domain = string.Empty;
                                        Passphrase = string.Empty;
                                        Error = string.Empty;
                                        _selectedAccount = null;
                                    });
                                }
                                else if (Reset == Resources.CANCEL)
                                {
                                    // When this instance opened the form itself, OnCancelled leads
                                    // back to the accounts view.
                                    _service.OnCancelled();
                                }
                                break;
                            case DeviceAction.Back:
                                // Back from the progress state returns the form to credential
                                // entry.
                                AuthState = AuthState.Credential;
                                break;
                            default:
                                break;
                        }
                    });
            }
        }

        /// <summary>
        /// Database set-up errors are logged and swallowed, so construction continues and
        /// LoadAccounts still runs.
        /// </summary>
        private void InitializeDbContext()
        {
            log.Info("Initializing database context...");
            using (SasDbContext dbCtx = new SasDbContext(false))
            {
                try
                {
                    log.Debug("Before initializing database context...");
                    dbCtx.Init();
                    log.Debug("After Initializing database context...");
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message ?? "");
                }
            }
        }

        /// <summary>
        /// Looks up IRP service endpoints for the current Domain over TCP and stores them in
        /// ServiceRecord. It returns false after marking the account with DiscoveryFailure and
        /// showing that status, so Authenticate must build _selectedAccount before calling it.
        /// </summary>
        private bool FindIRPServer()
        {
            try
            {
                _dispatcher.Invoke(() =>
                {
                    IsViewBusy = true;
                    Error = string.Empty;
                });

                // The previous lookup's list is emptied before being replaced with the new result.
                ServiceRecord?.Clear();
                log.Info("Finding IRP service...");
                ServiceRecord =
                    IRP.Client.FindService(Domain, IRP.Common.Enumerator.Protocol.TCP);

                // A null or empty lookup result is handled as a discovery failure through the
                // catch below.
                ServiceRecord.ThrowIfNullOrEmpty("Unable to find IRP record found");
                
                log.Info($"Found {ServiceRecord.Count} records");

                _dispatcher.Invoke(() => { IsViewBusy = false; });
                return true;
            }
            catch (Exception ex)
            {
                _selectedAccount.ErrorStatus = AccountErrorStatus.DiscoveryFailure;
                _dispatcher.Invoke(() =>
                {
                    IsViewBusy = false;
                    Error = _selectedAccount.ErrorStatus.GetEnumDescription();
                });
                log.Error("Unable to find IRP server record for " + Domain + "." + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Connects to the endpoints found by FindIRPServer, reads the server capabilities, fetches
        /// OIDC parameters when offered and sets a first AuthType. It returns false after marking
        /// the account with ConnectionFailure.
        /// </summary>
        private bool ConnectToIRPService()
        {
            try
            {
                _dispatcher.Invoke(() =>
                {
                    IsViewBusy = true;
                    Error = string.Empty;
                });

                log.Info("Connecting to IRP service...");
                _irpClient = new IRP.Client(ServiceRecord, new TrustServer());
                _irpClient.TryConnect();

                // TryConnect is followed by a check of the connected endpoint and the
                // capabilities, which sends a failed or partial connection through the catch
                // below.
                _irpClient.ConnectedEndPoint.ThrowIfNull("Unable to connect to IRP service.");

                _capabilities = _irpClient.Capabilities;
                _capabilities.ThrowIfNull("Unable to determine server capability.");

                log.Info($"Connection to IRP service successful.");

                if (_capabilities.HasFlag(IRP.Common.Enumerator.ServerCapabilities.OIDC))
                {
                    log.Info("Fetching Oidc parameters...");
                    (_authority, _clientId) = _irpClient.GetOidcParameters();
                }
                
                // Precedence is STRONGBOX, then AD, then OIDC; with none of them the current
                // AuthType is kept. For example, AD together with OIDC gives UPA even though the
                // OIDC parameters were fetched, and LoadIRPCredential may change AuthType again
                // afterwards.
                AuthType = _capabilities.HasFlag(IRP.Common.Enumerator.ServerCapabilities.STRONGBOX) ? IRPAuthType.SCA :
                           _capabilities.HasFlag(IRP.Common.Enumerator.ServerCapabilities.AD) ? IRPAuthType.UPA :
                           _capabilities.HasFlag(IRP.Common.Enumerator.ServerCapabilities.OIDC) ? IRPAuthType.OIDC :
                           AuthType;
                
                _dispatcher.Invoke(() => IsViewBusy = false);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Unable to connect to IRP service." + ex.Message);
                _selectedAccount.ErrorStatus = AccountErrorStatus.ConnectionFailure;
                _dispatcher.Invoke(() =>
                {
                    IsViewBusy = false;
                    Error = _selectedAccount.ErrorStatus.GetEnumDescription();
                });
            }

            return false;
        }

        /// <summary>
        /// Authenticate calls this on the dispatcher, and the Invoke returns at the first await, so
        /// errors raised here never reach Authenticate's handlers and are handled by the catch
        /// below. If the credential already holds a passphrase, such as a cached token, the
        /// external sign-in is skipped and only the IRP connection is made.
        /// </summary>
        private async void ProcessExternalAuthentication(bool syncAccount)
        {
            try
            {
                _dispatcher.Invoke(() =>
                {
                    IsViewBusy = true;
                });
                
                if (IRPCredential.Passphrase.IsNullOrEmpty())
                {
                    _externalAuthentication = new OIDCAuthentication(_authority, _clientId);
                    log.Info($"Start {AuthType} authentication for account {IRPCredential.EntityId}...");

                    // Sign-out runs before sign-in, and the token read after sign-in becomes the
                    // credential passphrase that IRPAuthentication sends.
                    await _externalAuthentication.SignOutAsync();
                    await _externalAuthentication.SignInAsync();
                    IRPCredential.Passphrase = _externalAuthentication.GetToken();
                    log.Info("Authentication success.");
                }

                // IRPAuthentication blocks on the network, so it runs off the UI thread. Its
                // exceptions are awaited and caught here.
                await Task.Run(() => { IRPAuthentication(syncAccount); });
            }
            catch (Exception ex)
            {
                // A failed external sign-in or IRP connect sends the form back to credential entry
                // with the credential error shown.
                _selectedAccount.ErrorStatus = AccountErrorStatus.CredentialFailure;
                _dispatcher.Invoke(() =>
                {
                    Error = _selectedAccount.ErrorStatus.GetEnumDescription();
                    AuthState = AuthState.Credential;
                });
                log.Error(
                    $"{AuthType} authentication failed. Unable to get the id token for account {IRPCredential.EntityId}. Exception: {ex.Message}");
            }

            // Runs after both the success and the failure path so the busy indicator is always
            // cleared.
            _dispatcher.Invoke(() => { IsViewBusy = false; });
        }
        
        /// <summary>
        /// Runs on a background thread and lets its exceptions propagate, so the caller's handlers
        /// report them. It connects with IRPCredential, optionally syncs the account to the
        /// database, and then records the account and reports completion.
        /// </summary>
        private void IRPAuthentication(bool syncAccount)
        {
            _dispatcher.Invoke(() => AuthState = AuthState.AuthProgress);
            log.Info($"Begin authentication. Authentication type: {AuthType}");
            _irpClient.Connect(IRPCredential);
            log.Info("User " + UserId + " successfully authenticated.");

            // Only PrimaryCommand's Begin passes true; the automatic sign-in from OpenAuthModel
            // does not sync.
            if (syncAccount)
            {
                SyncAccount(UserId, false);
            }

            _dispatcher.Invoke(() =>
            {
                // The collection is bound, so it is changed inside the dispatcher call. An account
                // is added only if no entry has the same user id; since SyncUser replaces
                // _selectedAccount, the added object is the synced model.
                var account = Accounts.Where(x => x.UserId == _selectedAccount.UserId).FirstOrDefault();
                if (account == null)
                {
                    Accounts.Add(_selectedAccount);
                }

                OpenAuth = false;
                // _service is null until OpenAuthModel has run, hence the null-conditional call.
                _service?.OnAuthenticationCompleted(_selectedAccount);
            });
        }

        /// <summary>
        /// Replaces IRPCredential with a new credential for the selected account and then either
        /// loads a usable client certificate, which switches to SCA, or chooses an auth type from
        /// the capabilities. LoadUserCertificate may also copy a stored token into the new
        /// credential's passphrase before returning.
        /// </summary>
        private void LoadIRPCredential()
        {
            _dispatcher.Invoke(() => { IsViewBusy = true; });
            IRPCredential = new IRP.Common.Credential();
            IRPCredential.EntityId = _selectedAccount?.UserId ?? string.Empty;

            var userCert = LoadUserCertificate();
            
            if (userCert == null)
            {
                _dispatcher.Invoke(() => { IsViewBusy = false; });

                // Same precedence as in ConnectToIRPService but falling back to NON. It overrides
                // any OIDC type that ValidateToken set while LoadUserCertificate read a stored
                // token.
                AuthType = _capabilities.HasFlag(IRP.Common.Enumerator.ServerCapabilities.STRONGBOX)
                    ? IRPAuthType.SCA
                    : _capabilities.HasFlag(IRP.Common.Enumerator.ServerCapabilities.AD)
                        ? IRPAuthType.UPA
                        : _capabilities.HasFlag(IRP.Common.Enumerator.ServerCapabilities.OIDC)
                            ? IRPAuthType.OIDC
                            : IRPAuthType.NON;
                
                log.Debug($"Authentication type : {AuthType}");
                
                return;
            }
            
            var certificate = new X509Certificate2();
            var status = CertificateStatus.INVALID;
            var chainStatus = new X509ChainStatus();
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.OpenExistingOnly);
                // The database copy supplies only the serial number; the Windows store copy is the
                // one checked for a private key. The final true limits the search to certificates
                // the store considers valid, and when several match, the one with the latest
                // NotAfter is taken.
                var matchingCerts = store.Certificates.Find(X509FindType.FindBySerialNumber, userCert.SerialNumber, true);
                certificate = matchingCerts.Count <= 0 ? null : matchingCerts.OfType<X509Certificate2>()?
                    .ToList()?
                    .OrderByDescending(x => x.NotAfter)
                    .First();
            }
            
            if (certificate != null)
            {
                status = certificate.ValidateComplete(ref chainStatus);

                log.Info($"Obtained certificate from windows store. {certificate?.SerialNumber} | Status : {status}");

                // All three checks must pass: a private key, local time before NotAfter, and a
                // VALID chain status. If any fails, the credential is left without a certificate
                // and AuthType keeps the value set during connection.
                if (certificate.HasPrivateKey && DateTime.Now < certificate.NotAfter && status == CertificateStatus.VALID)
                {
                    // A certificate sign-in clears the passphrase, so Authenticate later fills it
                    // from the typed Passphrase only if that is non-empty.
                    IRPCredential.Passphrase = null;
                    IRPCredential.ClientCert = new IRP.Common.Certificate()
                    {
                        CertificateName = userCert.GetNameInfo(X509NameType.SimpleName, false),
                        RawContent = userCert.RawData
                    };
                    IRPCredential.ClientCert.Load(string.Empty, X509KeyStorageFlags.DefaultKeySet);
                    AuthType = IRPAuthType.SCA;
                    
                    log.Debug($"Authentication type : {AuthType}");
                }
            }

            _dispatcher.Invoke(() => { IsViewBusy = false; });
        }
        /// <summary>
        /// Starts sign-in as a fire-and-forget task: build the account from the form, find the
        /// server, connect, load the credential, then authenticate. The discovery and connection
        /// steps report their own failures and stop the flow by returning false.
        /// </summary>
        private void Authenticate(bool syncAccount = false)
        {
            Task.Run(() =>
            {
                try
                {
                    _selectedAccount = new AccountModel
                    {
                        UserId = SelectedAccount == null || !string.Equals(SelectedAccount.UserId, UserId) ? UserId : SelectedAccount.UserId,
                        Name = UserId,
                        Domain = Domain,
                        Passphrase = Passphrase,
                        ErrorStatus = AccountErrorStatus.Unknown,
                        Email = UserId,
                    };

                    if (!FindIRPServer()) return;
                    
                    if (!ConnectToIRPService()) return;
                    
                    LoadIRPCredential();
                    
                    // With no usable method and no typed passphrase, the passphrase field is shown
                    // and the flow stops; the user must enter one and start again.
                    if (AuthType == IRPAuthType.NON && Passphrase.IsNullOrEmpty())
                    {
                        ShowPassphrase = true;
                        return;
                    }
                    
                    // A passphrase already in the credential, such as a cached token, takes
                    // precedence over the typed one. For example, a stored valid JWT is sent even
                    // if the form holds a different value.
                    IRPCredential.Passphrase = IRPCredential.Passphrase.IsNullOrEmpty() ? Passphrase : IRPCredential.Passphrase;
                    
                    if (AuthType == IRPAuthType.OIDC)
                    {
                        // OIDC sign-in is started on the dispatcher thread; it continues
                        // asynchronously and reports its own errors.
                        _dispatcher.Invoke(() =>
                        {
                            ProcessExternalAuthentication(syncAccount);
                        });
                    }
                    else
                    {
                        IRPAuthentication(syncAccount);
                    }
                }
                catch (InvalidCredentialException)
                {
                    log.Error($"{AuthType} authentication failed. Unable to authenticate for {IRPCredential.EntityId}.");
                    _selectedAccount.ErrorStatus = AccountErrorStatus.CredentialFailure;
                    _forceIgnoreSCA = false;
                    _dispatcher.Invoke(() =>
                    {
                        Error = _selectedAccount.ErrorStatus.GetEnumDescription();
                        AuthState = AuthState.Credential;
                        OpenAuth = true;
                    });
                }
                catch (AuthenticationException ex)
                {
                    log.Error($"{AuthType} authentication failed. Unable to authenticate for {IRPCredential.EntityId}.{ex.Message}");
                    _selectedAccount.ErrorStatus = AccountErrorStatus.CredentialFailure;
                    // After other authentication failures the next attempt skips the stored
                    // certificate and uses the token or typed passphrase instead.
                    _forceIgnoreSCA = true;
                    _dispatcher.Invoke(() =>
                    {
                        Error = _selectedAccount.ErrorStatus.GetEnumDescription();
                        AuthState = AuthState.Credential;
                        OpenAuth = true;
                        // The passphrase field is shown only when the server expects username and
                        // password.
                        ShowPassphrase = AuthType == IRPAuthType.UPA;
                    });
                }
                catch(Exception ex)
                {   
                    log.Error($"{AuthType} authentication failed. Unable to authenticate for {IRPCredential.EntityId}.");
                    ex.PrintIrpFailureInfo(log);
                    _selectedAccount.ErrorStatus = AccountErrorStatus.CredentialFailure;
                    _dispatcher.Invoke(() =>
                    {
                        Error = _selectedAccount.ErrorStatus.GetEnumDescription();
                        AuthState = AuthState.Credential;
                        OpenAuth = true;
                    });
                }
            });
        }
        
        /// <summary>
        /// Runs synchronously from the constructor. Account rows are read oldest first, each turned
        /// into a model with its cached token, profiles and devices. Afterwards the newest account
        /// is selected and its products are shown, or, with no rows, the sign-in form opens with
        /// the home screen.
        /// </summary>
        private void LoadAccounts()
        {
            try
            {
                log.Info("Fetching accounts from database...");
                using (var dbCtx = new SasDbContext(true))
                {
                    AccountModel accountModel;
                    var accounts = dbCtx.Accounts.OrderBy(x => x.CreatedTime);
                    if (accounts.Any())
                    {
                        // This first instance is replaced on each iteration; after the loop it
                        // holds the newest account.
                        accountModel = new AccountModel();
                        accounts.ToList().ForEach(account =>
                        {
                            log.Info("Fetching account details for " + account?.UserId + "...");
                            accountModel = new AccountModel
                            {
                                Id = account.Id,
                                UserId = account?.UserId ?? string.Empty,
                                Name = account?.Name ?? string.Empty,
                                Email = account?.Email ?? string.Empty,
                                Domain = account?.Domain ?? string.Empty,
                                Organization = account?.Organization ?? string.Empty,
                                ContactName = account?.ContactName ?? string.Empty,
                                ContactEmail = account?.ContactEmail ?? string.Empty,
                                ContactPhone = account?.ContactPhone ?? string.Empty,
                                IsSelected = account?.IsDefault ?? false,
                                Status = AccountStatus.ACTIVE
                            };

                            // A missing token is decrypted as an empty array. A token that fails
                            // ValidateToken becomes an empty string, and the form's Passphrase
                            // ends up holding the last account's value.
                            var token = Crypto.Unprotect(account?.Token ?? new byte[0]);
                            var localtoken = ValidateToken(token) ? token : string.Empty;
                            Passphrase = localtoken;
                            accountModel.Passphrase = localtoken;

                            LoadProfiles(dbCtx, account.Id, accountModel);

                            LoadDevices(dbCtx, account.Id, accountModel);

                            // An account whose user id is already listed is not added again, but
                            // its profiles and devices were still loaded into the discarded model.
                            var existingAccount = Accounts.Where(x => x.UserId == accountModel?.UserId).FirstOrDefault();
                            if (existingAccount == null)
                            {
                                Accounts.Add(accountModel);
                            }
                        });

                        log.Info("Fetching accounts from db completed.");
                        _dispatcher.Invoke(() => { SelectedAccount = accountModel; });
                        Navigate(ViewStates.Products, SelectedAccount);
                    }
                    else
                    {
                        _dispatcher.Invoke(() =>
                        {
                            // This instance passes itself as the sender, so it becomes its own
                            // _service and receives the completion and cancel callbacks.
                            OpenAuthModel(this, true);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure only the auth state is set; the sign-in form is not opened here.
                _dispatcher.Invoke(() => AuthState = AuthState.Credential);
                log.Error("Failed while fetching account information. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The userId parameter receives the account row's numeric Id, not the login name. Matching
        /// profile rows are appended to the model's list.
        /// </summary>
        private void LoadProfiles(SasDbContext dbCtx, int userId, AccountModel accountModel)
        {
            log.Info($"Fetching profiles for {userId}...");
            var profiles = dbCtx.Profiles.Where(a => a.UserId == userId);

            if (profiles != null)
            {
                profiles.ToList().ForEach(x =>
                {
                    accountModel.Profiles.Add(x);
                });
            }
        }

        /// <summary>
        /// Each device row becomes a product whose license key is decoded from the row's UTF-8
        /// token bytes, matching how UpdateProduct encodes it. Only the first device per product
        /// type is kept.
        /// </summary>
        private void LoadDevices(SasDbContext dbCtx, int userId, AccountModel accountModel)
        {
            log.Info($"Fetching devices for {userId}...");
            var devices = dbCtx.Devices.Where(a => a.UserId == userId);

            if (devices != null)
            {
                devices.ToList().ForEach(x =>
               {
                   var product = new ProductModel
                   {
                       UserId = accountModel.UserId,
                       Type = x.Product,
                       LicenseKey = Encoding.UTF8.GetString(x.Token),
                       Status = x.Status,
                       Device = x
                   };

                   var existingProduct = accountModel.SupportedProducts.Where(d => d.UserId == accountModel.UserId && d.Type == product.Type).FirstOrDefault();
                   if (existingProduct == null)
                   {
                       accountModel.SupportedProducts.Add(product);
                   }
               });
            }
        }

        /// <summary>
        /// Finds the device row for a product under the currently selected account. Any exception
        /// is logged and turns into a null result, which callers treat as having no device.
        /// </summary>
        private Device GetDevice(SasDbContext dbCtx, Common.Models.Data.Product product)
        {
            try
            {
                var existingUser = dbCtx.Accounts.Where(x => x.UserId == SelectedAccount.UserId).FirstOrDefault();
                return dbCtx.Devices.Where(x => x.Product == product && x.UserId == existingUser.Id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.Error("Unable to fetch device from database. " + ex.Message, ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the newest stored certificate of the account's first device, or null. On the
        /// null paths after the forced fallback or a missing certificate, it may also put the
        /// decrypted stored token into both the form's Passphrase and the credential.
        /// </summary>
        private X509Certificate2 LoadUserCertificate()
        {
            using (var dbCtx = new SasDbContext(true))
            {
                if (_selectedAccount == null) return null;

                var user = dbCtx.Accounts.Where(x => x.UserId == SelectedAccount.UserId).FirstOrDefault();
                if (user == null) return null;

                // ValidateToken runs before the OIDC test and sets AuthType to OIDC whenever the
                // token has a readable expiry. For example, with AuthType UPA and an expired
                // stored JWT, AuthType becomes OIDC and Passphrase becomes empty.
                if (_forceIgnoreSCA)
                {
                    var localtoken = ValidateToken(Crypto.Unprotect(user.Token)) ? Crypto.Unprotect(user.Token) : string.Empty;
                    Passphrase = AuthType == IRPAuthType.OIDC ? localtoken : Passphrase;
                    IRPCredential.Passphrase = Passphrase;
                    return null;
                }
                
                // Only the first device row of the account is checked, and its certificate with
                // the latest CreatedTime is used.
                var userDevice = dbCtx.Devices.Where(a => a.UserId == user.Id).FirstOrDefault();
                if (userDevice == null) return null;

                log.Info("Fetching certificate for " + _selectedAccount?.UserId + "...");
                var userCertificate = dbCtx.Certificates.Where(a => a.DeviceId == userDevice.Id).OrderByDescending(x => x.CreatedTime).FirstOrDefault();
                
                if (userCertificate != null)
                {
                    log.Info("Obtained certificate for " + _selectedAccount?.UserId + "...");
                    // The stored bytes give the certificate; LoadIRPCredential then finds the
                    // store copy by its serial number to get the private key.
                    return new X509Certificate2(userCertificate.Content);
                }
                
                var token = ValidateToken(Crypto.Unprotect(user.Token)) ? Crypto.Unprotect(user.Token) : string.Empty;
                Passphrase = AuthType == IRPAuthType.OIDC ? token : Passphrase;
                IRPCredential.Passphrase = Passphrase;
            }

            return null;
        }

        /// <summary>
        /// Reads the token as a JWT without checking its signature and compares its "exp" claim, in
        /// Unix seconds, with the current UTC time. It returns false if parsing fails, the claim is
        /// missing or the value is not a number; for example, an exp of 0 is long past and gives
        /// false. Reading the claim also sets AuthType to OIDC, even for expired tokens.
        /// </summary>
        private bool ValidateToken(string token = "")
        {
            try
            {
                var handler = new JwtSecurityTokenHandler();
                var jwtSecurityToken = handler.ReadJwtToken(token);
                var expiration = jwtSecurityToken.Claims.First(claim => claim.Type.Equals("exp")).Value;
                var expirationUtcTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(expiration)).UtcDateTime;
                AuthType = IRPAuthType.OIDC;
                log.Info($"Token expiration in utc time: {expirationUtcTime} | Present utc time : {DateTime.UtcNow}");
                return expirationUtcTime >= DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                log.Error("Unable to validate token. " + ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Fetches the user and hierarchy from the IRP server, returns the hierarchy name through
        /// the ref parameter and saves the account through UpdateUser. It then replaces
        /// _selectedAccount with the new model, so the products and profiles synced afterwards are
        /// attached to that new model.
        /// </summary>
        private void SyncUser(SasDbContext dbCtx, string userId, ref string hierarchyName)
        {
            log.Info($"Syncing user details for {userId}...");
            IRP.Common.User user = _irpClient.GetUser(userId, false);
            IRP.Common.Hierarchy hierarchy = _irpClient.GetHierarchy(null, false);
            hierarchyName = hierarchy.Name;

            var account = new AccountModel
            {
                UserId = userId,
                Name = user.Name,
                Organization = user.Organization,
                Email = user.EmailAddress,
                Domain = Domain,
                Status = AccountStatus.ACTIVE,
                ContactName = hierarchy.ContactName,
                ContactEmail = hierarchy.ContactEmail,
                ContactPhone = hierarchy.ContactPhone
            };
            UpdateUser(dbCtx, userId, account);
            _selectedAccount = account;
        }

        /// <summary>
        /// Fetches the licence for one capability and maps it to a product. SDP, IK and SDA are
        /// mapped; any other capability maps to UNKNOWN.
        /// </summary>
        private void SyncProduct(SasDbContext dbCtx, IRP.Common.Enumerator.EntityCapabilities entityCapability)
        {
            log.Info($"Syncing product {entityCapability.GetEnumDescription()} properties...");
            var cap = _irpClient.GetEntityCapability(entityCapability, _selectedAccount.UserId,
                IRP.Common.Enumerator.EntityType.UNKNOWN, false, false);
            // The license status parsed from the capability token decides the product status
            // below.
            var license = new LicenseModel(cap.Token);
            var prod = new ProductModel
            {
                UserId = _selectedAccount.UserId,
                Type = entityCapability == IRP.Common.Enumerator.EntityCapabilities.SDP
                    ? Common.Models.Data.Product.SIGNED_DATA_PROTECTION
                    : entityCapability == IRP.Common.Enumerator.EntityCapabilities.IK
                        ? Common.Models.Data.Product.IDENTITY_KEY
                        : entityCapability == IRP.Common.Enumerator.EntityCapabilities.SDA
                            ? Common.Models.Data.Product.STRONG_DEVICE_AUTHENTICATION
                            : Common.Models.Data.Product.UNKNOWN,
                LicenseKey = cap.Token
            };

            var device = GetDevice(dbCtx, prod.Type);
            var deviceStatus = device?.Status ?? DeviceStatus.INACTIVE;
            // An INVALID license gives INACTIVE. An UNKNOWN or AVAILABLE license gives READY when
            // the device is missing or inactive; otherwise the device's own status is kept. For
            // example, an AVAILABLE license with no device row gives READY.
            prod.Status = license.Status == LicenseStatus.INVALID
                ? DeviceStatus.INACTIVE
                : (license.Status == LicenseStatus.UNKNOWN || license.Status == LicenseStatus.AVAILABLE) &&
                  deviceStatus == DeviceStatus.INACTIVE
                    ? DeviceStatus.READY
                    : deviceStatus;
            // Only STRONG_DEVICE_AUTHENTICATION keeps the computed status; every other type is
            // stored as UNAVAILABLE, so an SDP product with an AVAILABLE license still ends as
            // UNAVAILABLE.
            prod.Status = prod.Type == Common.Models.Data.Product.STRONG_DEVICE_AUTHENTICATION
                ? prod.Status
                : DeviceStatus.UNAVAILABLE;

            UpdateProduct(dbCtx, prod);

            // The device is read again after the upsert so the product points at the row just
            // inserted or updated.
            device = GetDevice(dbCtx, prod.Type);
            prod.Device = device;
            var existingProduct = _selectedAccount.SupportedProducts.Where(x => x.UserId == _selectedAccount.UserId && x.Type == prod.Type).FirstOrDefault();
            if (existingProduct == null)
            {
                _selectedAccount.SupportedProducts.Add(prod);
            }
        }

        /// <summary>
        /// Saves the server's SCEPACS profiles that belong to the hierarchy named by SyncUser and
        /// adds each to the account's list. Time spans are truncated to whole units; for example, a
        /// renewal threshold of 36 hours is stored as 1 day.
        /// </summary>
        private void SyncPolicies(SasDbContext dbCtx, string hierarchyName)
        {
            log.Info($"Syncing profile details...");
            _irpClient.GetProfile(IRP.Common.Enumerator.ProfileType.SCEPACS)
                .Where(x => x.HierarchyName == hierarchyName).ToList().ForEach(x =>
                {
                    Common.Models.Data.Profile policy = new Common.Models.Data.Profile
                    {
                        ProfileName = x.ProfileName,
                        HierarchyName = x.HierarchyName,
                        CertificateType = x.CertType,
                        RenewalThreshold = (int)x.RenewalThreshold.TotalDays,
                        ValidationThreshold = (int)x.ValidationThreshold.TotalHours,
                        ValidityDays = (int)x.Validity.TotalDays,
                        KeyAlgorithm = x.KeyAlgorithm,
                        HashAlgorithm = x.HashAlgorithm,
                        KeystoreType = x.KeyStoreType,
                        KeystoreName = x.KeyStoreName,
                        KeystorePath = x.KeyStorePath,
                        KeystoreAuto = x.KeyStoreAuto,
                        AllowRevocation = x.AllowRevocation
                    };

                    UpdatePolicy(dbCtx, policy);
                    _selectedAccount.Profiles.Add(policy);
                });
        }

        /// <summary>
        /// Updates or inserts the account row. A NON auth type stores an empty token; otherwise the
        /// current credential secret is saved encrypted for this Windows user so it can be reused
        /// next launch.
        /// </summary>
        private void UpdateUser(SasDbContext dbCtx, string userId, AccountModel userAccount)
        {
            try
            {
                log.Info($"Create account for {_selectedAccount.UserId}");

                // Accounts are matched by login name. An update refreshes the token and contact
                // fields but leaves IsDefault, Email and Domain as they were.
                var user = dbCtx.Accounts.Where(x => x.UserId == userId).FirstOrDefault();
                if (user != null)
                {
                    user.Token = AuthType == IRPAuthType.NON ? new byte[0] : Crypto.Protect(IRPCredential.Passphrase);
                    user.ModifiedTime = DateTime.UtcNow;
                    user.Organization = userAccount.Organization;
                    user.Name = userAccount.Name;
                    user.ContactName = userAccount.ContactName;
                    user.ContactEmail = userAccount.ContactEmail;
                    user.ContactPhone = userAccount.ContactPhone;

                    dbCtx.SaveChanges();
                    log.Info($"Successfully updated account details for {_selectedAccount.UserId}");
                    return;
                }

                var createdTime = DateTime.UtcNow;

                var account = new Common.Models.Data.Account
                {
                    CreatedTime = createdTime,
                    ModifiedTime = createdTime,
                    IsDefault = true,
                    Status = AccountStatus.ACTIVE,
                    UserId = userAccount.UserId,
                    Email = userAccount.Email,
                    Name = userAccount.Name,
                    Domain = Domain,
                    Organization = userAccount.Organization,
                    Token = AuthType == IRPAuthType.NON ? new byte[0] : Crypto.Protect(IRPCredential.Passphrase),
                    ContactName = userAccount.ContactName,
                    ContactPhone = userAccount.ContactPhone,
                    ContactEmail = userAccount.ContactEmail
                };

                // Before inserting, every existing row loses its default flag, so the new account
                // is the only default.
                dbCtx.Accounts.ToList().ForEach(account => { account.IsDefault = false; });
                dbCtx.Accounts.Add(account);
                dbCtx.SaveChanges();
                log.Info($"Successfully inserted account details for {_selectedAccount.UserId}");
            }
            catch (Exception ex)
            {
                log.Warn("Unable to update account information. " + ex.Message);
            }
        }

        /// <summary>
        /// Upserts the device row for the product under the selected account, matched by account Id
        /// and product type. It also copies the row's Id onto _selectedAccount, or 0 if no row is
        /// found. Errors are logged and swallowed.
        /// </summary>
        private void UpdateProduct(SasDbContext dbCtx, ProductModel prod)
        {
            try
            {
                log.Info($"Inserting device for {_selectedAccount.UserId}");

                var existingUser = dbCtx.Accounts.Where(x => x.UserId == _selectedAccount.UserId).FirstOrDefault();
                _selectedAccount.Id = existingUser?.Id ?? 0;
                var existingDevice = dbCtx.Devices.Where(x => x.UserId == existingUser.Id && x.Product == prod.Type).FirstOrDefault();

                if (existingDevice != null)
                {
                    existingDevice.ModifiedTime = DateTime.UtcNow;
                    existingDevice.Token = Encoding.UTF8.GetBytes(prod.LicenseKey);
                    existingDevice.Status = prod.Status;

                    dbCtx.SaveChanges();
                    log.Info($"Successfully updated device details for {_selectedAccount.UserId}");
                    return;
                }

                var createdTime = DateTime.UtcNow;

                var device = new Common.Models.Data.Device
                {
                    CreatedTime = createdTime,
                    ModifiedTime = createdTime,
                    UserId = existingUser.Id,
                    DeviceId = DeviceAttributes.VendorDeviceId,
                    DeviceName = DeviceAttributes.DeviceName,
                    Product = prod.Type,
                    Token = Encoding.UTF8.GetBytes(prod.LicenseKey),
                    Status = prod.Status,
                };
                dbCtx.Devices.Add(device);

                dbCtx.SaveChanges();

                log.Info($"Successfully inserted device details for {_selectedAccount.UserId}");
            }
            catch (Exception ex)
            {
                log.Error("Unable to update device details to database. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Upserts a profile matched by ProfileName and the selected account's row Id. An update
        /// leaves HierarchyName and CertificateType unchanged, and null text values are stored as
        /// empty strings.
        /// </summary>
        private void UpdatePolicy(SasDbContext dbCtx, Common.Models.Data.Profile profile)
        {
            try
            {
                log.Info($"Create profile configurations for {_selectedAccount.UserId}");

                var existingUser = dbCtx.Accounts.Where(x => x.UserId == _selectedAccount.UserId).FirstOrDefault();
                var existingPolicy = dbCtx.Profiles.Where(x => x.ProfileName == profile.ProfileName && x.UserId == existingUser.Id)
                    .FirstOrDefault();

                if (existingPolicy != null)
                {
                    existingPolicy.ModifiedTime = DateTime.UtcNow;
                    existingPolicy.RenewalThreshold = profile.RenewalThreshold;
                    existingPolicy.ValidationThreshold = profile.ValidationThreshold;
                    existingPolicy.ValidityDays = profile.ValidityDays;
                    existingPolicy.AllowRevocation = profile.AllowRevocation;
                    existingPolicy.KeyAlgorithm = profile.KeyAlgorithm;
                    existingPolicy.HashAlgorithm = profile.HashAlgorithm;
                    existingPolicy.KeystoreType = profile.KeystoreType;
                    existingPolicy.KeystoreName = profile?.KeystoreName ?? string.Empty;
                    existingPolicy.KeystorePath = profile?.KeystorePath ?? string.Empty;
                    existingPolicy.KeystorePin = profile?.KeystorePin ?? string.Empty;
                    existingPolicy.OtaUri = profile?.OtaUri ?? string.Empty;
                    existingPolicy.KeystoreAuto = profile?.KeystoreAuto ?? false;

                    dbCtx.SaveChanges();
                    log.Info($"Successfully updated profile details for {_selectedAccount.UserId}");
                    return;
                }

                var createdTime = DateTime.UtcNow;

                var pol = new Common.Models.Data.Profile
                {
                    CreatedTime = createdTime,
                    ModifiedTime = createdTime,
                    UserId = existingUser.Id,
                    ProfileName = profile.ProfileName,
                    HierarchyName = profile.HierarchyName,
                    CertificateType = profile.CertificateType,
                    RenewalThreshold = profile.RenewalThreshold,
                    ValidationThreshold = profile.ValidationThreshold,
                    ValidityDays = profile.ValidityDays,
                    AllowRevocation = profile.AllowRevocation,
                    KeyAlgorithm = profile.KeyAlgorithm,
                    HashAlgorithm = profile.HashAlgorithm,
                    KeystoreType = profile.KeystoreType,
                    KeystoreName = profile?.KeystoreName ?? string.Empty,
                    KeystorePath = profile?.KeystorePath ?? string.Empty,
                    KeystorePin = profile?.KeystorePin ?? string.Empty,
                    OtaUri = profile?.OtaUri ?? string.Empty,
                    KeystoreAuto = profile?.KeystoreAuto ?? false
                };
                dbCtx.Profiles.Add(pol);
                dbCtx.SaveChanges();

                log.Info($"Successfully inserted profile details for {_selectedAccount.UserId}");
            }
            catch (Exception ex)
            {
                log.Warn("Unable to update policy to database. " + ex.Message, ex);
            }
        }

        private void OnAccountsChanged()
        {
            // The placeholder entry in Accounts acts as a menu item that opens the accounts list.
            if (SelectedAccount?.Name == Resources.SWITCHACCOUNT)
            {
                Navigate(ViewStates.Accounts, Accounts);
            }
        }

        public SecureAuthViewModel()
        {
            // The database is prepared before anything reads from it, and the placeholder account
            // is added before LoadAccounts so it stays first in the list.
            InitializeDbContext();
            IRPCredential = new IRP.Common.Credential();
            DeviceAttributes = new DeviceAttribute();
            ServiceRecord = new List<IPEndPoint>();
            Accounts = new ObservableCollection<AccountModel>();

            var account = new AccountModel { Name = Resources.SWITCHACCOUNT };
            Accounts.Add(account);

            // Runs on the constructing thread and can navigate or open the sign-in form before the
            // constructor returns.
            LoadAccounts();

            log.Info("Application Version : v" + (Assembly.GetExecutingAssembly().GetName()?.Version?.ToString() ?? "1.0.0.0"));
        }

        /// <summary>
        /// Hides the sign-in form and home screen, then shows the requested view with a new child
        /// view model. CurrentState and ViewModel are set on the calling thread, not through the
        /// dispatcher.
        /// </summary>
        public void Navigate(ViewStates currentState, object primarymodel = null)
        {
            _dispatcher.Invoke(() =>
            {
                OpenAuth = false;
                ShowHomeScreen = false;
            });

            switch (currentState)
            {
                case ViewStates.Home:
                    CurrentState = ViewStates.Home;
                    break;

                case ViewStates.Accounts:
                    CurrentState = ViewStates.Accounts;
                    ViewModel = new AccountsViewModel(this, primarymodel);
                    break;
                case ViewStates.Products:
                    CurrentState = ViewStates.Products;
                    // A primarymodel that is not an AccountModel leaves no account selected.
                    SelectedAccount = primarymodel as AccountModel;
                    ViewModel = new ProductsViewModel(this, primarymodel);
                    break;
                case ViewStates.Settings:
                    CurrentState = ViewStates.Settings;
                    ViewModel = new AccountSettingsViewModel(this, primarymodel);
                    break;
                case ViewStates.Registration:
                    CurrentState = ViewStates.Registration;
                    ViewModel = new DeviceViewModel(this, primarymodel);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// SyncUser must run first: it creates or updates the account row and replaces
        /// _selectedAccount, which the product and profile steps look up by user id. Products are
        /// synced in the order SDP, SDA, IK, then profiles for the hierarchy. Each step saves on
        /// its own, so a failure midway keeps the earlier writes and is only logged.
        /// </summary>
        private void SyncAccount(string userId, bool syncConfig = false)
        {
            try
            {
                using (var dbCtx = new SasDbContext(true))
                {
                    var hierarchyName = string.Empty;
                    SyncUser(dbCtx, userId, ref hierarchyName);

                    var entityCapabilities = new List<IRP.Common.Enumerator.EntityCapabilities>
                    {
                        IRP.Common.Enumerator.EntityCapabilities.SDP,
                        IRP.Common.Enumerator.EntityCapabilities.SDA,
                        IRP.Common.Enumerator.EntityCapabilities.IK
                    };

                    entityCapabilities.ForEach(cap =>
                    {
                        SyncProduct(dbCtx, cap);
                    });

                    SyncPolicies(dbCtx, hierarchyName);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Unable to sync account details.");
                ex.PrintIrpFailureInfo(log);
            }
        }

        #region ISharedService

        public void OnAuthenticationCompleted(AccountModel account)
        {
            // Reached from IRPAuthentication when this instance is the form's sender; shows the
            // products of the signed-in account.
            SelectedAccount = account;
            Navigate(ViewStates.Products, SelectedAccount);
        }

        public void OnCancelled()
        {
            Navigate(ViewStates.Accounts, Accounts);
        }

        public void OnError(Exception exception)
        {
        }

        public IRP.Client GetIrpClient()
        {
            return _irpClient;
        }

        public List<Common.Models.Data.Profile> GetProfiles()
        {
            // Returns the account's own list object, so later additions to that account are
            // visible to the caller.
            return SelectedAccount.Profiles;
        }

        public AccountModel GetCurrentAccount()
        {
            return SelectedAccount;
        }

        public DeviceAttribute GetDeviceAttributes()
        {
            return DeviceAttributes;
        }

        public void UpdateCurrentAccount(AccountModel account)
        {
            SelectedAccount = account;
        }

        #endregion

        /// <summary>
        /// Remembers the sender for callbacks, fills the form from the selected account, then tries
        /// the stored credentials. With a user id and a passphrase, or a client certificate, it
        /// signs in at once without a sync; otherwise it shows the sign-in form.
        /// </summary>
        public void OpenAuthModel(object sender, bool showHomeScreen = false)
        {
            _service = sender as ISharedService;

            _dispatcher.Invoke(() =>
            {
                // Cancel is offered only when a real account exists beside the placeholder, so on
                // first launch the button resets the form.
                Reset = Accounts.Count() > 1 ? Resources.CANCEL : Resources.RESET;
                ShowPassphrase = SelectedAccount?.Passphrase?.IsNotNullNorEmpty() ?? false;
                UserId = SelectedAccount?.UserId ?? UserId;
                Domain = SelectedAccount?.Domain ?? Domain;
                Passphrase = SelectedAccount?.Passphrase ?? Passphrase;
                // With no selected account the null-conditional yields null, so the error text
                // becomes empty.
                Error = SelectedAccount?.ErrorStatus.GetEnumDescription() ?? string.Empty;
            });
            
            // Runs on the calling thread and uses capabilities from the last connection; with no
            // selected account, the entity id stays empty and the form is shown.
            LoadIRPCredential();

            // For example, a saved account whose cached JWT is still valid has both values set and
            // signs in without showing the form.
            if ((IRPCredential.EntityId.IsNotNullNorEmpty() && IRPCredential.Passphrase.IsNotNullNorEmpty()) || IRPCredential.ClientCert is not null)
            {
                Authenticate();
            }
            else
            {
                _dispatcher.Invoke(() =>
                {
                    ShowPassphrase = SelectedAccount?.Passphrase?.IsNotNullNorEmpty() ?? false;
                    ShowHomeScreen = showHomeScreen;
                    OpenAuth = true;
                    AuthState = AuthState.Credential;
                });
            }
        }

        public void SyncAccount()
        {
            // Uses the existing IRP client, so a connection must have been made earlier.
            this.SyncAccount(SelectedAccount.UserId);
        }
    }
}
