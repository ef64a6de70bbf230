/*
 * Holds six settable string parts of a subject name, such as common name, organization and
 * country; each starts as null.
 */
namespace Secure.Auth.Suite.Windows.Models
{
    public class SubjectName
    {
        public string CommonName { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string Country { get; set; }
        public string Locality { get; set; }
        public string Email { get; set; }
    }
}
