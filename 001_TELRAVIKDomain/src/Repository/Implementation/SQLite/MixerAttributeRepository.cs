using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class MixerAttributeRepository : SQLiteBaseRepository, IMixerAttributeRepository
    {

        /**
        * Type: Creator CRUD
        * Public method, It allow add a new mixer attribute into the database
        * perparing all the params before to be inserter into the database
        **/
        public void Create(MixerAttribute mixerAttribute)
        {
            // Each call opens its own connection, so this insert is not part of any other
            // operation.
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    CreateCmd(mixerAttribute, conn);
                }
                catch (DbException e)
                {
                    // SQLite reports UNIQUE, NOT NULL, FOREIGN KEY and CHECK violations under the
                    // same Constraint code, so any of them surfaces here as a duplicate key, not
                    // only a repeated row.
                    if (e.ErrorCode == (int)SQLiteErrorCode.Constraint)
                    {
                        throw new DuplicateKeyRepositoryException(e.Message, e);
                    }
                    throw new RepositoryException(e.Message, e);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /**
         * Type: Creator CRUD
         * Public method, It allow add a new mixer attribute into the database
         **/
        public void CreateCmd(MixerAttribute mixerAttribute, SQLiteConnection conn)
        {
            // Nothing is inserted when Save() returns false, and the caller is not told; Save()
            // runs before any command is built.
            if (mixerAttribute.Save())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    string sql = @"INSERT INTO MixerAttribute 
                                (MixerId
                                ,MixerAttributeTypeId
                                ,Quantity)
                            VALUES
                                (@mixerId
                                ,@mixerAttributeTypeId
                                ,@quantity);";

                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("mixerId", mixerAttribute.Mixer.Id);
                    cmd.Parameters.AddWithValue("mixerAttributeTypeId", mixerAttribute.MixerAttributeType);

                    // A missing quantity is bound as DBNull so the column stores NULL; an empty
                    // nullable cannot be passed as the value itself.
                    if (!mixerAttribute.Quantity.HasValue)
                    {
                        cmd.Parameters.AddWithValue("quantity", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("quantity", mixerAttribute.Quantity);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /**
         * Type: Delete CRUD
         * Public method, It allow delete the mixer attributes of a mixer from the database
         **/
        public void DeleteByMixerId(int id, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                string sqlDelete = @"DELETE FROM MixerAttribute 
                                        WHERE MixerId = @mixerId;";

                cmd.CommandText = sqlDelete;
                cmd.Parameters.AddWithValue("mixerId", id);

                // Deleting a mixer with no attributes affects zero rows and raises no error.
                cmd.ExecuteNonQuery();
            }
        }

        /**
         * Type: Delete CRUD
         * Public method, It allow delete the mixer attributes of a formulation from the database
         **/
        public void DeleteByFormulationnId(int id, SQLiteConnection conn)
        {

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Rows are matched through the Mixer table, so the Mixer rows must still exist
                // when this runs; deleting them first leaves these attribute rows behind.
                string sqlDelete = @"DELETE FROM MixerAttribute 
                                        WHERE MixerId in 
                                                    (SELECT Id FROM Mixer WHERE FormulationnId = @formulationnId);";

                cmd.CommandText = sqlDelete;
                cmd.Parameters.AddWithValue("formulationnId", id);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
