/*
 * Wraps a User and reads its Profile and Status as description text through
 * EnumUtil.GetDescription.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.DTO
{
    public class UserDTO
    {
        public UserDTO(User user)
        {
            User = user;
        }

        public User User { get; set; }
        /// <summary>
        /// Reads User on every get, so a null User makes this throw.
        /// </summary>
        public string Profile => EnumUtil.GetDescription(User.Profile);
        public string Status => EnumUtil.GetDescription(User.Status);
    }
}
