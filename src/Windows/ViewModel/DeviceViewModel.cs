/*
 * Runs one device's registration and certificate activation for the current account and keeps a
 * local database in step with the server. The parent ISharedAction supplies the IRP client, the
 * account, profiles, machine attributes, navigation and the sign-in dialog. Commands start
 * background tasks that check the connection, call the server, write results to SasDbContext
 * tables, and set bound properties through the captured dispatcher. Activation builds a CSR,
 * installs the issued certificate, stores it and schedules Windows toast reminders. The Attributes
 * dictionary is shared state: node building, GetDevice and the CSR read their keys from it, so it
 * must be loaded before those calls run.
 */
using IRP;
using log4net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Toolkit.Uwp.Notifications;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Interfaces;
using Secure.Auth.Suite.Common.Models.Data;
using Secure.Auth.Suite.Common.Utils;
using Secure.Auth.Suite.Windows.CertStorage;
using Secure.Auth.Suite.Windows.Infrastructure;
using Secure.Auth.Suite.Windows.Models;
using Secure.Auth.Suite.Windows.Properties;
using Secure.Auth.Suite.Windows.Utilities;
using Secure.Auth.Suite.Windows.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Attribute = Secure.Auth.Suite.Common.Models.Data.Attribute;
using Device = Secure.Auth.Suite.Common.Models.Data.Device;
using Extensions = Secure.Auth.Suite.Windows.Utilities.Extensions;
using Security = IRP.Common.Enumerator;
using ILog = log4net.ILog;

namespace Secure.Auth.Suite.Windows.ViewModel
{
    /// <summary>
    /// Implements ISharedService so the parent can call back here after sign-in, sync or cancel;
    /// CheckIRPClientConnection passes this instance to the sign-in dialog.
    /// </summary>
    public class DeviceViewModel : Infrastructure.BindableObject, ISharedService
    {
        int _id;
        int _selectedTab;
        string _name;
        string _model;
        string _serialNumber;
        string _ownerName;
        string _error;
        string _action;
        bool _isBusy;
        CertificateModel _deviceCert;
        DeviceStatus _status;
        Product _product;
        AccountModel _owner;
        Device _device;

        Dictionary<string, string> _attributes;

        ISharedAction _parentAction;

        DeviceViewState _deviceViewState;

        /// <summary>
        /// Captured when the view model is constructed, so the background tasks below marshal every
        /// bound property change back to the thread that created this instance.
        /// </summary>
        Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read from the parent on every access, so it always reflects the parent's current client.
        /// It may be null or unauthenticated, which CheckIRPClientConnection tests before server
        /// work starts.
        /// </summary>
        private IRP.Client _irpClient
        {
            get
            {
                return _parentAction.GetIrpClient();
            }
        }

        /// <summary>
        /// The setter also raises OwnerName, because OwnerName's getter reads _owner.Name rather
        /// than its own field.
        /// </summary>
        AccountModel Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                _owner = value;
                OnPropertyChanged("Owner");
                OnPropertyChanged("OwnerName");
            }
        }
        public int SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                _selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                OnPropertyChanged("Error");
            }
        }
        public string Action
        {
            get
            {
                return _action;
            }
            set
            {
                _action = value;
                OnPropertyChanged("Action");
            }
        }
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// The getter reads the model-name key from the attribute dictionary. It throws
        /// KeyNotFoundException while that key is absent, for example before ReloadDeviceInfo has
        /// filled Attributes.
        /// </summary>
        public string Model
        {
            get
            {
                return _attributes[AttributeConstants.ATTR_MODELNAME];
            }
            set
            {
                _model = value;
            }
        }
        /// <summary>
        /// Like Model, the value comes from the attribute dictionary, and a missing serial-number
        /// key throws KeyNotFoundException.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return _attributes[AttributeConstants.ATTR_SERIALNUMBER];
            }
            set
            {
                _serialNumber = value;
            }
        }
        /// <summary>
        /// The getter reads from the owner account, so Owner must be set before anything binds to
        /// this.
        /// </summary>
        public string OwnerName
        {
            get
            {
                return _owner.Name;
            }
            set
            {
                _ownerName = value;
                OnPropertyChanged("OwnerName");
            }
        }
        /// <summary>
        /// Setting a status also runs OnDeviceStatusChanged, which reads Owner; the constructor
        /// therefore assigns Owner before it assigns DeviceStatus.
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged("DeviceStatus");
                OnDeviceStatusChanged();
            }
        }
        public CertificateModel Certificate
        {
            get
            {
                return _deviceCert;
            }
            set
            {
                _deviceCert = value;
                OnPropertyChanged("Certificate");
            }
        }
        public Product Product
        {
            get
            {
                return _product;
            }
            set
            {
                _product = value;
                OnPropertyChanged("Product");
            }
        }
        /// <summary>
        /// Raises SerialNumber and Model as well, because both getters read from this dictionary.
        /// </summary>
        public Dictionary<string, string> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
                OnPropertyChanged("Attributes");
                OnPropertyChanged("SerialNumber");
                OnPropertyChanged("Model");
            }
        }
        public DeviceViewState DeviceViewState
        {
            get
            {
                return _deviceViewState;
            }
            set
            {
                _deviceViewState = value;
                OnPropertyChanged("DeviceViewState");
            }
        }

        /// <summary>
        /// Chooses the action label from the status. REJECTED gives REINIT, EXPIRING gives RENEW,
        /// PENDING gives VERIFY, and any other status gives ACTIVATE.
        /// </summary>
        void OnDeviceStatusChanged()
        {
            Action = DeviceStatus == DeviceStatus.REJECTED ? Resources.REINIT :
                        DeviceStatus == DeviceStatus.EXPIRING ? Resources.RENEW :
                        DeviceStatus == DeviceStatus.PENDING ? Resources.VERIFY :
                        Resources.ACTIVATE;

            // Copies the new status onto the owner's supported product whose Type equals this
            // view's Product and onto that product's device. Other products keep their values.
            Owner.SupportedProducts
                 .ForEach((ProductModel product) =>
                 {
                     product.Status = product.Type == Product ? DeviceStatus : product.Status;
                     product.Device.Status = product.Type == Product ? _status : product.Device.Status;
                 });

        }
        public RelayCommand SyncCommand
        {
            get
            {
                // A new command is created on each get, and execution starts SyncDeviceAsync
                // without waiting for it.
                return new RelayCommand(() =>
                {
                    SyncDeviceAsync();
                });
            }
        }
        public RelayCommand SecondaryCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Before a registration has succeeded, the secondary button leaves for the
                    // product list with the owner. In any later state it only returns this view to
                    // Info.
                    if (DeviceViewState == DeviceViewState.RegisterBegin || 
                        DeviceViewState == DeviceViewState.RegisterFail ||
                        DeviceViewState == DeviceViewState.NotStarted)
                    {
                        _parentAction?.Navigate(ViewStates.Products, _owner);
                    }
                    else
                    {
                        DeviceViewState = DeviceViewState.Info;
                    }
                });
            }
        }
        public RelayCommand<DeviceViewState> PrimaryCommand
        {
            get
            {
                return new RelayCommand<DeviceViewState>(
                            //Execute method
                            (param) =>
                            {
                                // The parameter is the view state of the page that raised the
                                // command. RegisterBegin registers, ActivateAwait activates, and
                                // every other state syncs first and lets InitiateDeviceAction
                                // choose.
                                switch (param)
                                {
                                    case DeviceViewState.RegisterBegin:
                                        {
                                            RegisterDevice();
                                            break;
                                        }
                                    case DeviceViewState.ActivateAwait:
                                        {
                                            ActivateDeviceAsync();
                                            break;
                                        }
                                    default:
                                        InitiateDeviceAction();
                                        break;
                                }
                            },
                            //Can Execute method
                            (param) =>
                            {
                                // The only disabled case is the NotStarted page while the device
                                // is BLOCKED.
                                if (param == DeviceViewState.NotStarted && DeviceStatus == DeviceStatus.BLOCKED)
                                {
                                    return false;
                                }

                                return true;
                            }
                        );
            }
        }
        public DeviceViewModel(ISharedAction parentAction, object primarymodel)
        {
            _parentAction = parentAction;
            // An empty dictionary is assigned first, so the Model and SerialNumber getters are not
            // read against a null dictionary.
            Attributes = new Dictionary<string, string>();

            //Get account from share service.
            Owner = _parentAction.GetCurrentAccount();

            // Only a Device primary model loads state. For any other model, _id stays 0 and no
            // reload runs.
            if (primarymodel is Device)
            {
                _device = (primarymodel as Device);
                _id = _device.Id;
                Name = _device.DeviceName;
                Product = _device.Product;
                DeviceStatus = _device.Status;

                //Reload device info from sqlite database.
                ReloadDeviceInfo(_device.Id);
            }

            // An INACTIVE device starts at RegisterBegin. Any other status keeps the current view
            // state. ReloadDeviceInfo runs in the background, so Attributes may still be empty
            // when the constructor returns.
            DeviceViewState = DeviceStatus == DeviceStatus.INACTIVE ? DeviceViewState.RegisterBegin : DeviceViewState;
        }
        /// <summary>
        /// Fills Attributes and Certificate from the local database on a worker task, using its own
        /// context. With the default id of -1 it loads attributes only and clears Certificate.
        /// </summary>
        void ReloadDeviceInfo(int id = -1)
        {
            Task.Run(() =>
            {
                // The context is created and disposed inside the task, so it is never shared with
                // another thread.
                using (SasDbContext dbCtx = new(true))
                {
                    //Get attributes
                    Dictionary<string, string> attrs = GetDeviceAttributes(dbCtx);

                    //Load Attributes
                    _dispatcher.Invoke(() => Attributes = attrs);

                    //Load Cert Info
                    if (id != -1)
                    {
                        log.Info("Fetching certificates from database...");

                        // Only the newest certificate by CreatedTime for this device is shown;
                        // older rows are ignored.
                        var certInDb = dbCtx.Certificates
                                           .Where(x => x.DeviceId == id)
                                           .OrderByDescending(x => x.CreatedTime)
                                           .FirstOrDefault();

                        //Display cert info
                        if (certInDb != null)
                        {
                            // The renewal threshold comes from the owner's DEV_AUTH profile and
                            // defaults to 30 days when no such profile exists.
                            var profileData = Owner.Profiles.Where(x => x.CertificateType == Security.CertificateType.DEV_AUTH)?.FirstOrDefault();
                            var renewalDays = profileData?.RenewalThreshold ?? 30;

                            X509Certificate2 x509Cert = new(certInDb.Content);

                            _dispatcher.Invoke(new Action(() =>
                            {
                                // The stored status number is cast to CertificateValidity.
                                // UpdateStatus then recomputes the status against the renewal
                                // window, and its result is discarded.
                                Certificate = new CertificateModel(x509Cert, (CertificateValidity)certInDb.Status);
                                _ = Certificate.UpdateStatus(renewalDays);
                            }));

                            // Dispatcher.Invoke is synchronous, so Certificate is already set when
                            // this log line reads it.
                            log.Info($"Obtained certificate {Certificate.UPN} for device {Name}");
                        }

                    }
                    else
                    {
                        _dispatcher.Invoke(() => Certificate = null);
                    }
                }
            });
        }
        /// <summary>
        /// Syncs the device with the server on a worker task and may switch the view to the
        /// certificate tab. IsBusy frames the work.
        /// </summary>
        void SyncDeviceAsync()
        {
            Task.Run(() =>
            {
                try
                {
                    _dispatcher.Invoke(() => IsBusy = true);

                    // When the client is missing or not signed in, the sign-in dialog has been
                    // opened and the sync simply stops. Nothing resumes it afterwards, because
                    // OnAuthenticationCompleted only resumes register and activate states.
                    if (!CheckIRPClientConnection())
                    {
                        _dispatcher.Invoke(() => IsBusy = false);
                        return;
                    }

                    // Snapshot taken before SyncDevice, which refreshes Certificate's status. A
                    // null certificate counts as INVALID on both sides of the comparison.
                    CertificateValidity currCertStatus = Certificate?.Status ?? CertificateValidity.INVALID;
                    log.Info($"Current certificate Status : {currCertStatus}");

                    DeviceStatus currentDeviceStatus = SyncDevice();
                    log.Info($"Current device Status : {currentDeviceStatus}");

                    CertificateValidity actualCertStatus = Certificate?.Status ?? CertificateValidity.INVALID;
                    log.Info($"Actual certificate Status : {actualCertStatus}");


                    _dispatcher.Invoke(() =>
                    {
                        IsBusy = false;

                        DeviceStatus = currentDeviceStatus;

                        // The tab switches only when the sync changed the certificate status to
                        // something other than VALID. For example, VALID before and EXPIRING after
                        // selects tab 1, INVALID before and after changes nothing, and EXPIRING to
                        // VALID stays on the current tab.
                        if (currCertStatus != actualCertStatus)
                        {
                            if (actualCertStatus != CertificateValidity.VALID)
                            {
                                SelectedTab = 1;
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    log.Error($"Failed to sync device and certificate status.");
                    Extensions.PrintIrpFailureInfo(e, log);
                }

                // Runs after both the normal and the exception path, so a failed sync never leaves
                // the busy indicator on.
                _dispatcher.Invoke(() => IsBusy = false);
            });
        }

        //To register device
        void RegisterDevice()
        {
            // Registers or updates the node on the server, then either activates at once or waits
            // for approval. The exception handler maps a failure to the view state that was
            // showing.
            Task.Run(() =>
            {
                try
                {
                    // This early return leaves the view state unchanged at RegisterBegin, so
                    // OnAuthenticationCompleted can restart registration after sign-in.
                    if (!CheckIRPClientConnection()) { return; }

                    // RegisterProgress must be set before any server call. The catch block relies
                    // on it to tell a registration failure from an activation failure.
                    _dispatcher.Invoke(() => DeviceViewState = DeviceViewState.RegisterProgress);
                    log.Info("Initiating device registration for user " + Owner.Name);

                    //Create Device and update to IRP server.
                    Device irpDevice = CreateOrUpdateDevice();

                    // The server-side status of the node decides the branch. APPROVED continues
                    // straight into activation in this same task; any other status waits at
                    // ActivateAwait as PENDING.
                    if (irpDevice.Status == DeviceStatus.APPROVED)
                    {
                        _dispatcher.Invoke(() =>
                        {
                            DeviceStatus = DeviceStatus.APPROVED;
                        });

                        log.Info($"Initiating device {irpDevice.DeviceName} activation for user {Owner.Name}");

                        // Device activation has already been auto-approved - start with activation immediately
                        _dispatcher.Invoke(() => DeviceViewState = DeviceViewState.ActivateProgress);

                        (X509Certificate2 xCert, int renewalOffset) = ActivateDevice();

                        //Update device as active.
                        _dispatcher.Invoke(() =>
                        {
                            DeviceStatus = DeviceStatus.ACTIVE;

                            Certificate = new CertificateModel(xCert, CertificateValidity.VALID);
                            _ = Certificate.UpdateStatus(renewalOffset);

                            DeviceViewState = DeviceViewState.ActivateComplete;
                        });

                        // Certificate was set inside the synchronous Invoke above, so its status
                        // here is the one computed with the profile's renewal threshold.
                        log.Info($"Device activation completed for user {Owner.Name} | Device Status : {DeviceStatus} | Certificate Status : {Certificate.Status}");
                    }
                    else
                    {
                        // The local database row was already written as PENDING by
                        // CreateOrUpdateDevice; this only mirrors that status in the view.
                        _dispatcher.Invoke(() =>
                        {
                            DeviceStatus = DeviceStatus.PENDING;
                            DeviceViewState = DeviceViewState.ActivateAwait;
                        });
                    }

                    log.Info("Device registration completed for user " + Owner.Name);
                }
                catch (Exception e)
                {
                    log.Error($"Unable to register device to IRP.");
                    Extensions.PrintIrpFailureInfo(e, log);

                    // Only the two progress states are translated into a failure page with a
                    // message. A failure thrown before RegisterProgress was set, such as one from
                    // the connection check, leaves both the view state and Error unchanged.
                    _dispatcher.Invoke(() =>
                    {
                        if (DeviceViewState == DeviceViewState.RegisterProgress)
                        {
                            DeviceViewState = DeviceViewState.RegisterFail;
                            Error = e.GetMsg(Resources.ERRREGISTERFAIL);
                            return;
                        }

                        if (DeviceViewState == DeviceViewState.ActivateProgress)
                        {
                            DeviceViewState = DeviceViewState.ActivateFail;
                            Error = e.GetMsg(Resources.ERRACTIVATEFAIL);
                            return;
                        }
                    });
                }
            });
        }
        /// <summary>
        /// Syncs first, then picks the next step from the fresh status. EXPIRING, EXPIRED and
        /// APPROVED lead to activation, REJECTED leads to registration, and every other status
        /// stops after the sync.
        /// </summary>
        void InitiateDeviceAction()
        {
            Task.Run(() =>
            {
                try
                {
                    _dispatcher.Invoke(() => IsBusy = true);

                    // IsBusy is cleared by hand on this early return, because unlike
                    // SyncDeviceAsync there is no reset after the try block.
                    if (!CheckIRPClientConnection())
                    {
                        _dispatcher.Invoke(() => IsBusy = false);
                        return;
                    }

                    log.Info("Initiating device action...");
                    DeviceStatus currentDeviceStatus = SyncDevice();

                    _dispatcher.Invoke(() =>
                    {
                        DeviceStatus = currentDeviceStatus;
                        IsBusy = false;
                    });

                    // The Invoke above has already completed, so DeviceStatus here holds the
                    // synced value. The follow-up methods start their own tasks, check the
                    // connection again, and ActivateDeviceAsync syncs a second time.
                    if (DeviceStatus == DeviceStatus.EXPIRING || DeviceStatus == DeviceStatus.EXPIRED || DeviceStatus == DeviceStatus.APPROVED)
                    {
                        ActivateDeviceAsync();
                    }
                    else if (DeviceStatus == DeviceStatus.REJECTED)
                    {
                        RegisterDevice();
                    }
                }
                catch (Exception e)
                {
                    // Failures here clear IsBusy only. The view state and Error keep their
                    // previous values.
                    log.Error($"Unable to initiate device action. {e.Message}, {e}");
                    _dispatcher.Invoke(() => IsBusy = false);
                }
            });
        }
        /// <summary>
        /// Activates on a worker task after re-syncing, so a status that changed on the server
        /// since the view was drawn is honoured.
        /// </summary>
        void ActivateDeviceAsync()
        {
            Task.Run(() =>
            {
                try
                {
                    // This early return leaves the view at ActivateAwait, so
                    // OnAuthenticationCompleted restarts activation after sign-in.
                    if (!CheckIRPClientConnection()) { return; }

                    _dispatcher.Invoke(() => DeviceViewState = DeviceViewState.ActivateProgress);

                    DeviceStatus currentDeviceStatus = SyncDevice();

                    _dispatcher.Invoke(() => DeviceStatus = currentDeviceStatus);

                    // The same status gate as InitiateDeviceAction applies. A status such as
                    // PENDING or REJECTED drops the view back to NotStarted instead of requesting
                    // a certificate.
                    if (DeviceStatus == DeviceStatus.EXPIRING || DeviceStatus == DeviceStatus.EXPIRED || DeviceStatus == DeviceStatus.APPROVED)
                    {
                        log.Info($"Initiating device {Name} activation for user {Owner.Name}");

                        //Activate Device
                        (X509Certificate2 xCert, int renewalOffset) = ActivateDevice();

                        //Update device as active.
                        _dispatcher.Invoke(() =>
                        {
                            DeviceStatus = DeviceStatus.ACTIVE;

                            Certificate = new CertificateModel(xCert, CertificateValidity.VALID);
                            _ = Certificate.UpdateStatus(renewalOffset);

                            DeviceViewState = DeviceViewState.ActivateComplete;
                        });

                        log.Info($"Device activation completed for user {Owner.Name} | Device Status : {DeviceStatus} | Certificate Status : {Certificate.Status}");
                    }
                    else
                    {
                        _dispatcher.Invoke(() => DeviceViewState = DeviceViewState.NotStarted);
                    }

                }
                catch (Exception e)
                {
                    // Any failure, including a missing DEV_AUTH profile or a missing attribute
                    // key, lands on ActivateFail with a localized message.
                    _dispatcher.Invoke(() =>
                   {
                       DeviceViewState = DeviceViewState.ActivateFail;
                       Error = e.GetMsg(Resources.ERRACTIVATEFAIL);
                   });

                    log.Error($"Failed while activating device {Name}.");
                    Extensions.PrintIrpFailureInfo(e, log);
                }
            });
        }

        //Get attributes.
        Dictionary<string, string> GetDeviceAttributes(SasDbContext dbCtx)
        {
            // Returns this device's stored attributes, with empty values dropped and keys sorted.
            // Only when no row exists for _id does it fall back to the machine's current
            // attributes from the parent.
            log.Info("Preparing device attributes...");
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            // The filter uses _id, which stays 0 when the view was built from something other than
            // a Device.
            var dbAttributes = dbCtx.Attributes
                                .Where(x => x.DeviceId == _id);

            if (dbAttributes.Count() > 0)
            {
                // Dictionary.Add throws ArgumentException if two stored rows share a name for the
                // same device.
                dbAttributes.ToList().ForEach((Attribute attr) =>
                {
                    attributes.Add(attr.Name, attr.Value);
                });

                // Filtering happens after the copy, so a stored attribute whose value is empty is
                // left out of the result but stays in the table.
                return attributes.Where(f => f.Value.IsNotNullNorEmpty()).OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            }
            else
            {
                return GetDeviceAttributesModel();
            }
        }
        Dictionary<string, string> GetDeviceAttributesModel()
        {
            // Maps the parent's DeviceAttribute object onto ten fixed attribute keys.
            DeviceAttribute deviceAttribute = _parentAction.GetDeviceAttributes();
            var devAttrs = new Dictionary<string, string>()
                            {
                                { AttributeConstants.ATTR_DEVICENAME, deviceAttribute.DeviceName },
                                { AttributeConstants.ATTR_VENDORDEVICEID, deviceAttribute.VendorDeviceId },
                                { AttributeConstants.ATTR_SERIALNUMBER, deviceAttribute.SerialNumber },
                                { AttributeConstants.ATTR_MAC, deviceAttribute.MacAddress },
                                { AttributeConstants.ATTR_MODELNAME, deviceAttribute.ModelName },
                                { AttributeConstants.ATTR_OSNAME, deviceAttribute.OSName },
                                { AttributeConstants.ATTR_OSVERSION, deviceAttribute.OSVersion },
                                { AttributeConstants.ATTR_MANUFACTURERNAME, deviceAttribute.ManufacturerName },
                                { AttributeConstants.ATTR_PROCESSORDETAILS, deviceAttribute.ProcessorDetails },
                                { AttributeConstants.ATTR_DOMAINJOINED, deviceAttribute.DomainJoined.ToString() },
                            }.Where(f => f.Value.IsNotNullNorEmpty());

            // Empty values are removed before sorting. For example, a machine with no MAC gives
            // nine keys and no ATTR_MAC entry.
            return devAttrs.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
        }


        //A. Create or update device attributes to IRP 
        // 1. Store device attributes to local db
        // 2. Prepare attributes
        // 3. Try update. If not found try register.
        // 4. Update attributes from server to local db.
        // 5. Update device status as pending.
        Device CreateOrUpdateDevice()
        {
            // One context is used for the whole registration, and it is passed to the helpers so
            // their writes share it.
            using (SasDbContext dbCtx = new(true))
            {
                log.Info("Preparing and syncing device info to server...");


                //Get device attribute models.
                var deviceAttrs = GetDeviceAttributes(dbCtx);
                // Attributes must be set before the node is built below, because the node reads
                // its id, name, MAC and serial number from this dictionary. Empty values were
                // dropped from it, so a missing MAC or serial number is sent empty.
                _dispatcher.Invoke(() => Attributes = deviceAttrs);

                //Build Node Payload
                Device deviceModel = new();

                // The node id and name use the indexer, so a missing vendor device id or device
                // name throws KeyNotFoundException before any server call. MAC and serial number
                // fall back to empty.
                var nodeInfo = new IRP.Common.Node
                {
                    Status = default(IRP.Common.Enumerator.NodeStatus),
                    Id = Attributes[AttributeConstants.ATTR_VENDORDEVICEID],
                    Name = Attributes[AttributeConstants.ATTR_DEVICENAME],
                    MacId = Attributes.GetValueOrDefault(AttributeConstants.ATTR_MAC, string.Empty),
                    SerialNumber = Attributes.GetValueOrDefault(AttributeConstants.ATTR_SERIALNUMBER, string.Empty),
                    Attributes = new List<IRP.Common.Attribute>()
                };

                // Every attribute in the dictionary is sent as a node attribute, including the id
                // and name already set on the node.
                Attributes.ToList().ForEach((KeyValuePair<string, string> attribute) =>
                {
                    var irpAttribute = new IRP.Common.Attribute()
                    {
                        Name = attribute.Key,
                        Value = attribute.Value,
                    };

                    nodeInfo.Attributes.Add(irpAttribute);
                });

                //Update device attributes to storage.
                UpdateDeviceAttributesToDb(dbCtx, Attributes);

                //Update to server
                try
                {
                    // GetDevice runs before UpdateNode. If either call throws
                    // ObjectNotFoundException, the node is registered instead, and the device is
                    // read back after registration.
                    deviceModel = GetDevice();
                    _irpClient.UpdateNode(nodeInfo, logCsrResponse: false);

                    log.Info("Successfully updated node to server");
                }
                catch (IRP.Common.CustomException.ObjectNotFoundException)
                {
                    _irpClient.RegisterNode(nodeInfo, logCsrResponse: false);

                    log.Info("Successfully registered node to server");

                    deviceModel = GetDevice();
                }
                catch (Exception e)
                {
                    // Any other server failure propagates out of this method to RegisterDevice,
                    // which maps it to a failure view state.
                    throw e;
                }

                //Verify Device Attributes and update.
                VerifyAndUpdateDeviceAttributes(dbCtx);

                //Update Device to sqlite.
                UpdateDeviceToDb(dbCtx, DeviceStatus.PENDING);

                // The returned status is the server's own, and RegisterDevice branches on it. The
                // local row was written as PENDING above even when the server says APPROVED;
                // ActivateDevice later rewrites it as ACTIVE.
                return deviceModel;
            }
        }

        /// <summary>
        /// Builds the effective device status from the server node and the local certificate. It
        /// also pushes server attributes and the new status into the local database.
        /// </summary>
        DeviceStatus SyncDevice()
        {
            Device device = GetDevice();

            if (device != null)
            {
                // The renewal threshold comes from the parent's DEV_AUTH profile, with 30 days
                // when none exists.
                var profileData = _parentAction.GetProfiles().Where(x => x.CertificateType == Security.CertificateType.DEV_AUTH).FirstOrDefault();
                var renewalDays = profileData?.RenewalThreshold ?? 30;

                // Waiting on Result blocks this worker thread until the certificate status
                // reflects the renewal window, so the comparison below sees the updated value.
                _ = Certificate?.UpdateStatus(renewalDays).Result;

                // When the server reports ACTIVE and a certificate exists, the status is derived
                // from the certificate's status through EnumMapping. This is how a certificate
                // inside its renewal window turns an active device into one that can be activated
                // again. Otherwise the server status is used as is.
                var currentDeviceStatus = device.Status == DeviceStatus.ACTIVE &&
                                            Certificate != null ? (DeviceStatus)EnumMapping.ToDeviceStatus[Certificate.Status] : device.Status;

                // Hands the owner account back to the parent so other views see the product
                // statuses updated by this view.
                _parentAction.UpdateCurrentAccount(Owner);

                // A separate context is opened here because SyncDevice is called from the tasks
                // without one.
                using (SasDbContext dbCtx = new(true))
                {
                    //Verify and update device attributes.
                    VerifyAndUpdateDeviceAttributes(dbCtx);

                    //Update device to db.
                    UpdateDeviceToDb(dbCtx, currentDeviceStatus);
                }

                return currentDeviceStatus;
            }

            // A null device yields INACTIVE, which the constructor's rule would treat as a device
            // still needing registration.
            return DeviceStatus.INACTIVE;
        }


        /// <summary>
        /// Reads the node by the vendor device id held in Attributes, so attributes must be loaded
        /// first.
        /// </summary>
        Device GetDevice()
        {
            try
            {
                IRP.Common.Node irpDevice = _irpClient.GetNode(Attributes[AttributeConstants.ATTR_VENDORDEVICEID], false);

                // The mapping result may be null. In that case the view's current DeviceStatus is
                // kept, so a server status with no device counterpart leaves the status unchanged.
                var deviceStatus = (DeviceStatus)(EnumMapping.ToDeviceStatus[irpDevice.Status] ?? DeviceStatus);

                // Product and owner come from this view, not from the server.
                var device = new Device
                {
                    DeviceName = irpDevice.Name,
                    DeviceId = irpDevice.Id,
                    Product = Product,
                    Status = deviceStatus,
                    UserId = _owner.Id
                };

                log.Info("Successfully obtained node from server");

                return device;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Treats the server's attribute list as authoritative. It writes that list into the local
        /// table and then reloads from the table so the view gets the filtered, sorted set.
        /// </summary>
        void VerifyAndUpdateDeviceAttributes(SasDbContext dbCtx)
        {
            try
            {
                // ToDictionary throws if the server returns two attributes with the same name.
                Dictionary<string, string> irpAttributes = _irpClient
                                                        .GetNode(Attributes[AttributeConstants.ATTR_VENDORDEVICEID], false)
                                                        .Attributes
                                                        .ToDictionary(x => x.Name, x => x.Value);

                // This is an upsert only. Local attribute names the server no longer has remain in
                // the table and reappear on reload.
                UpdateDeviceAttributesToDb(dbCtx, irpAttributes);

                Dictionary<string, string> attrs = GetDeviceAttributes(dbCtx);

                _dispatcher.Invoke(() =>
                {
                    // The old dictionary is emptied before the new one is assigned, so any code
                    // still holding the previous reference sees it empty.
                    Attributes.Clear();
                    Attributes = attrs;
                });

                log.Info("Successfully obtained node attributes from server");
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// The row is found by Product and owner, not by _id. If no such row exists, nothing is
        /// written and no error is raised.
        /// </summary>
        void UpdateDeviceToDb(SasDbContext dbCtx, DeviceStatus currentStatus)
        {
            //Store Device in db.
            Device device = dbCtx.Devices
                                  .Where(x => x.Product == Product && x.UserId == _owner.Id)
                                  .FirstOrDefault();

            if (device != null)
            {
                device.ModifiedTime = DateTime.UtcNow;
                device.Status = currentStatus;

                _ = dbCtx.SaveChanges();

                log.Info("Successfully updated device status to database");
            }
        }
        /// <summary>
        /// Inserts or updates one row per key for device _id and saves once at the end. Keys absent
        /// from the dictionary are not deleted.
        /// </summary>
        void UpdateDeviceAttributesToDb(SasDbContext dbCtx, Dictionary<string, string> attributes)
        {
            attributes.ToList().ForEach((KeyValuePair<string, string> attr) =>
            {
                DateTime dateTime = DateTime.UtcNow;

                var attributeModel = new Attribute
                {
                    DeviceId = _id,
                    Name = attr.Key,
                    Value = attr.Value,
                    CreatedTime = dateTime,
                    ModifiedTime = dateTime
                };

                // Each lookup queries the database. Rows added earlier in this loop are not saved
                // yet and so are not found, which is harmless only because dictionary keys are
                // unique.
                Attribute existingAttribute = dbCtx.Attributes
                                                .Where(x => x.DeviceId == _id && x.Name == attributeModel.Name)
                                                .FirstOrDefault();

                if (existingAttribute == null)
                {
                    _ = dbCtx.Attributes.Add(attributeModel);
                }
                else
                {
                    // A row whose value is unchanged keeps its ModifiedTime, so only real changes
                    // move it.
                    if (existingAttribute.Value != attr.Value)
                    {
                        existingAttribute.Value = attr.Value;
                        existingAttribute.ModifiedTime = DateTime.UtcNow;
                    }
                }
            });

            _ = dbCtx.SaveChanges();

            log.Info("Successfully updated device attributes to database");

        }

        //Activate device
        (X509Certificate2 certificate, int renewalOffset) ActivateDevice()
        {
            // Requests and installs a device certificate and records it. It returns the
            // certificate with the profile's renewal threshold, which callers pass to
            // UpdateStatus.
            using (SasDbContext dbCtx = new(true))
            {
                //Get profile data
                Profile profile = GetProfiles().Where(x => x.CertificateType == Security.CertificateType.DEV_AUTH)
                                               .FirstOrDefault();

                // Without a DEV_AUTH profile in the local database, activation stops with an
                // exception before any key or CSR work.
                if (profile == null)
                {
                    throw new Exception("Unable to find suitable profile for device certificate.");
                }

                //Certificate storage preparation
                ICertStorage certStorage = PrepareCertStorage(profile);

                //User info
                IRP.Common.User irpUser = _irpClient?.GetUser(_owner.UserId, false);

                //Prepare subject name
                X500DistinguishedName subjectName = PrepareSubjectName(irpUser);

                //Generate CSR
                var uuid = Attributes[AttributeConstants.ATTR_VENDORDEVICEID].Replace(" ", "").Trim();
                // Spaces are removed from the vendor id, the model and the owner's domain. For
                // example, vendor id "AB 12", model "X 1" and domain "dom" give the DNS name
                // "AB12.X1._device.dom". A missing model key throws KeyNotFoundException.
                var model = Attributes[AttributeConstants.ATTR_MODELNAME].Replace(" ", "").Trim();
                var domain = _owner.Domain.Replace(" ", "").Trim();
                var subjectAlternateValue = uuid + "." + model + "._device." + domain;

                log.Info("Generating CSR...");
                // The CSR is generated by the same storage object that later imports and installs
                // the response. Import and Install must therefore run on this instance.
                string csr = certStorage.GenerateCSR(subjectName: subjectName,
                                                     keyBits: CertificateConstants.KEY_BITS,
                                                     email: Owner.Email,
                                                     upn: irpUser.Upn,
                                                     generalName: subjectAlternateValue,
                                                     nameType: System.Security.Cryptography.X509Certificates.X509NameType.DnsName,
                                                     certificateType: profile.CertificateType);

                // Request Certificate
                log.Info($"Requesting certificate for device {Name}");
                // The request is keyed by the unspaced vendor device id and the profile name; the
                // PEM text of the CSR is sent as UTF-8 bytes.
                var irpResponse = _irpClient.RequestNewCertificate(csrBinary: Encoding.UTF8.GetBytes(csr),
                                                                   uuid: Attributes[AttributeConstants.ATTR_VENDORDEVICEID],
                                                                   profileName: profile.ProfileName,
                                                                   certificateType: null,
                                                                   clientCertificateExpirationDays: null,
                                                                   logCsrResponse: false);

                // Import Certificate 
                log.Info($"Preparing certificate for device {Name}");
                certStorage.Import(irpResponse.RawContent, "");

                // Install Certificate
                log.Info($"Installing certificate for device {Name}");
                // The certificate is installed as exportable.
                certStorage.Install("", exportable: true);

                //Update Certificate to DB
                UpdateCertificate(dbCtx, irpResponse.XCert);

                //Verify for device certificate and schedule notifications
                VerifyAndScheduleNotifications(dbCtx, profile.RenewalThreshold);

                //Update Device to DB
                UpdateDeviceToDb(dbCtx, DeviceStatus.ACTIVE);

                // This runs after the certificate row is saved and before the device is marked
                // ACTIVE.
                log.Info($"Successfully generated device certificate for device {Name}, Owner : {OwnerName}");

                // UpdateCertificate must run before VerifyAndScheduleNotifications, because the
                // scheduler reads the newest certificate row for this device.
                return (irpResponse.XCert, profile.RenewalThreshold);
            }
        }
        /// <summary>
        /// The store type is chosen by an exact keystore-name match: only "CSP/CNG Keystore"
        /// selects CSPCertStorage, and any other name selects OSCertStorage. Both are set to
        /// in-memory mode.
        /// </summary>
        ICertStorage PrepareCertStorage(Profile deviceAuthProfile)
        {
            log.Info("Preparing certificate storage...");
            ICertStorage certStorage = null;

            if (deviceAuthProfile.KeystoreName == "CSP/CNG Keystore")
            {
                certStorage = new CSPCertStorage();
            }
            else
            {
                certStorage = new OSCertStorage();
            }
            certStorage.InMemory = true;
            log.Info($"InMemory : {certStorage.InMemory}");

            return certStorage;
        }
        /// <summary>
        /// Builds the subject DN from the server's user record in the fixed order CN, E, the
        /// user-id attribute, O, OU, ST, L, C, skipping empty fields. For example, a name "A B" and
        /// country "US" with nothing else give CN="A B",C="US".
        /// </summary>
        X500DistinguishedName PrepareSubjectName(IRP.Common.User user)
        {
            log.Info("Preparing subject name...");
            StringBuilder sb = new StringBuilder();

            if (user.Name.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("CN", user.Name)},");

            if (user.EmailAddress.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("E", user.EmailAddress)},");

            if (user.Id.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("0.9.2342.19200300.100.1.1", user.Id)},");

            if (user.Organization.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("O", user.Organization)},");

            if (user.OrganizationUnit.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("OU", user.OrganizationUnit)},");

            if (user.StateOrProvince.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("ST", user.StateOrProvince)},");

            if (user.Locality.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("L", user.Locality)},");

            if (user.CountryCode.IsNotNullNorEmpty())
                sb.Append($"{PrepareSubjectNameSingle("C", user.CountryCode)},");

            log.Debug($"DN : {sb}");

            // Each part was appended with a trailing comma, so only the last comma is trimmed. If
            // every field is empty the DN string is empty.
            return new X500DistinguishedName(sb.ToString().TrimEnd(','), X500DistinguishedNameFlags.ForceUTF8Encoding);
        }
        string PrepareSubjectNameSingle(string property, string value)
        {
            // Empty values give an empty string; the caller has already skipped them.
            if (!value.IsNotNullNorEmpty())
            {
                return string.Empty;
            }

            // Quoted, with inner quotes doubled, so a comma or other special character stays in
            // the value.
            return property + "=\"" + value.Replace("\"", "\"\"") + "\"";
        }

        //Update Certificate to DB.
        void UpdateCertificate(SasDbContext dbCtx, X509Certificate2 x509Cert)
        {
            //Check certificate status
            X509ChainStatus chainStatus = default;
            // The chain check yields the status that is stored with the row; chainStatus is passed
            // by reference to receive chain detail.
            var certStatus = x509Cert.ValidateComplete(ref chainStatus);

            //Build model for data access
            var dateTime = DateTime.UtcNow;
            // The issuer is recorded as a Base64 SHA-256 hash of the issuer DN bytes, alongside
            // the serial number and validity window.
            var certModel = new Certificate()
            {
                CreatedTime = dateTime,
                ModifiedTime = dateTime,
                Status = certStatus,
                DeviceId = _id,
                SerialNumber = x509Cert.SerialNumber,
                IssuerDNHash = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(x509Cert.IssuerName.RawData)),
                ValidFrom = x509Cert.NotBefore,
                ValidTo = x509Cert.NotAfter,
                Content = x509Cert.RawData,
                TokenId = new byte[0],
            };

            // Each activation inserts a new row and leaves older certificates in place. Readers
            // pick the newest by CreatedTime.
            _ = dbCtx.Certificates.Add(certModel);
            _ = dbCtx.SaveChanges();

            log.Info("Successfully inserted certificate to database");
        }

        /// <summary>
        /// Copies every stored profile into a list, so the context can be disposed before the
        /// caller filters it.
        /// </summary>
        List<Profile> GetProfiles()
        {
            List<Profile> currProfileList = new List<Profile>();

            using (SasDbContext dbCtx = new(true))
            {
                dbCtx.Profiles.ToList().ForEach((x) =>
                {
                    currProfileList.Add(x);
                });
            }

            return currProfileList;
        }
        /// <summary>
        /// Computes reminder times around a certificate's expiry day at 11:00 local time. Up to
        /// three reminders fall within the renewal window, plus one a week after expiry.
        /// </summary>
        DateTime[] GetNotificationTime(int renewalPeriod, DateTime certExpirationTime)
        {
            DateTime notificationStartTime = new DateTime(certExpirationTime.Year, certExpirationTime.Month, certExpirationTime.Day, 11, 00, 00, DateTimeKind.Local);
            DateTime currTime = DateTime.Now;

            // If expiry day plus seven days is already past, no reminders are produced.
            if (DateTime.Compare(notificationStartTime.AddDays(7), currTime) < 0)
            {
                return new DateTime[] { };
            }

            // The window opens renewalPeriod days before the expiry day but never earlier than
            // now.
            DateTime scheduleStartTime = notificationStartTime.AddDays(-renewalPeriod);
            if (DateTime.Compare(scheduleStartTime, currTime) < 0)
            {
                scheduleStartTime = currTime;
            }

            // Whole days in the window plus one. For example, with 30 renewal days and a window
            // starting in the past's future, 30 days give 31.
            var dayDiff = (notificationStartTime - scheduleStartTime).Days + 1;
            int dayInterval = 1;
            int maximumNotificationCount = 3;

            //Build notification day difference
            if (dayDiff > maximumNotificationCount)
            {
                // With 31 days, integer division gives an interval of 10, and the count is capped
                // at 3.
                dayInterval = dayDiff / maximumNotificationCount;
                dayDiff = maximumNotificationCount;
            }

            // One extra slot is reserved for the after-expiry reminder.
            DateTime[] triggerTime = new DateTime[dayDiff + 1];
            int daysBefore = 0;

            // Reminders step backwards from the expiry day. With interval 10 they fall on the
            // expiry day, 10 days before and 20 days before. With two days in the window and
            // interval 1, they fall on the expiry day and one day before.
            for (int i = 0; i < dayDiff; i++)
            {
                triggerTime[i] = notificationStartTime.AddDays(-daysBefore);
                daysBefore += dayInterval;
            }

            //Build final day notification for certificate expiration.
            triggerTime[dayDiff] = notificationStartTime.AddDays(7);

            // For the 30-day example the result has four entries: expiry day, minus 10, minus 20
            // and plus 7 days.
            return triggerTime;
        }
        /// <summary>
        /// Schedules one toast whose button carries the toast id, the owner's Id and the
        /// certificate id as background-activation arguments. It returns the same toast id it was
        /// given.
        /// </summary>
        long ScheduleWindowsNotification(DateTime triggerTime, int certId, long toastId, string titleText, string msgText, string content)
        {
            ToastContentBuilder builder = new();

            builder.AddText(titleText)
                   .AddText(msgText)
                   .AddButton(
                            new ToastButton()
                                .SetContent(content)
                                .AddArgument("toastId", toastId)
                                .AddArgument("userId", _owner.Id)
                                .AddArgument("certId", certId)
                                .SetBackgroundActivation());

            builder.SetToastDuration(ToastDuration.Long);
            builder.SetToastScenario(ToastScenario.Default);

            // The toast's Id is the trigger timestamp and its Tag is the owner's UserId;
            // RemoveWindowsNotifications matches on that Tag.
            builder.Schedule(triggerTime,
                            (toast) =>
                            {
                                toast.Id = toastId.ToString();
                                toast.Tag = _owner.UserId;
                            });

            log.Info($"Successfully scheduled notification in windows. Trigger time :{triggerTime}");

            return toastId;
        }
        /// <summary>
        /// Removes every scheduled toast tagged with the owner's UserId.
        /// </summary>
        void RemoveWindowsNotifications()
        {
            // The filter looks only at the tag, so every scheduled toast carrying this owner's
            // UserId is removed, whichever certificate it was for.
            var notifier = ToastNotificationManagerCompat.CreateToastNotifier();

            //Remove scheduled notifications from windows.
            foreach (var scheduledToast in notifier.GetScheduledToastNotifications()
                                             .Where(i => i.Tag == _owner.UserId))
            {
                notifier.RemoveFromSchedule(scheduledToast);
                log.Info($"Removed scheduled notification from windows. Tag :{scheduledToast.Tag}");
            }
        }
        /// <summary>
        /// Deletes database reminders that belong to other certificates of the same device, so only
        /// the current certificate keeps rows.
        /// </summary>
        void DeleteNotifications(SasDbContext dbCtx, Certificate certItem)
        {
            // The current certificate's own reminders are kept, because its Id is excluded.
            var prevNotifications = dbCtx.Notifications.Where(x => x.CertificateId != certItem.Id &&
                                                                   dbCtx.Certificates.Any(c => c.Id == x.CertificateId && c.DeviceId == certItem.DeviceId));

            if (!prevNotifications.Any())
            {
                return;
            }

            //Remove notifications from db.
            prevNotifications.ToList().ForEach((x) =>
            {
                // Each removal is saved on its own, so a failure partway through leaves the
                // earlier deletions committed.
                dbCtx.Notifications.Remove(x);
                _ = dbCtx.SaveChanges();

                log.Info($"Removed notification {x.Id} for certificate {x.CertificateId} from database");
            });
        }
        /// <summary>
        /// Replaces the reminders for this device's newest certificate. It clears database
        /// notifications tied to this device's other certificates and removes the owner's pending
        /// Windows toasts before scheduling new ones.
        /// </summary>
        void VerifyAndScheduleNotifications(SasDbContext dbCtx, int renewalDays)
        {
            //Read current certificate
            Certificate certItem = dbCtx.Certificates.Where(a => a.DeviceId == _id)
                                                     .OrderByDescending(x => x.CreatedTime) //To fetch the latest issued certificate.
                                                     .FirstOrDefault();
            // With no certificate row for this device, nothing is cleared or scheduled.
            if (certItem == null)
            {
                return;
            }

            //Delete Notification from db
            DeleteNotifications(dbCtx, certItem);

            //Remove scheduled notification from windows
            RemoveWindowsNotifications();

            //Get schedule times for notification
            DateTime[] scheduleArray = GetNotificationTime(renewalDays, certItem.ValidTo);
            // Each trigger time gets a database row saved first and then a Windows toast. The
            // toast id is the trigger's Unix timestamp, also stored as TriggerTime.
            scheduleArray.ToList().ForEach((triggerTime) =>
            {
                //Build notification
                var toastId = triggerTime.ToUnixTimestamp();
                // TimeSpan.Days truncates toward zero. A trigger at 11:00 on the expiry day with
                // ValidTo at 15:00 gives 0 and the "today" text. A trigger ten days earlier gives
                // about -10 and the "expiring in 10" text. The after-expiry trigger gives a
                // positive value, which selects the expired title and a REQUEST button.
                var dateDiff = (triggerTime - certItem.ValidTo).Days;

                log.Debug($"Difference days between certificate validity and notification time : {dateDiff}");

                //Title : [User Name] + Certificate is expiring
                var titleText = (dateDiff > 0) ? _owner.Name + " " + Resources.EXPIRED :
                                                _owner.Name + " " + Resources.EXPIRING;

                //Message : Certificate is expiring in [Day] Day(s) / Today / Expired Days ago
                var msgText = dateDiff > 0 ? $"{Resources.EXPIREDAGO}" :
                                    dateDiff == 0 ? Resources.EXPIRINGTODAY :
                                                    string.Format(Resources.EXPIRINGIN, -dateDiff) ?? "";

                //Content
                var contentText = (dateDiff > 0) ? Resources.REQUEST : Resources.RENEW;

                //Add notification in db
                var dateTime = DateTime.UtcNow;
                // Stores the message text and trigger for the certificate and owner Id.
                var model = new Notification()
                {
                    CertificateId = certItem?.Id ?? 0,
                    UserId = _owner.Id,
                    TriggerTime = toastId,
                    CreatedTime = dateTime,
                    ModifiedTime = dateTime,
                    Message = msgText
                };

                _ = dbCtx.Notifications.Add(model);
                _ = dbCtx.SaveChanges();

                //Scheduler for windows notification
                ScheduleWindowsNotification(triggerTime,
                                            certItem.Id,
                                            toastId,
                                            titleText,
                                            msgText,
                                            contentText);
            });
        }

        /// <summary>
        /// Returns true only for a present, authenticated client. Otherwise it opens the parent's
        /// sign-in dialog with this view as callback and returns false, so the caller stops;
        /// OnAuthenticationCompleted resumes the work later.
        /// </summary>
        bool CheckIRPClientConnection()
        {
            if (_irpClient == null || !_irpClient.IsAuthenticated())
            {
                log.Warn($"Failed to connect to IRP client. Initiating authentication...");
                _parentAction.OpenAuthModel(this, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the owner account by assigning the field directly, so no Owner or OwnerName
        /// change notification is raised.
        /// </summary>
        public void OnSyncCompleted(AccountModel account)
        {
            //Get account from parent action
            _owner = account;
        }

        /// <summary>
        /// Resumes the step that was blocked by sign-in, chosen from the view state. Register and
        /// activate states restart their own action, NotStarted reruns InitiateDeviceAction, and
        /// any other state, such as Info, starts nothing.
        /// </summary>
        public void OnAuthenticationCompleted(AccountModel account)
        {
            if (DeviceViewState == DeviceViewState.RegisterBegin)
            {
                RegisterDevice();
            }
            else if (DeviceViewState == DeviceViewState.ActivateAwait)
            {
                ActivateDeviceAsync();
            }
            else if (DeviceViewState == DeviceViewState.NotStarted)
            {
                InitiateDeviceAction();
            }
        }
        public void OnCancelled()
        {
            // Requires at least one supported product on the owner. The first product's device is
            // handed to the registration view regardless of which product this view shows.
            var device = Owner.SupportedProducts.FirstOrDefault().Device;

            _parentAction.Navigate(ViewStates.Registration, device);
        }
        public void OnError(Exception exception)
        {

        }

    }
}
