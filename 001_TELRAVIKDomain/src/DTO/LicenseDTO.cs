using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Wraps a License for display, as UserDTO wraps a User.
    /// </summary>
    public class LicenseDTO
    {
        public LicenseDTO(License license)
        {
            License = license;
        }

        public License License { get; }
    }
}
