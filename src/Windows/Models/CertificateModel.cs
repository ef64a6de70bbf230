/*
 * A bindable view model for an X509 certificate. The constructor copies the validity dates, serial
 * number, alternative-name values and subject and issuer name parts into string properties,
 * putting "-" in place of any empty value, and stores the status the caller passes in. Each setter
 * raises a property-changed notification so bound views refresh. UpdateStatus works out the status
 * again on a thread-pool task and assigns it through the dispatcher captured when the instance was
 * created.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Threading;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Windows.Infrastructure;

namespace Secure.Auth.Suite.Windows.Models
{
    public class CertificateModel : BindableObject
    {
        private SubjectName _issuer;
        private SubjectName _subject;
        private CertificateValidity _status;
        private string _validFrom;
        private string _validTo;
        private string _serialNumber;
        private string _dnsName;
        private string _rfc822Name;
        private string _upn;
        /// <summary>
        /// Captured from whichever thread constructs the instance, and UpdateStatus sends the
        /// Status assignment to it. If the model is built on a background thread, updates go to
        /// that thread's dispatcher rather than the UI's.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public SubjectName Issuer
        {
            get => _issuer;
            set
            {
                _issuer = value;
                OnPropertyChanged(nameof(Issuer));
            }
        }

        public SubjectName Subject
        {
            get => _subject;
            set
            {
                _subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }

        public string ValidTo
        {
            get => _validTo;
            set
            {
                _validTo = value;
                OnPropertyChanged(nameof(ValidTo));
            }
        }

        public string ValidFrom
        {
            get => _validFrom;
            set
            {
                _validFrom = value;
                OnPropertyChanged(nameof(ValidFrom));
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        public string DNSName
        {
            get => _dnsName;
            set
            {
                _dnsName = value;
                OnPropertyChanged(nameof(DNSName));
            }
        }

        public string RFC822Name
        {
            get => _rfc822Name;
            set
            {
                _rfc822Name = value;
                OnPropertyChanged(nameof(RFC822Name));
            }
        }

        public string UPN
        {
            get => _upn;
            set
            {
                _upn = value;
                OnPropertyChanged(nameof(UPN));
            }
        }

        public CertificateValidity Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// The empty default certificate is replaced by the constructor argument. GetStatus
        /// validates whatever certificate this property holds at the time it runs.
        /// </summary>
        public X509Certificate2 X509Cert { get; set; } = new X509Certificate2();

        public CertificateModel(X509Certificate2 x509Cert, CertificateValidity status)
        {
            X509Cert = x509Cert;
            // Both dates are formatted with the current culture's default DateTime format, so the
            // displayed text depends on the machine's regional settings.
            ValidFrom = x509Cert.NotBefore.ToString().IsNullOrEmpty() ? "-" : x509Cert.NotBefore.ToString();
            ValidTo = x509Cert.NotAfter.ToString().IsNullOrEmpty() ? "-" : x509Cert.NotAfter.ToString();
            SerialNumber = x509Cert.SerialNumber.IsNullOrEmpty() ? "-" : x509Cert.SerialNumber;
            // The helpers from Common.Extensions are called twice whenever their value is
            // non-empty: once for the test and once for the assignment.
            DNSName = x509Cert.DNSName().IsNullOrEmpty() ? "-" : x509Cert.DNSName();
            RFC822Name = x509Cert.RFC822Name().IsNullOrEmpty() ? "-" : x509Cert.RFC822Name();
            UPN = x509Cert.UPN().IsNullOrEmpty() ? "-" : x509Cert.UPN();

            Subject = new SubjectName
            {
                Email = x509Cert.Email().IsNullOrEmpty() ? "-" : x509Cert.Email(),
                CommonName = x509Cert.CommonName().IsNullOrEmpty() ? "-" : x509Cert.CommonName(),
                Organization = x509Cert.Organization().IsNullOrEmpty() ? "-" : x509Cert.Organization(),
                OrganizationUnit = x509Cert.OrganizationUnit().IsNullOrEmpty() ? "-" : x509Cert.OrganizationUnit(),
                Country = x509Cert.Country().IsNullOrEmpty() ? "-" : x509Cert.Country(),
                Locality = x509Cert.Locality().IsNullOrEmpty() ? "-" : x509Cert.Locality()
            };

            // Uses the same extraction as Subject, but passes true to each helper and stores the
            // results as Issuer.
            Issuer = new SubjectName
            {
                Email = x509Cert.Email(true).IsNullOrEmpty() ? "-" : x509Cert.Email(true),
                CommonName = x509Cert.CommonName(true).IsNullOrEmpty() ? "-" : x509Cert.CommonName(true),
                Organization = x509Cert.Organization(true).IsNullOrEmpty() ? "-" : x509Cert.Organization(true),
                OrganizationUnit = x509Cert.OrganizationUnit(true).IsNullOrEmpty() ? "-" : x509Cert.OrganizationUnit(true),
                Country = x509Cert.Country(true).IsNullOrEmpty() ? "-" : x509Cert.Country(true),
                Locality = x509Cert.Locality(true).IsNullOrEmpty() ? "-" : x509Cert.Locality(true)
            };            
            Status = status;
        }

        /// <summary>
        /// The task always completes with true after Status has been assigned. validityOffset is a
        /// number of days added to the current time. Dispatcher.Invoke blocks the task until the UI
        /// thread runs the assignment, so a caller on that thread should await the task rather than
        /// wait on it synchronously.
        /// </summary>
        public Task<bool> UpdateStatus(int validityOffset = 0)
        {
            return Task.Run(() =>
            {
                var currentStatus = GetStatus(validityOffset);
                _dispatcher.Invoke(() =>
                {
                    Status = currentStatus;
                });

                return true;
            });
        }

        private CertificateValidity GetStatus(int validityOffset)
        {
            X509ChainStatus status = default;
            // The result of ValidateComplete is cast straight to CertificateValidity, so its
            // numeric values must match the enum's members.
            var certStatus = (CertificateValidity)X509Cert.ValidateComplete(ref status);
            // Only a VALID result is refined by the expiry checks. Any other result is returned
            // unchanged.
            if (certStatus == CertificateValidity.VALID)
            {
                // Example: with validityOffset 30 and NotAfter ten days from now, NotAfter falls
                // before now plus 30 days, so the status becomes EXPIRING.
                if (X509Cert.NotAfter < DateTime.Now.AddDays(validityOffset))
                {
                    certStatus = CertificateValidity.EXPIRING;
                }
                else if (X509Cert.NotAfter < DateTime.Now)
                {
                    certStatus = CertificateValidity.EXPIRED;
                }
            }

            return certStatus;
        }
    }
}
