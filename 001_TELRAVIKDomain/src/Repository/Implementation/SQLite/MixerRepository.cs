/*
 * Persists and reads the mixer plan of a formulation in SQLite. Each public write method opens its
 * own connection and transaction and hands the work to a Cmd method, which runs on a connection
 * the caller supplies so that several writes can share one transaction. A failure rolls the
 * transaction back and rethrows, and a DbException surfaces as RepositoryException.
 * Create(Formulationn) deletes the stored mixers, inserts the in-memory ones to get fresh ids,
 * then rewrites each food's mixer link and attributes, matching foods to the new mixers by Order.
 * GetByFormulationnId rebuilds the mixers from one joined query, grouping its rows by order.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// The mixer plan of a formulation: up to three Mixer rows numbered by Orderr, each with its
    /// MixerAttribute rows, and each food pointing at its mixer through Food.MixerId.
    /// </summary>
    public class MixerRepository : SQLiteBaseRepository, IMixerRepository
    {
        /// <summary>
        /// Writes and deletes MixerAttribute rows on the caller's connection, for both inserting
        /// and replacing a mixer's attributes.
        /// </summary>
        private readonly IMixerAttributeRepository _mixerAttributeRepository;
        /// <summary>
        /// Taken directly rather than lazily; it detaches foods from the formulation's mixers and
        /// stores each food's mixer link.
        /// </summary>
        private readonly IFoodRepository _foodRepository;
        private readonly IFoodAttributeRepository _foodAttributeRepository;
        /// <summary>
        /// The formulation repository creates and deletes mixers through this one, and the
        /// customer repository reaches it through the formulation repositories, so both are
        /// resolved only on first use.
        /// </summary>
        private readonly Lazy<IFormulationnRepository> _formulationnRepository;
        private readonly Lazy<ICustomerRepository> _customerRepository;

        /// <summary>
        /// The two Lazy arguments are dereferenced only inside Create(Formulationn), so
        /// constructing this repository never resolves them.
        /// </summary>
        public MixerRepository(IMixerAttributeRepository mixerAttributeRepository
                                , IFoodRepository foodRepository
                                , IFoodAttributeRepository foodAttributeRepository
                                , Lazy<IFormulationnRepository> formulationnRepository
                                , Lazy<ICustomerRepository> customerRepository)
        {
            _mixerAttributeRepository = mixerAttributeRepository;
            _foodRepository = foodRepository;
            _foodAttributeRepository = foodAttributeRepository;
            _formulationnRepository = formulationnRepository;
            _customerRepository = customerRepository;
        }

        /// <summary>
        /// Saves the formulation's whole mixer plan in one transaction: the old mixers are replaced
        /// by Formulationn.Mixer, every food (and blend component) is stored with its mixer and
        /// its attributes (the mixer quantities and, when the plan adjusted them, the shares),
        /// the formulation row keeps its status and mixer flag, and the customer is stamped.
        /// Formulationn.Farm.Customer must be set.
        /// </summary>
        public void Create(Formulationn formulationn)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // Every write below shares this transaction, so a failure anywhere after the
                    // delete leaves the old mixers and food links as they were.
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Deleting first is required: the new Mixer rows get new ids, and
                            // without this the old rows and their attributes would stay alongside
                            // them. It also clears the stored foods' mixer links before they are
                            // written back.
                            DeleteByFormulationnId(formulationn.Id, conn);

                            // A null Mixer dictionary means the formulation ends with no stored
                            // mixers, and every food below gets a null mixer.
                            if (formulationn.Mixer != null)
                            {
                                foreach (var mixer in formulationn.Mixer.Values)
                                {
                                    // CreateCmd reads Formulationn.Id from the mixer, so the back
                                    // reference must be set before the insert.
                                    mixer.Formulationn = formulationn;
                                    CreateCmd(mixer, conn);
                                }
                            }

                            if (formulationn.Food != null)
                            {
                                foreach (var food in formulationn.Food)
                                {
                                    // A food keeps its mixer only while the plan still has a
                                    // mixer of that order, which now carries the new Id.
                                    Mixer mixer = null;
                                    // Foods are matched by Order, not by Id, because the old Ids
                                    // were just deleted. For example, a food that pointed at order
                                    // 2 while the plan holds only orders 1 and 3 finds nothing;
                                    // TryGetValue then leaves mixer null.
                                    if (food.Mixer != null && formulationn.Mixer != null)
                                    {
                                        formulationn.Mixer.TryGetValue(food.Mixer.Order, out mixer);
                                    }
                                    // The food's old Mixer object is swapped for the one inserted
                                    // above, so its MixerId is the fresh id, or it loses its
                                    // mixer.
                                    food.Mixer = mixer;
                                    UpdateFoodCmd(food, conn);

                                    // A blend's components are stored with the same mixer as the
                                    // blend, so moving a blend moves all of its foods with it.
                                    if (food is Blend && (food as Blend).Food != null)
                                    {
                                        foreach (var foodBlend in (food as Blend).Food.Values)
                                        {
                                            foodBlend.Mixer = mixer;
                                            UpdateFoodCmd(foodBlend, conn);
                                        }
                                    }
                                }
                            }

                            // Runs on this connection, inside the same transaction, so the
                            // formulation's status and mixer flag commit or roll back together
                            // with the mixers.
                            _formulationnRepository.Value.UpdateCmd(formulationn, conn);
                            // Formulationn.Farm.Customer must be non-null; otherwise the exception
                            // here rolls back all the writes above.
                            _customerRepository.Value.SetLastUpdate(formulationn.Farm.Customer.Id, conn);

                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            // Any exception rolls back, not only a DbException; the rethrow lets
                            // the outer catch wrap only the database ones.
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    // The original DbException is kept as the inner exception.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Inserts a single mixer and its attributes in its own transaction; mixer.Formulationn
        /// must be set, and mixer.Id is assigned as in CreateCmd.
        /// </summary>
        public void Create(Mixer mixer)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            CreateCmd(mixer, conn);
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Rewrites one mixer's order and attributes in its own transaction; the foods pointing at
        /// it keep their MixerId.
        /// </summary>
        public void Update(Mixer mixer)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            UpdateCmd(mixer, conn);
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Removes one mixer in its own transaction, with the foods detached first as DeleteCmd
        /// does.
        /// </summary>
        public void Delete(Mixer mixer)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            DeleteCmd(mixer, conn);
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Inserts the mixer of Mixer.Formulationn and its attributes, and sets mixer.Id, which
        /// the foods saved after it store as their MixerId. Runs on the caller's connection.
        /// </summary>
        public void CreateCmd(Mixer mixer, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // The second statement returns the rowid of this insert on the same command and
                // connection, so the new Id comes back without a separate round trip.
                cmd.CommandText = @"INSERT INTO Mixer
                                            (FormulationnId
                                            ,Orderr)
                                        VALUES
                                            (@formulationnId
                                            ,@order);
                                        SELECT last_insert_rowid() AS Id;";

                cmd.Parameters.AddWithValue("formulationnId", mixer.Formulationn.Id);
                cmd.Parameters.AddWithValue("order", mixer.Order);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL result leaves the mixer with Id 0.
                        mixer.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }

            // Attributes are written only after the Id is known, since each attribute is tied back
            // to this mixer before it is stored.
            CreateAttributeCmd(mixer, conn);
        }

        /// <summary>
        /// Stores the mixer's order and replaces its attributes.
        /// </summary>
        public void UpdateCmd(Mixer mixer, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE Mixer SET
                                            Orderr = @order
                                        WHERE Id = @id";

                cmd.Parameters.AddWithValue("id", mixer.Id);
                cmd.Parameters.AddWithValue("order", mixer.Order);

                cmd.ExecuteNonQuery();
            }

            // Delete-then-insert means an attribute removed from the in-memory dictionary also
            // disappears from the table, and a changed quantity is written fresh.
            _mixerAttributeRepository.DeleteByMixerId(mixer.Id, conn);
            CreateAttributeCmd(mixer, conn);
        }

        /// <summary>
        /// Foods leave the mixer before its attributes and the mixer row go.
        /// </summary>
        public void DeleteCmd(Mixer mixer, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Clearing MixerId first keeps any Food row from pointing at a mixer that is about
                // to be deleted.
                cmd.CommandText = @"UPDATE Food SET MixerId = NULL WHERE MixerId = @mixerId";

                cmd.Parameters.AddWithValue("mixerId", mixer.Id);

                cmd.ExecuteNonQuery();
            }

            // The attributes go before the Mixer row, which they reference through MixerId.
            _mixerAttributeRepository.DeleteByMixerId(mixer.Id, conn);

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM Mixer WHERE Id = @id";

                cmd.Parameters.AddWithValue("id", mixer.Id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every mixer of the formulation: its foods are detached first (they may still be
        /// stored, as when a formulation is formulated again with its mixers cleared), then the
        /// attributes, which are found through the Mixer rows, then the mixers.
        /// </summary>
        public void DeleteByFormulationnId(int id, SQLiteConnection conn)
        {
            _foodRepository.RemoveMixerByFormulationnIdCmd(id, conn);
            _mixerAttributeRepository.DeleteByFormulationnId(id, conn);

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM Mixer WHERE FormulationnId = @formulationnId";

                cmd.Parameters.AddWithValue("formulationnId", id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The stored mixers of the formulation keyed by order, each with its attributes and an
        /// empty food list (MixerService puts the formulation's foods in). An empty dictionary
        /// when the formulation has no mixer.
        /// </summary>
        public IDictionary<int, Mixer> GetByFormulationnId(Formulationn formulationn)
        {
            IDictionary<int, Mixer> mixers = new Dictionary<int, Mixer>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The LEFT JOIN yields one row per attribute, or a single row with NULL
                        // attribute columns for a mixer that has none. Ordering by Orderr keeps
                        // each mixer's rows together, and the mixers come out in plan order.
                        cmd.CommandText = @"SELECT m.Id AS MixerId
                                                ,m.Orderr AS MixerOrderr
                                                ,ma.MixerAttributeTypeId
                                                ,ma.Quantity AS MixerAttributeQuantity
                                            FROM Mixer m
                                            LEFT JOIN MixerAttribute ma
                                                ON ma.MixerId = m.Id
                                            WHERE m.FormulationnId = @formulationnId
                                            ORDER BY m.Orderr
                                                ,ma.MixerAttributeTypeId";

                        cmd.Parameters.AddWithValue("formulationnId", formulationn.Id);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL Orderr becomes key 0.
                                int order = reader["MixerOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerOrderr"]);

                                Mixer mixer = null;
                                // The first row of an order creates the mixer; its later rows only
                                // add attributes. For example, order 1 with two attribute rows
                                // gives one entry holding two attributes.
                                if (!mixers.TryGetValue(order, out mixer))
                                {
                                    mixer = new Mixer();
                                    mixer.Id = Convert.ToInt32(reader["MixerId"]);
                                    mixer.Order = order;
                                    mixer.Formulationn = formulationn;
                                    mixer.Food = new List<Food>();
                                    mixer.MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();

                                    mixers.Add(order, mixer);
                                }

                                // A mixer without attributes comes back on one row with NULLs.
                                if (reader["MixerAttributeTypeId"] != DBNull.Value)
                                {
                                    MixerAttribute mixerAttribute = new MixerAttribute();
                                    mixerAttribute.Mixer = mixer;
                                    mixerAttribute.MixerAttributeType = (MixerAttributeTypeEnum)Convert.ToInt32(reader["MixerAttributeTypeId"]);

                                    // A NULL quantity leaves the attribute's Quantity at its
                                    // default.
                                    if (reader["MixerAttributeQuantity"] != DBNull.Value)
                                    {
                                        mixerAttribute.Quantity = Convert.ToDouble(reader["MixerAttributeQuantity"]);
                                    }

                                    // The indexer overwrites an attribute of the same type rather
                                    // than throwing on a duplicate.
                                    mixer.MixerAttribute[mixerAttribute.MixerAttributeType] = mixerAttribute;
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            return mixers;
        }

        /// <summary>
        /// Each attribute is stored under its dictionary key, which overrides whatever
        /// MixerAttributeType the value held. A null dictionary writes nothing.
        /// </summary>
        private void CreateAttributeCmd(Mixer mixer, SQLiteConnection conn)
        {
            if (mixer.MixerAttribute != null)
            {
                foreach (var mixerAttributeKV in mixer.MixerAttribute)
                {
                    var mixerAttribute = mixerAttributeKV.Value;
                    mixerAttribute.MixerAttributeType = mixerAttributeKV.Key;
                    mixerAttribute.Mixer = mixer;

                    _mixerAttributeRepository.CreateCmd(mixerAttribute, conn);
                }
            }
        }

        /// <summary>
        /// Stores a stored food's mixer and whole attribute set as they are in memory.
        /// </summary>
        private void UpdateFoodCmd(Food food, SQLiteConnection conn)
        {
            // Only the mixer link and the attributes are written here; unlike
            // BlendRepository.UpdateFoodCmd, the food's own row, including its selection, is left
            // as stored.
            _foodRepository.UpdateMixerCmd(food, conn);
            // The food's stored attributes are cleared first, so the set written below replaces
            // them whole rather than adding duplicates.
            _foodAttributeRepository.DeleteCmd(food.Id, conn);

            // FoodAttribute must not be null; an empty dictionary leaves the food with no
            // attributes at all, because the delete above has already run.
            foreach (var foodAttributeKV in food.FoodAttribute)
            {
                var foodAttribute = foodAttributeKV.Value;
                foodAttribute.FoodAttributeType = foodAttributeKV.Key;
                foodAttribute.Food = food;

                _foodAttributeRepository.CreateCmd(foodAttribute, conn);
            }
        }
    }
}
