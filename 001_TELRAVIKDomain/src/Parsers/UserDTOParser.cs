/*
 * Wraps domain users in UserDTO objects through the UserDTO constructor, either one user or a
 * whole collection; the collection overload keeps enumeration order and returns an empty list when
 * given null.
 */
using TELRAVIK.Domain.DTO;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Parsers
{
    public static class UserDTOParser
    {
        public static UserDTO Parse(Models.User user)
        {
            UserDTO lex = new UserDTO(user);
            return lex;
        }

        public static ICollection<UserDTO> Parse(ICollection<Models.User> list)
        {
            ICollection<UserDTO> lex = new List<UserDTO>();
            if (list != null)
            {
                foreach (var user in list)
                {
                    UserDTO dto = new UserDTO(user);
                    lex.Add(dto);
                }
            }
            return lex;
        }
    }
}
