/*
 * Keeps the FoodUpdate table of a SQL Server database, which holds a food data text with its list,
 * group and decimal separators and a pair of version numbers. Create runs its steps in one
 * transaction. It reads the stored versions with GetLastVersionCmd, removes every row with
 * DeleteCmd, refuses the save when the caller's NutrientVersion differs from the stored one, and
 * then inserts one new row with the next version. In this way Create replaces whatever the table
 * held. Get and GetLastVersion each open their own connection and read one row ordered by version,
 * ascending or descending. CreateVersionCmd, DeleteCmd and GetLastVersionCmd run on a connection
 * the caller opens and owns.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Data.SqlClient;
using System.Data.Common;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// The methods that take a DbConnection cast it to SqlConnection, and the transaction to
    /// SqlTransaction, so only SQL Server objects may be passed to them. The other methods build a
    /// connection of their own from _connectionName through the base class.
    /// </summary>
    public class FoodUpdateRepository : SQLServerBaseRepository, IFoodUpdateRepository
    {
        /// <summary>
        /// Saves foodUpdate as the table's new content and writes the generated key back to its Id.
        /// The caller must pass the NutrientVersion it last read. With a stored row at
        /// MatrizVersion 3 and NutrientVersion 7, a caller passing 7 is saved as 3 and 8. A caller
        /// still passing 6 gets a ValidationException, and the table is left as it was. SQL errors
        /// leave as RepositoryException, or as DuplicateKeyRepositoryException for a key violation.
        /// </summary>
        public void Create(FoodUpdate foodUpdate)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                // Covers Open, BeginTransaction and the rethrow below, turning each SqlException
                // into a repository exception. ValidationException and the RepositoryException
                // from GetLastVersionCmd are not SqlExceptions, so they pass through unchanged.
                try
                {
                    conn.Open();
                    // Every read and write below shares this transaction. Any exception that
                    // leaves this block before Commit disposes the SqlTransaction uncommitted, and
                    // disposing an uncommitted SqlTransaction rolls it back. That rollback is what
                    // undoes the delete when the save is refused.
                    using (SqlTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Stamped in UTC before any check, so the caller's object carries the
                            // new time even when the save is refused afterwards.
                            foodUpdate.LastUpdate = DateTime.UtcNow;
                            // Read inside the transaction and before the delete; null means the
                            // table had no rows. A SQL failure here arrives already wrapped as
                            // RepositoryException, so it skips both SqlException handlers, and the
                            // transaction is rolled back when it is disposed.
                            var lastVersionIsoft = GetLastVersionCmd(conn, trans);

                            // The delete runs before the version check. A refused save only undoes
                            // it because the throw below keeps Commit from being reached.
                            DeleteCmd(conn, trans);

                            // Only NutrientVersion is compared. The caller's MatrizVersion plays
                            // no part and is overwritten in both branches below.
                            if (lastVersionIsoft != null && lastVersionIsoft.NutrientVersion != foodUpdate.NutrientVersion)
                                throw new ValidationException(Resources.Languages.StringsWords.NotUpdateFoodBanc);

                            // Stored row found: MatrizVersion is carried over unchanged and
                            // NutrientVersion goes up by one, so a stored 2/5 becomes 2/6. On an
                            // empty table both versions start at 1, whatever the caller sent. The
                            // object's versions are changed here even if the insert later fails.
                            if (lastVersionIsoft != null)
                            {
                                foodUpdate.MatrizVersion = lastVersionIsoft.MatrizVersion;
                                foodUpdate.NutrientVersion = lastVersionIsoft.NutrientVersion + 1;
                            }
                            else
                            {
                                foodUpdate.MatrizVersion = 1;
                                foodUpdate.NutrientVersion = 1;
                            }

                            using (SqlCommand cmd = conn.CreateCommand())
                            {
                                // INSERT ... SELECT from dbo.User adds a row only when the user
                                // exists and IsDeleted = 0. Otherwise no row is written,
                                // SCOPE_IDENTITY() returns NULL, and the save is refused so the
                                // delete is rolled back.
                                string strCmd = $@"INSERT INTO dbo.[FoodUpdate]
                                                            (UserId
                                                            ,ListSeparator
                                                            ,GroupSeparator
                                                            ,DecimalSeparator
                                                            ,LastUpdate
                                                            ,Text
                                                            ,MatrizVersion
                                                            ,NutrientVersion)
                                                        SELECT 
                                                            Id 
                                                            ,@listSeparator
                                                            ,@groupSeparator
                                                            ,@decimalSeparator
                                                            ,@lastUpdate
                                                            ,@text
                                                            ,@matrizVersion
                                                            ,@nutrientVersion
                                                        FROM
                                                            dbo.[User] 
                                                        WHERE
                                                            Id = @userId
                                                            AND IsDeleted = 0;
                                                        SELECT SCOPE_IDENTITY();";

                                cmd.CommandText = strCmd;
                                // foodUpdate.User must be set, because its Id is read directly.
                                // The separators and Text are passed as they are, without the
                                // DBNull mapping that CreateVersionCmd applies, so they are
                                // expected to hold values.
                                cmd.Parameters.AddWithValue("userId", foodUpdate.User.Id);
                                cmd.Parameters.AddWithValue("listSeparator", foodUpdate.ListSeparator);
                                cmd.Parameters.AddWithValue("groupSeparator", foodUpdate.GroupSeparator);
                                cmd.Parameters.AddWithValue("decimalSeparator", foodUpdate.DecimalSeparator);
                                // This is the UTC stamp from above, so the stored LastUpdate
                                // matches the one on the caller's object.
                                cmd.Parameters.AddWithValue("lastUpdate", foodUpdate.LastUpdate);
                                cmd.Parameters.AddWithValue("text", foodUpdate.Text);
                                cmd.Parameters.AddWithValue("nutrientVersion", foodUpdate.NutrientVersion);
                                cmd.Parameters.AddWithValue("matrizVersion", foodUpdate.MatrizVersion);

                                // Required because the connection has a pending local transaction.
                                // SqlClient refuses to run a command on such a connection unless
                                // the command is enlisted in it.
                                cmd.Transaction = trans;

                                object newId = cmd.ExecuteScalar();
                                if (newId == null || newId == DBNull.Value)
                                    throw new ValidationException(Resources.Languages.StringsWords.UserWasDeleted);
                                // SCOPE_IDENTITY() yields a numeric value, so ExecuteScalar
                                // returns a decimal, which Convert.ToInt32 turns into the key. Id
                                // is set only once the row is known to exist.
                                foodUpdate.Id = Convert.ToInt32(newId);
                            }
                            // Reached only when the version check and the insert have both passed.
                            // Every earlier exit leaves the delete uncommitted.
                            trans.Commit();
                        }
                        catch (SqlException sql)
                        {
                            // Rolled back explicitly and rethrown, so that the outer handler can
                            // turn it into a repository exception.
                            trans.Rollback();
                            throw sql;
                        }

                    }
                }
                catch (SqlException sql)
                {
                    // 2627 is SQL Server's error number for a violated primary key or unique
                    // constraint. It gets its own exception type so that callers can tell a
                    // duplicate apart from other failures.
                    if (sql.Number == 2627)
                        throw new DuplicateKeyRepositoryException(sql.Message, sql);
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// The insert of Create, without its version check, on a connection the caller owns and
        /// keeps open. A SqlException reaches the caller unchanged.
        /// </summary>
        public void CreateVersionCmd(FoodUpdate foodUpdate, DbConnection conn)
        {
            // conn must be an open SqlConnection. The command is given no transaction, and the
            // version fields are written exactly as the object holds them.
            using (SqlCommand cmd = ((SqlConnection)conn).CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO dbo.[FoodUpdate]
                                                (UserId
                                                ,ListSeparator
                                                ,GroupSeparator
                                                ,DecimalSeparator
                                                ,LastUpdate
                                                ,Text
                                                ,MatrizVersion
                                                ,NutrientVersion)
                                            VALUES
                                                (@userId
                                                ,@listSeparator
                                                ,@groupSeparator
                                                ,@decimalSeparator
                                                ,@lastUpdate
                                                ,@text
                                                ,@matrizVersion
                                                ,@nutrientVersion);
                                            SELECT SCOPE_IDENTITY();";

                // Unlike Create, a null User or a null string becomes DBNull. LastUpdate is
                // written as stored on the object, or as NULL when it has no value, and is not
                // stamped again here.
                cmd.Parameters.AddWithValue("userId", foodUpdate.User != null ? (object)foodUpdate.User.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("listSeparator", (object)foodUpdate.ListSeparator ?? DBNull.Value);
                cmd.Parameters.AddWithValue("groupSeparator", (object)foodUpdate.GroupSeparator ?? DBNull.Value);
                cmd.Parameters.AddWithValue("decimalSeparator", (object)foodUpdate.DecimalSeparator ?? DBNull.Value);
                cmd.Parameters.AddWithValue("lastUpdate", foodUpdate.LastUpdate.HasValue ? (object)foodUpdate.LastUpdate.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("text", (object)foodUpdate.Text ?? DBNull.Value);
                cmd.Parameters.AddWithValue("matrizVersion", foodUpdate.MatrizVersion);
                cmd.Parameters.AddWithValue("nutrientVersion", foodUpdate.NutrientVersion);

                // There is no user filter here, unlike Create. So a successful insert returns the
                // new identity, and that decimal is converted to int for Id.
                foodUpdate.Id = Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Returns the row with the lowest MatrizVersion, and within that the lowest
        /// NutrientVersion, or null when the table is empty. After a Create only one row remains,
        /// so it returns that row. BackupTypeEnum is always set to Food.
        /// </summary>
        public FoodUpdate Get()
        {
            FoodUpdate foodUpdate = null;
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        string strCmd = $@"SELECT TOP 1
                                                    Id
                                                    ,UserId
                                                    ,ListSeparator
                                                    ,GroupSeparator
                                                    ,DecimalSeparator
                                                    ,Text
                                                    ,LastUpdate
                                                    ,MatrizVersion
                                                    ,NutrientVersion                                                    
                                                FROM
                                                    dbo.[FoodUpdate]
                                            ORDER BY MatrizVersion
                                                   , NutrientVersion";

                        cmd.CommandText = strCmd;

                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                // A NULL numeric column reads as 0 and a NULL string column as
                                // null, so a 0 version cannot be told apart from a missing one.
                                foodUpdate = new FoodUpdate()
                                {
                                    Id = rd["Id"] == DBNull.Value ? 0 : Convert.ToInt32(rd["Id"]),
                                    ListSeparator = rd["ListSeparator"] == DBNull.Value ? null : rd["ListSeparator"].ToString(),
                                    GroupSeparator = rd["GroupSeparator"] == DBNull.Value ? null : rd["GroupSeparator"].ToString(),
                                    DecimalSeparator = rd["DecimalSeparator"] == DBNull.Value ? null : rd["DecimalSeparator"].ToString(),
                                    NutrientVersion = rd["NutrientVersion"] == DBNull.Value ? 0 : Convert.ToInt32(rd["NutrientVersion"]),
                                    MatrizVersion = rd["MatrizVersion"] == DBNull.Value ? 0 : Convert.ToInt32(rd["MatrizVersion"]),
                                    BackupTypeEnum = BackupTypeEnum.Food,
                                    Text = rd["Text"] == DBNull.Value ? null : rd["Text"].ToString()
                                };

                                // When the column is NULL, LastUpdate is left as the new object
                                // had it rather than set.
                                if (rd["LastUpdate"] != DBNull.Value)
                                    foodUpdate.LastUpdate = Convert.ToDateTime(rd["LastUpdate"]);


                                // Only the user's key is loaded and other User fields stay unset.
                                // A NULL UserId gives Id 0.
                                User user = new User()
                                {
                                    Id = rd["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(rd["UserId"])
                                };
                                foodUpdate.User = user;
                            }
                        }
                    }
                }
                catch (SqlException sql)
                {
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            return foodUpdate;
        }

        /// <summary>
        /// Removes every row, because there is no WHERE clause. conn must be a SqlConnection and
        /// trans its open SqlTransaction, and the caller decides whether the delete is committed.
        /// Create relies on a rollback of this delete when it refuses a save.
        /// </summary>
        public void DeleteCmd(DbConnection conn, DbTransaction trans)
        {
            using (SqlCommand cmd = ((SqlConnection)conn).CreateCommand())
            {
                string strCmd = @"DELETE dbo.[FoodUpdate]";

                cmd.CommandText = strCmd;
                // Enlisting is required, since the connection carries that pending transaction.
                cmd.Transaction = (SqlTransaction)trans;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Like Get but ordered descending, so it returns the row with the highest MatrizVersion,
        /// then the highest NutrientVersion, or null when the table is empty. Separators and Text
        /// are not selected and stay unset. Only Id, the User key, LastUpdate and the versions are
        /// filled.
        /// </summary>
        public FoodUpdate GetLastVersion()
        {
            FoodUpdate foodUpdate = null;
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        string strCmd = $@"SELECT TOP 1
                                                    Id
                                                    ,UserId
                                                    ,LastUpdate
                                                    ,MatrizVersion
                                                    ,NutrientVersion                                                    
                                                FROM
                                                    dbo.[FoodUpdate]
                                            ORDER BY MatrizVersion DESC 
                                                   , NutrientVersion DESC ";

                        cmd.CommandText = strCmd;

                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                foodUpdate = new FoodUpdate()
                                {
                                    Id = rd["Id"] == DBNull.Value ? 0 : Convert.ToInt32(rd["Id"]),
                                    NutrientVersion = rd["NutrientVersion"] == DBNull.Value ? 0 : Convert.ToInt32(rd["NutrientVersion"]),
                                    MatrizVersion = rd["MatrizVersion"] == DBNull.Value ? 0 : Convert.ToInt32(rd["MatrizVersion"]),
                                    BackupTypeEnum = BackupTypeEnum.Food
                                };

                                if (rd["LastUpdate"] != DBNull.Value)
                                    foodUpdate.LastUpdate = Convert.ToDateTime(rd["LastUpdate"]);


                                User user = new User()
                                {
                                    Id = rd["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(rd["UserId"])
                                };
                                foodUpdate.User = user;
                            }
                        }
                    }
                }
                catch (SqlException sql)
                {
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            return foodUpdate;
        }

        /// <summary>
        /// Reads LastUpdate and the versions on the caller's connection and transaction; Create
        /// calls it before its delete. Returns null when the table has no rows. Id, User, Text and
        /// the separators are not read. A SqlException is wrapped as RepositoryException here,
        /// while CreateVersionCmd lets it through.
        /// </summary>
        public FoodUpdate GetLastVersionCmd(DbConnection conn, DbTransaction trans)
        {
            FoodUpdate foodUpdate = null;
            try
            {
                // The cast to SqlCommand needs conn to be a SqlConnection.
                using (SqlCommand cmd = (SqlCommand)conn.CreateCommand())
                {
                    // The command must join trans because the connection has a pending
                    // transaction. Joining it also puts this read in the same transaction as the
                    // delete that follows in Create.
                    cmd.Transaction = (SqlTransaction)trans;
                    string strCmd = $@"SELECT LastUpdate
                                                ,MatrizVersion
                                                ,NutrientVersion                                                    
                                            FROM
                                                dbo.[FoodUpdate]
                                            ORDER BY 
                                                MatrizVersion DESC
                                                ,NutrientVersion DESC";

                    cmd.CommandText = strCmd;

                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            foodUpdate = new FoodUpdate()
                            {
                                NutrientVersion = rd["NutrientVersion"] == DBNull.Value ? 0 : Convert.ToInt32(rd["NutrientVersion"]),
                                MatrizVersion = rd["MatrizVersion"] == DBNull.Value ? 0 : Convert.ToInt32(rd["MatrizVersion"])
                            };

                            if (rd["LastUpdate"] != DBNull.Value)
                                foodUpdate.LastUpdate = Convert.ToDateTime(rd["LastUpdate"]);
                        }
                    }
                }
            }
            catch (SqlException sql)
            {
                throw new RepositoryException(sql.Message, sql);
            }

            return foodUpdate;
        }
    }
}
