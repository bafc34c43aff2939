/*
 * Declares SQL Server writes and deletions of password history for a user id. Each one runs inside
 * a caller-supplied SqlConnection and SqlTransaction.
 */
namespace TELRAVIK.Domain.Repository
{
    using System.Data.SqlClient;

    public interface IUserPasswordHistoryRepository
    {
        void PasswordHistory(int userId, string password, bool isSystemPassword, SqlConnection conn, SqlTransaction trans);

        void DeletePasswordHistory(int userId, SqlConnection conn, SqlTransaction trans);

        void DeleteOlderPasswordHistory(int userId, SqlConnection conn, SqlTransaction trans);
    }
}
