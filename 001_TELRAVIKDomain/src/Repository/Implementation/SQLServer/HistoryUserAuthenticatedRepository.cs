using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Interface;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// SQL Server variant of the authenticated-user history repository. This class declares no
    /// members of its own.
    /// </summary>
    public class HistoryUserAuthenticatedRepository : SQLServerBaseRepository, IHistoryUserAuthenticatedRepository
    {
    }
}
