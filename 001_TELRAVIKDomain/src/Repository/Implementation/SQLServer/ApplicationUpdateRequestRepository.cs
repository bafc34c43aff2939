using System.Data.SqlClient;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Exceptions;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// Uses the base SQL Server connection handling.
    /// </summary>
    public class ApplicationUpdateRequestRepository : SQLServerBaseRepository, IApplicationUpdateRequestRepository
    {
    }
}
