/*
 * Backs the account settings screen: it shows the signed-in account, the running assembly version
 * and device details. It offers commands to return to products, compose a log or enquiry mail,
 * open an info link and resync the account. Syncing runs on a worker thread and sets IsBusy
 * through the captured UI dispatcher, which disables the back and sync commands until it ends.
 * When the remote client is missing or unauthenticated, the view model hands itself to the
 * parent's sign-in flow and resumes syncing from OnAuthenticationCompleted.
 */
using log4net;
using Secure.Auth.Suite.Windows.Infrastructure;
using Secure.Auth.Suite.Windows.Models;
using Secure.Auth.Suite.Windows.Properties;
using Secure.Auth.Suite.Windows.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Secure.Auth.Suite.Windows.ViewModel
{
    public class AccountSettingsViewModel : BindableObject, ISharedService
    {
        private bool _isBusy;
        private string _saVersion;


        private readonly ISharedAction _parentAction;
        private AccountModel _owner;
        private IRP.Client _irpClient => _parentAction.GetIrpClient();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Captured when the view model is constructed, so construction must happen on the UI
        /// thread for SyncConfiguration to marshal IsBusy and Owner updates there.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        #region Properties

        public DeviceAttribute Attributes { get; set; }
        public AccountModel Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                OnPropertyChanged(nameof(Owner));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string SAVersion
        {
            get => _saVersion;
            set
            {
                _saVersion = value;
                OnPropertyChanged(nameof(SAVersion));
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new command instance; the canExecute
        /// lambda blocks leaving while a sync holds IsBusy.
        /// </summary>
        public RelayCommand SecondaryCommand => new RelayCommand(() =>
        {
            _parentAction.Navigate(ViewStates.Products, Owner);
        }, () => !IsBusy);

        public RelayCommand<MailType> MailCommand => new RelayCommand<MailType>((MailType mailType) =>
        {
            try
            {
                log.Info("Opening mail box...");

                StringBuilder sbSysInfo = new StringBuilder();

                sbSysInfo.AppendLine(Resources.SYSINFO);
                sbSysInfo.AppendLine("Device Name : " + Attributes.DeviceName);
                sbSysInfo.AppendLine("Model Name : " + Attributes.ModelName);
                sbSysInfo.AppendLine("OS Version : " + Attributes.OSVersion);
                sbSysInfo.AppendLine("OS Name : " + Attributes.OSName);
                sbSysInfo.AppendLine("Processor Details : " + Attributes.ProcessorDetails);

                // The log name carries a four-digit year and two-digit month stamp, so only the
                // current month's log file is attached.
                string logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                    "\\Lormetia Communications\\Secure Authentication Suite\\SecureAuth_" + DateTime.Now.ToString("yyyyMM") + ".log";

                string subject = "SAS " + SAVersion + " - device_log";

                // SendLog gets the versioned subject, the system info body and the log attachment;
                // any other mail type gets the enquiry subject and an empty body.
                string mailSubject = mailType == MailType.SendLog ? subject : Resources.SUPPORTENQUIRY;
                string mailContent = mailType == MailType.SendLog ? sbSysInfo.ToString() : string.Empty;

                using SmtpClient client = new SmtpClient();

                // A fresh, randomly named temp folder holds nothing else, so after Send it
                // contains only the written message, which files[0] then picks up.
                string pickupDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(pickupDirectory);

                var dInfo = new DirectoryInfo(pickupDirectory);

                // With a pickup directory, Send writes the message as an .eml file instead of
                // contacting a server.
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = pickupDirectory;

                using MailMessage msg = new MailMessage(Owner.Email, Owner.ContactEmail, mailSubject, mailContent);
                if (mailType == MailType.SendLog)
                    msg.Attachments.Add(new Attachment(logPath));

                // X-Unsent asks mail clients that honor it to open the file as an editable draft
                // rather than as a received message.
                msg.Headers.Add("X-Unsent", "1");
                client.Send(msg);

                FileInfo[] files = dInfo.GetFiles();
                // Shell execute opens the written file with whatever program is registered for its
                // type.
                Process outlookProc = new Process
                {
                    StartInfo = new ProcessStartInfo(files[0].FullName)
                    {
                        UseShellExecute = true
                    }
                };
                outlookProc.Start();
            }
            catch (Exception ex)
            {
                log.Error($"Failed to open mail item {ex.Message}, {ex}");

                if (mailType == MailType.SendLog)
                    MessageBox.Show(Resources.MAILBOXFAILURE + ex.Message, Resources.ERRORREPORT, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        });

        public RelayCommand<string> InfoCommand => new RelayCommand<string>((string url) =>
        {
            Process.Start("explorer.exe", url);
        });

        public RelayCommand SyncConfigurationCommand => new RelayCommand(() =>
        {
            SyncConfiguration();
        }, () => !this.IsBusy);

        #endregion

        public AccountSettingsViewModel(ISharedAction parentAction, object model)
        {
            _parentAction = parentAction;
            this.Owner = model as AccountModel;
            this.SAVersion = $"v{Assembly.GetExecutingAssembly().GetName()?.Version?.ToString() ?? "1.0.0.0"}";
            this.Attributes = _parentAction.GetDeviceAttributes();
        }

        private void SyncConfiguration()
        {
            Task.Run(() =>
            {
                // IsBusy is bound and feeds the commands' canExecute, so it is set through the
                // dispatcher rather than from this worker thread.
                _dispatcher.Invoke(() => IsBusy = true);

                if (!CheckIRPClientConnection())
                {
                    _dispatcher.Invoke(() => IsBusy = false);
                    return;
                }

                try
                {
                    log.Info("Initiating sync account configuration...");
                    // The sync must finish before GetCurrentAccount is called so that Owner is
                    // refreshed with the synced data; failures are logged and swallowed.
                    _parentAction.SyncAccount();
                    _dispatcher.Invoke(() => Owner = _parentAction.GetCurrentAccount());

                    log.Info("Completed sync account configuration.");
                }
                catch (Exception ex)
                {
                    ex.PrintIrpFailureInfo(log);
                    log.Warn("Failed while syncing account configuration. " + ex.Message);
                }

                // Reached after both success and a caught failure, so the commands become usable
                // again either way.
                _dispatcher.Invoke(() => IsBusy = false);
            });
        }

        private bool CheckIRPClientConnection()
        {
            // On a false result the caller stops; a completed sign-in calls
            // OnAuthenticationCompleted, which restarts the sync.
            if (_irpClient == null || !_irpClient.IsAuthenticated())
            {
                log.Warn("Failed to connect to IRP client. Initiating authentication...");
                _parentAction.OpenAuthModel(this, false);
                return false;
            }

            return true;
        }

        #region ISharedService

        public void OnAuthenticationCompleted(AccountModel account)
        {
            this.SyncConfiguration();
        }

        public void OnCancelled()
        {
            _parentAction.Navigate(ViewStates.Settings, Owner);
        }

        public void OnError(Exception exception)
        {
        }
        #endregion
    }
}
