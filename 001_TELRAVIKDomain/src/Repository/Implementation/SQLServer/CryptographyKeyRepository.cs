using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;
using System.Data.SqlClient;
using TELRAVIK.Domain.Exceptions;
using System.Data.Common;
using TELRAVIK.Domain.DTO;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// Has no members; any behaviour comes from the base class.
    /// </summary>
    public class CryptographyKeyRepository : SQLServerBaseRepository, ICryptographyKeyRepository
    {     
    }

}
