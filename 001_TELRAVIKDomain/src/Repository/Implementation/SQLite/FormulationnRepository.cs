/*
 * Maps formulations between the SQLite tables and the Formulationn model tree. The three write
 * methods run on a connection the caller opens and keeps. CreateCmd and DeleteCmd pass that same
 * connection on to the mixer and default-food repositories, so their rows go through it too. The
 * three read methods each open their own connection and run one wide LEFT JOIN query. They fold
 * the repeated rows back into objects, grouped first by kind (supplement, ration or diet) and then
 * by formulation name. GetById builds the fullest tree, with restrictions, mixers and blends; the
 * customer and farm reads fill only foods, attributes and nutrients.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System.Data.SQLite;
using System.Data.Common;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Holds no per-call state in fields, only the two child repositories. Each read builds its own
    /// result dictionary and nutrient cache, so calls do not see each other's objects. The write
    /// methods never open, close or dispose a connection; the reads never take one from the caller.
    /// </summary>
    public class FormulationnRepository: SQLiteBaseRepository, IFormulationnRepository
    {
        /// <summary>
        /// Used only by DeleteCmd, which asks it to remove the default-food rows tied to a
        /// formulation id before the formulation row itself goes.
        /// </summary>
        private readonly IFoodUserDefaultRepository _foodUserDefaultRepository;
        /// <summary>
        /// Used by CreateCmd, which hands it each mixer of a new formulation, and by DeleteCmd,
        /// which asks it to remove a formulation's mixers. Both calls pass along the caller's
        /// connection.
        /// </summary>
        private readonly IMixerRepository _mixerRepository;

        /// <summary>
        /// Both dependencies are stored as given, with no null checks. A missing repository is only
        /// reached when CreateCmd has mixers to insert or when DeleteCmd runs.
        /// </summary>
        public FormulationnRepository(IFoodUserDefaultRepository foodUserDefaultRepository, IMixerRepository mixerRepository)
        {
            _mixerRepository = mixerRepository;
            _foodUserDefaultRepository = foodUserDefaultRepository;
        }

        /// <summary>
        /// Inserts the formulation row and then its mixers, all on the connection passed in. Any
        /// transaction around the call belongs to the caller, and so does the choice to commit or
        /// roll back if a mixer insert fails after the formulation row went in. On return
        /// formulationn.Id holds the new row id, and each mixer in formulationn.Mixer has been
        /// passed to the mixer repository with its Formulationn pointing back to this object.
        /// </summary>
        public void CreateCmd(Formulationn formulationn, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // The INSERT and the SELECT of last_insert_rowid() run as one command text.
                // last_insert_rowid() reports the last insert made on the same connection, so the
                // id read back is the one for this row, without a second command.
                cmd.CommandText =
                                            @"INSERT INTO Formulationn 
                                                (Name
                                                ,FarmId
                                                ,FormulationnStatusTypeId
                                                ,MixerIsOnReport)
                                            VALUES
                                                (@name
                                                ,@farmId
                                                ,@formulationnStatusTypeId
                                                ,@mixerIsOnReport);
                                            SELECT last_insert_rowid() AS Id;";

                cmd.Parameters.AddWithValue("name", formulationn.Name);
                // A formulation with no Farm is stored with a NULL FarmId instead of failing on
                // Farm.Id. The customer and farm reads below INNER JOIN Farm on FarmId, so such a
                // row can then only be read back through GetById.
                if (formulationn.Farm == null)
                {
                    cmd.Parameters.AddWithValue("farmId", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("farmId", formulationn.Farm.Id);
                }
                // The status enum is handed to AddWithValue as the enum value. The reads turn
                // FormulationnStatusTypeId back into FormulationnStatusTypeEnum with a plain int
                // cast, and a NULL there is read as value 0.
                cmd.Parameters.AddWithValue("formulationnStatusTypeId", formulationn.FormulationnStatusType);
                // MixerIsOnReport is written here and in UpdateCmd, but among the reads only
                // GetById selects it; the customer and farm reads leave it at the model default.
                cmd.Parameters.AddWithValue("mixerIsOnReport", formulationn.MixerIsOnReport);

                // The using block closes the reader before the mixer inserts below reuse the same
                // connection, so no result set stays open while they run.
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // If the SELECT returns no row, Id keeps whatever value it had before the
                        // call; a NULL id becomes 0. Convert.ToInt32 narrows the 64-bit rowid that
                        // SQLite returns and throws OverflowException for a rowid above
                        // int.MaxValue.
                        formulationn.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }

                // A null Mixer dictionary means the formulation is saved with no mixers; an empty
                // dictionary gives the same result through a loop that runs zero times.
                if (formulationn.Mixer != null)
                {
                    // Only the dictionary values are passed on. The keys, which GetById fills with
                    // the mixer order, are not given to the mixer repository, so the Mixer objects
                    // must carry whatever they need themselves.
                    foreach (var mixer in formulationn.Mixer)
                    {
                        var mixerChild = mixer.Value;
                        // The back-reference is set after the Id was read above, so the mixer
                        // repository sees this formulation with its new Id. The caller's Mixer
                        // objects are changed in place: after the call each of them points to this
                        // formulationn.
                        mixerChild.Formulationn = formulationn;
                        _mixerRepository.CreateCmd(mixerChild, conn);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the four scalar columns of the row whose Id equals formulationn.Id, on the
        /// caller's connection. Mixers, foods, restrictions and the subtype rows are not touched
        /// here. The count of affected rows from ExecuteNonQuery is discarded, so an Id that
        /// matches no row ends without any error and without any change.
        /// </summary>
        public void UpdateCmd(Formulationn formulationn, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText =
                                    @"UPDATE Formulationn 
                                    SET Name = @name
                                        ,FarmId = @farmId
                                        ,FormulationnStatusTypeId = @formulationnStatusTypeId
                                        ,MixerIsOnReport = @mixerIsOnReport
                                    WHERE Id = @id";
                // Parameters are bound by name, so the order they are added in does not need to
                // follow the order of the SET list; MixerIsOnReport is added second here and last
                // in the SQL.
                cmd.Parameters.AddWithValue("name", formulationn.Name);
                cmd.Parameters.AddWithValue("mixerIsOnReport", formulationn.MixerIsOnReport);
                // As in CreateCmd, a missing Farm writes NULL into FarmId. That removes the
                // formulation from the customer and farm reads, which both INNER JOIN Farm on
                // FarmId.
                if (formulationn.Farm == null)
                {
                    cmd.Parameters.AddWithValue("farmId", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("farmId", formulationn.Farm.Id);
                }
                cmd.Parameters.AddWithValue("formulationnStatusTypeId", formulationn.FormulationnStatusType);
                // The WHERE key. It must be the id that CreateCmd stored on the model; Name, farm
                // or status play no part in choosing the row.
                cmd.Parameters.AddWithValue("id", formulationn.Id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes a formulation by id in three steps on the caller's connection: default-food rows
        /// first, then mixers, then the Formulationn row. Rows that refer to the id go before the
        /// row they refer to, so at no point do they point at an id that is already gone. An
        /// exception in any step stops the later ones, and only the caller's transaction, if there
        /// is one, can undo the steps already done. This method itself issues only the DELETE on
        /// Formulationn.
        /// </summary>
        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            _foodUserDefaultRepository.DeleteCmdByFormulationnId(id, conn);
            _mixerRepository.DeleteByFormulationnId(id, conn);
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText =
                                    @"DELETE FROM Formulationn                                     
                                    WHERE Id = @id";
                // An id with no row is not an error here; ExecuteNonQuery simply affects zero rows
                // and its result is not checked.
                cmd.Parameters.AddWithValue("id", id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads complete formulation trees for a set of ids and returns them grouped by kind, then
        /// keyed by name. It opens and closes its own connection, sends one query with one
        /// parameter per id, and walks the joined rows once. Each formulation, restriction, mixer,
        /// food, blend and nutrient is created the first time it appears and reused on later rows.
        /// Requested ids with no row are simply absent from the result, and each formulation
        /// appears under exactly one kind.
        /// </summary>
        public IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetById(int[] id)
        {
            // The outer key is the kind and the inner key is the formulation name. Later rows find
            // a formulation again by its name, not by its id, so formulation names need to be
            // unique within a kind among the ids requested.
            var results = new Dictionary<FormulationnEnum, IDictionary<string, Formulationn>>();
            // Cache of Nutrient objects by id for this call only. Every food that lists the same
            // nutrient, in any of the returned formulations, ends up pointing to one shared
            // Nutrient instance.
            var nut = new Dictionary<int, Nutrient>();
            // The connection lives only for this call; the finally block below runs first, and the
            // using block then disposes the connection.
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // With a null or empty id array the IN list falls back to the literal 0,
                        // which keeps the SQL valid. Only a Formulationn row with Id 0 could then
                        // match, so such a call normally returns an empty dictionary.
                        var ids = "0";
                        if (id != null && id.Count() > 0)
                        {
                            // One placeholder per id. For id = {5, 9} this makes @id0 and @id1,
                            // binds @id0 to 5 and @id1 to 9, and the IN list becomes @id0,@id1.
                            // The id values themselves stay in parameters; only the generated
                            // placeholder names are formatted into the SQL text.
                            var idsSql = new string[id.Count()];
                            for (int i = 0; i < id.Count(); i++)
                            {
                                idsSql[i] = String.Format("@id{0}", i);
                                cmd.Parameters.AddWithValue(idsSql[i], id[i]);
                            }
                            ids = string.Join(",", idsSql);
                        }
                        // Every LEFT JOIN multiplies rows. A formulation with one restriction that
                        // has 2 nutrients, and 3 foods each with 1 attribute and 4 nutrients,
                        // comes back as 2 × 3 × 1 × 4 = 24 rows before any mixer attributes or
                        // blend links, each repeating the formulation columns. The restriction
                        // default tables join only when the matching subtype row exists (rf.id,
                        // df.id or sf.id not null), and nut takes its nutrient from whichever of
                        // the three default-nutrient tables matched.
                        var query = String.Format(@"SELECT 
	                                                            sf.Id AS SupplementFormulationnId
	                                                            ,sf.SupplementCategoryId AS SupplementFormulationnCategoryId
	                                                            ,sf.Consumption AS SupplementFormulationnConsumption
	                                                            ,sf.MixTotal AS SupplementFormulationnMixTotal
	                                                            ,sf.BagTotal AS SupplementFormulationnBagTotal
	                                                            ,sf.ExpirationDate AS SupplementFormulationnExpirationDate
	                                                            ,sf.Observation AS SupplementFormulationnObservation
	                                                            ,sf.PeriodFormulationnId AS SupplementFormulationnPeriodFormulationnId

                                                                ,sf.StartWeight AS SupplementFormulationnStartWeight
                                                                ,sf.EndWeight AS SupplementFormulationnEndWeight
                                                                ,sf.ConfinementDay AS SupplementFormulationnConfinementDay
                                                                ,sf.AnimalQuantity AS SupplementFormulationnAnimalQuantity

	                                                            ,df.PhaseEnum AS DietFormulationnPhaseEnum
	                                                            ,df.BreedTypeId AS BreedTypeId
	                                                            ,df.GenderEnum AS DietFormulationnGenderEnum
	                                                            ,df.StartWeight AS DietFormulationnStartWeight
	                                                            ,df.EndWeight AS DietFormulationnEndWeight
	                                                            ,df.AverageDailyGain AS DietFormulationnAverageDailyGain
	                                                            ,df.DryMatterConsumption AS DietFormulationnDryMatterConsumption
	                                                            ,df.AnimalQuantity AS DietFormulationnAnimalQuantity
	                                                            ,df.InputYield AS DietFormulationnInputYield
	                                                            ,df.OutYield AS DietFormulationnOutYield
	                                                            ,df.Purchase AS DietFormulationnPurchase
	                                                            ,df.Sale AS DietFormulationnSale
	                                                            ,df.OperationalCost AS DietFormulationnOperationalCost
	                                                            ,df.OtherCost AS DietFormulationnOtherCost
	                                                            ,df.Observation AS DietFormulationnObservation
                                                                ,df.Id AS DietFormulationnId
	                                                            ,rf.Id as RationFormulationnId
	                                                            ,rf.RationCategoryEnum AS RationFormulationnRationCategoryEnum
	                                                            ,rf.Consumption AS RationFormulationnConsumption
	                                                            ,rf.MixTotal AS RationFormulationnMixTotal
	                                                            ,rf.BagTotal AS RationFormulationnBagTotal
	                                                            ,rf.ExpirationDate AS RationFormulationnExpirationDate
	                                                            ,rf.Observation AS RationFormulationnObservation

                                                                ,rf.StartWeight AS RationFormulationnStartWeight
                                                                ,rf.EndWeight AS RationFormulationnEndWeight
                                                                ,rf.ConfinementDay AS RationFormulationnConfinementDay
                                                                ,rf.AnimalQuantity AS RationFormulationnAnimalQuantity

	                                                            ,fo.Id AS FormulationnId
	                                                            ,fo.Name AS FormulationnName	
                                                                ,fo.FormulationnStatusTypeId as FormulationnStatusTypeId 
                                                                ,fo.mixerIsOnReport as FormulationnMixerIsOnReport
	                                                            ,food.Id AS FoodId
	                                                            ,food.IsSelected AS FoodIsSelected
	                                                            ,food.Name AS FoodName
                                                                ,food.ViewerName as FoodViewerName
	                                                            ,food.Number AS FoodNumber
	                                                            ,food.FoodCategoryTypeId AS FoodCategoryTypeId
                                                                ,food.FoodCategoryDefaultTypeId as FoodCategoryDefaultTypeId
                                                                ,m.Id as MixerId
                                                                ,m.Orderr as MixerOrder
                                                                ,ma.MixerAttributeTypeId 
                                                                ,ma.Quantity as MixerAttributeQuantity 
                                                                ,fb.FoodBlendId as FoodBlendId
								                                ,fb.FoodAssociateId as FoodAssociateId 
	                                                            ,foa.FoodAttributeTypeId AS FoodAttributeTypeId
	                                                            ,foa.Quantity AS FoodAttributeQuantity
	                                                            ,fn.Quantity AS FoodNutrientQuantity
	                                                            ,n.Id AS NutrientId
	                                                            ,n.Name AS NutrientName
	                                                            ,n.ColumnName AS NutrientColumnName
                                                                ,re.RestrictionDefaultId AS RestrictionDefaultId
									                                ,re.RestrictionValueTypeId AS RestrictionValueTypeId
									                                ,re.Value AS RestrictionValue
                                                                ,nut.Id AS RestrictionNutrientId
	                                                            ,nut.Name AS RestrictionNutrientName
	                                                            ,nut.TypeNutrientId AS RestrictionTypeNutrientId
                                                            FROM Formulationn fo
                                                            LEFT JOIN Restriction re
									                            ON fo.Id = re.FormulationnId
                                                            LEFT JOIN RationFormulationn rf
	                                                            ON fo.Id = rf.FormulationnId
                                                            LEFT JOIN SupplementFormulationn sf
	                                                            ON fo.Id = sf.FormulationnId
                                                            LEFT JOIN DietFormulationn df
	                                                            ON fo.Id = df.FormulationnId


									                            LEFT JOIN RestrictionRationDefault rrd
									                            ON re.RestrictionDefaultId = rrd.RestrictionDefaultId
                                                                AND rf.id is not null
								                            LEFT JOIN RestrictionRationDefaultNutrient rrdn
									                            ON rrd.Id = rrdn.RestrictionRationDefaultId

								                            LEFT JOIN RestrictionDietDefault rdd
									                            ON re.RestrictionDefaultId = rdd.RestrictionDefaultId
                                                                AND df.id is not null
								                            LEFT JOIN RestrictionDietDefaultNutrient rddn
									                            ON rdd.Id = rddn.RestrictionDietDefaultId

								                            LEFT JOIN RestrictionSupplementDefault rsd
									                            ON re.RestrictionDefaultId = rsd.RestrictionDefaultId
                                                                AND sf.id is not null
								                            LEFT JOIN RestrictionSupplementDefaultNutrient rsdn
									                            ON rsd.Id = rsdn.RestrictionSupplementDefaultId
                                                            
                                                            LEFT JOIN Nutrient nut
                                                                ON nut.Id = rsdn.NutrientId
	                                                            OR nut.Id = rddn.NutrientId
	                                                            OR nut.Id = rrdn.NutrientId

                                                            
                                                            LEFT JOIN Food food
	                                                            ON food.FormulationnId = fo.Id
                                                            LEFT JOIN Mixer m
                                                                ON m.Id = food.MixerId
                                                            LEFT JOIN MixerAttribute ma
                                                                ON m.Id = ma.MixerId
                                                            LEFT JOIN FoodBlend fb
								                                ON food.Id = fb.FoodAssociateId
                                                            LEFT JOIN FoodAttribute foa
	                                                            ON foa.FoodId = food.Id 
                                                            LEFT JOIN FoodNutrient fn 
	                                                            ON fn.FoodId = food.Id
                                                            LEFT JOIN Nutrient n
	                                                            ON n.Id = fn.NutrientId
                                                    WHERE fo.Id IN ({0})", ids);
                        // String.Format only inserted the placeholder list. The column aliases
                        // chosen in the SELECT are the exact names read through reader[...] below,
                        // so renaming an alias in the SQL means changing every matching read.
                        cmd.CommandText = query;

                        using (var reader = cmd.ExecuteReader())
                        {
                            // Each row is handled on its own. What ties rows together is kept in
                            // results, in the Restriction, Mixer and Food collections of
                            // formulations already built, and in the nut cache, so the order of
                            // the rows does not change the final tree.
                            while (reader.Read())
                            {
                                var formulationnName = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                Formulationn formulationn = null;
                                // A 0 in one of these three ids means the LEFT JOIN found no
                                // subtype row of that kind. Together they decide which kind, and
                                // so which model class, the formulation gets.
                                var SupplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                var RationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                var DietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
                                // Formulations already built are looked up by kind and name,
                                // supplement first, then ration, then diet. The name must be
                                // non-null, because Dictionary keys cannot be null; ContainsKey
                                // throws ArgumentNullException on a null key.
                                if (SupplementFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Supplement) && results[FormulationnEnum.Supplement].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Supplement][formulationnName];
                                }
                                else if (RationFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Ration) && results[FormulationnEnum.Ration].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Ration][formulationnName];
                                }
                                else if (DietFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Diet) && results[FormulationnEnum.Diet].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Diet][formulationnName];
                                }

                                // Creation follows the same order as the lookup. A formulation
                                // with both a SupplementFormulationn and a RationFormulationn row
                                // becomes a SupplementFormulationn and its ration columns are
                                // ignored. Once one branch has set formulationn, the later
                                // branches are skipped by their null check.
                                if (formulationn == null && SupplementFormulationnId > 0)
                                {
                                    var formulationnAlias = new SupplementFormulationn();
                                    // The shared Formulationn columns are read the same way in all
                                    // three branches: NULL numbers become 0 and NULL text becomes
                                    // null.
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    // A NULL status maps to enum value 0. The value goes through
                                    // ToString before Convert.ToInt32, so it is parsed from the
                                    // text form of the stored number.
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    // A NULL column gives false; otherwise the value's text form
                                    // is parsed by Convert.ToBoolean.
                                    formulationnAlias.MixerIsOnReport = reader["FormulationnMixerIsOnReport"] != DBNull.Value && Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    // SupplementFormulationnId keeps the id of the sf row, while
                                    // Id keeps the id of the Formulationn row; the ration and diet
                                    // branches store their own subtype ids the same way.
                                    formulationnAlias.SupplementFormulationnId = SupplementFormulationnId;
                                    formulationnAlias.BagTotal = reader["SupplementFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnBagTotal"]);
                                    formulationnAlias.MixTotal = reader["SupplementFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnMixTotal"]);
                                    formulationnAlias.PeriodFormulationn = (PeriodFormulationnEnum)(reader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnPeriodFormulationnId"]));
                                    formulationnAlias.SupplementCategory = (SupplementCategoryEnum)(reader["SupplementFormulationnCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnCategoryId"]));
                                    // Mixer is created empty here because the mixer step below
                                    // calls TryGetValue and stores into it with no null check.
                                    formulationnAlias.Mixer = new Dictionary<int, Mixer>();
                                    // ExpirationDate is set only when the column has a value, so a
                                    // NULL date leaves whatever default the model gives it.
                                    if (reader["SupplementFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        formulationnAlias.ExpirationDate = Convert.ToDateTime(reader["SupplementFormulationnExpirationDate"]);
                                    }
                                    formulationnAlias.Consumption = reader["SupplementFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnConsumption"]);
                                    formulationnAlias.Observation = reader["SupplementFormulationnObservation"] == DBNull.Value ? null : reader["SupplementFormulationnObservation"].ToString();
                                    // StartWeight, EndWeight, ConfinementDay and AnimalQuantity
                                    // for supplements and rations are read only in GetById; the
                                    // customer and farm reads do not select these columns.
                                    formulationnAlias.StartWeight = reader["SupplementFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnStartWeight"]);
                                    formulationnAlias.EndWeight = reader["SupplementFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnEndWeight"]);
                                    formulationnAlias.ConfinementDay = reader["SupplementFormulationnConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnConfinementDay"]);
                                    formulationnAlias.AnimalQuantity = reader["SupplementFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnAnimalQuantity"]);
                                    // Food is created empty because the food step adds to it
                                    // directly. Restriction is created too; without it the
                                    // restriction step would skip every restriction row because of
                                    // its null check.
                                    formulationnAlias.Food = new List<Food>();
                                    formulationnAlias.Restriction = new Dictionary<int, Restriction>();
                                    if (!results.ContainsKey(FormulationnEnum.Supplement))
                                    {
                                        results[FormulationnEnum.Supplement] = new Dictionary<string, Formulationn>();
                                    }
                                    // The name is the key, so two supplement formulations with the
                                    // same name among the requested ids make Add throw
                                    // ArgumentException, which leaves through the general catch
                                    // below.
                                    results[FormulationnEnum.Supplement].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                if (formulationn == null && RationFormulationnId > 0)
                                {
                                    // Reached only when no supplement row matched, so this
                                    // formulation is either already known as a ration or has no
                                    // supplement row at all.
                                    var formulationnAlias = new RationFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    formulationnAlias.MixerIsOnReport = reader["FormulationnMixerIsOnReport"] != DBNull.Value && Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    formulationnAlias.RationFormulationnId = RationFormulationnId;
                                    formulationnAlias.BagTotal = reader["RationFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnBagTotal"]);
                                    formulationnAlias.MixTotal = reader["RationFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnMixTotal"]);
                                    // RationCategoryEnum exists only on rations; a NULL category
                                    // becomes enum value 0.
                                    formulationnAlias.RationCategoryEnum = (RationCategoryEnum)(reader["RationFormulationnRationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnRationCategoryEnum"]));
                                    if (reader["RationFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        formulationnAlias.ExpirationDate = Convert.ToDateTime(reader["RationFormulationnExpirationDate"]);
                                    }
                                    formulationnAlias.Consumption = reader["RationFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnConsumption"]);
                                    formulationnAlias.Observation = reader["RationFormulationnObservation"] == DBNull.Value ? null : reader["RationFormulationnObservation"].ToString();
                                    formulationnAlias.StartWeight = reader["RationFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnStartWeight"]);
                                    formulationnAlias.EndWeight = reader["RationFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnEndWeight"]);
                                    formulationnAlias.ConfinementDay = reader["RationFormulationnConfinementDay"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnConfinementDay"]);
                                    formulationnAlias.AnimalQuantity = reader["RationFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnAnimalQuantity"]);
                                    formulationnAlias.Food = new List<Food>();
                                    formulationnAlias.Restriction = new Dictionary<int, Restriction>();
                                    // The three collections are assigned in a different order here
                                    // than in the supplement branch. That order does not matter;
                                    // what matters is that all three exist before this row's
                                    // restriction and food data are read.
                                    formulationnAlias.Mixer = new Dictionary<int, Mixer>();
                                    if (!results.ContainsKey(FormulationnEnum.Ration))
                                    {
                                        results[FormulationnEnum.Ration] = new Dictionary<string, Formulationn>();
                                    }
                                    // Same key rule as for supplements: the ration name must be
                                    // unique among the requested ration formulations, or Add
                                    // throws ArgumentException.
                                    results[FormulationnEnum.Ration].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                if (formulationn == null && DietFormulationnId > 0)
                                {
                                    // Diets carry breed, phase, gender, weights, daily gain,
                                    // yields and cost figures instead of bag and mix totals; no
                                    // expiration date or consumption is read for them.
                                    var formulationnAlias = new DietFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    formulationnAlias.MixerIsOnReport = reader["FormulationnMixerIsOnReport"] != DBNull.Value && Convert.ToBoolean(reader["FormulationnMixerIsOnReport"].ToString());
                                    formulationnAlias.DietFormulationnId = DietFormulationnId;
                                    // BreedTypeId has no DietFormulationn prefix in its alias but
                                    // still comes from the diet table, df.BreedTypeId; NULL
                                    // becomes enum value 0.
                                    formulationnAlias.BreedTypeEnum = (BreedTypeEnum)(reader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["BreedTypeId"]));
                                    formulationnAlias.PhaseEnum = (PhaseEnum)(reader["DietFormulationnPhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnPhaseEnum"]));
                                    formulationnAlias.GenderEnum = (GenderEnum)(reader["DietFormulationnGenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnGenderEnum"]));
                                    formulationnAlias.StartWeight = reader["DietFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnStartWeight"]);
                                    formulationnAlias.AverageDailyGain = reader["DietFormulationnAverageDailyGain"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnAverageDailyGain"]);
                                    formulationnAlias.DryMatterConsumption = reader["DietFormulationnDryMatterConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnDryMatterConsumption"]);
                                    formulationnAlias.EndWeight = reader["DietFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnEndWeight"]);
                                    formulationnAlias.InputYield = reader["DietFormulationnInputYield"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnInputYield"]);
                                    formulationnAlias.OutYield = reader["DietFormulationnOutYield"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOutYield"]);
                                    formulationnAlias.Purchase = reader["DietFormulationnPurchase"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnPurchase"]);
                                    formulationnAlias.Sale = reader["DietFormulationnSale"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnSale"]);
                                    formulationnAlias.OperationalCost = reader["DietFormulationnOperationalCost"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOperationalCost"]);
                                    formulationnAlias.OtherCost = reader["DietFormulationnOtherCost"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOtherCost"]);
                                    formulationnAlias.Observation = reader["DietFormulationnObservation"] == DBNull.Value ? null : reader["DietFormulationnObservation"].ToString();
                                    formulationnAlias.AnimalQuantity = reader["DietFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnAnimalQuantity"]);
                                    formulationnAlias.Food = new List<Food>();
                                    formulationnAlias.Restriction = new Dictionary<int, Restriction>();
                                    formulationnAlias.Mixer = new Dictionary<int, Mixer>();
                                    if (!results.ContainsKey(FormulationnEnum.Diet))
                                    {
                                        results[FormulationnEnum.Diet] = new Dictionary<string, Formulationn>();
                                    }
                                    // The diet dictionary is reached only when neither a
                                    // supplement nor a ration row matched this formulation.
                                    results[FormulationnEnum.Diet].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }

                                // RestrictionDefaultId comes from the Restriction row joined on
                                // the formulation id; 0 means this row carries no restriction.
                                var restrictionDefaultId = reader["RestrictionDefaultId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionDefaultId"].ToString());

                                // Restrictions are merged per formulation by RestrictionDefaultId.
                                // The same restriction repeats on every food, attribute and
                                // nutrient row, so its fields are rewritten with the same values
                                // each time it comes back.
                                if (restrictionDefaultId != 0 && formulationn.Restriction != null)
                                {
                                    Restriction restriction = null;
                                    if (formulationn.Restriction.ContainsKey(restrictionDefaultId))
                                    {
                                        restriction = formulationn.Restriction[restrictionDefaultId];
                                    }
                                    else
                                    {
                                        restriction = new Restriction();
                                        formulationn.Restriction.Add(restrictionDefaultId, restriction);
                                    }

                                    restriction.Id = restrictionDefaultId;
                                    // Each row sets the type from its own value type and then
                                    // stores RestrictionValue into Max or Min. Example:
                                    // restriction 7 arrives first as Max with value 12, so Max =
                                    // 12; a later row for 7 arrives as Min with value 3, so Min =
                                    // 3. Both are now set and the type becomes MinMax. Every later
                                    // row for 7 resets the type from the reader, but the check
                                    // below turns it back into MinMax.
                                    restriction.RestrictionValueType = (RestrictionValueTypeEnum)(reader["RestrictionValueTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionValueTypeId"].ToString()));
                                    if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Max)
                                    {
                                        // A NULL value becomes 0, and a 0 still counts as set for
                                        // the MinMax check below.
                                        restriction.Max = (reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString()));
                                    }
                                    else if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Min)
                                    {
                                        // A value type other than Max or Min writes neither bound;
                                        // the type read from the row stays unless both bounds were
                                        // set on earlier rows.
                                        restriction.Min = (reader["RestrictionValue"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RestrictionValue"].ToString()));
                                    }
                                    // Min and Max are tested against null, so "not given" means
                                    // null, not 0.
                                    if (restriction.Min != null && restriction.Max != null)
                                    {
                                        restriction.RestrictionValueType = RestrictionValueTypeEnum.MinMax;
                                    }
                                    // The nutrient dictionary is made on the first row of a
                                    // restriction and kept for its later rows.
                                    if (restriction.Nutrient == null)
                                    {
                                        restriction.Nutrient = new Dictionary<string, Nutrient>();
                                    }

                                    // Restriction nutrients are keyed by nutrient name. When the
                                    // default-nutrient joins find nothing, the name is null, and
                                    // no nutrient is added for that row.
                                    var nutrientName = reader["RestrictionNutrientName"] == DBNull.Value ? null : reader["RestrictionNutrientName"].ToString();
                                    // Only the first row for a given nutrient name adds it; the
                                    // repeats, one per food row, are ignored.
                                    if (nutrientName != null && !restriction.Nutrient.ContainsKey(nutrientName))
                                    {
                                        var nutrient = new Nutrient();
                                        // This Nutrient gets only Id and type; its name is kept as
                                        // the dictionary key. It is a separate object from the
                                        // food nutrients cached in nut, even for the same nutrient
                                        // id.
                                        nutrient.Id = reader["RestrictionNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionNutrientId"].ToString());
                                        nutrient.NutrientTypeEnum = (NutrientTypeEnum)(reader["RestrictionTypeNutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionTypeNutrientId"]));
                                        restriction.Nutrient[nutrientName] = nutrient;
                                    }
                                }

                                // Food columns are NULL when the formulation has no foods; then
                                // only the formulation and restriction parts of the row are used.
                                var foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                if (foodId > 0)
                                {
                                    // The category decides the class: Blend rows become Blend
                                    // objects so they can hold component foods, and every other
                                    // category becomes a plain Food.
                                    var foodCategory = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));
                                    Food food = null;
                                    if (foodCategory == FoodCategoryTypeEnum.Blend)
                                    {
                                        food = new Blend();
                                    }
                                    else
                                    {
                                        food = new Food();
                                    }
                                    food.Id = foodId;
                                    food.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                    food.ViewerName = reader["FoodViewerName"] == DBNull.Value ? null : reader["FoodViewerName"].ToString();
                                    food.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                    food.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());
                                    // mixer stays null unless the food's MixerId found a Mixer row
                                    // whose Order is above 0.
                                    Mixer mixer = null;
                                    // Mixers are keyed by their Order, not their Id, in
                                    // formulationn.Mixer. An Order of 0 or NULL means the food is
                                    // not placed in a mixer. Two Mixer rows with the same Order
                                    // share one entry, and the first one read supplies its Id.
                                    var mixerOrder = reader["MixerOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerOrder"]);
                                    if (mixerOrder > 0)
                                    {
                                        if (!formulationn.Mixer.TryGetValue(mixerOrder, out mixer))
                                        {
                                            mixer = new Mixer();
                                            mixer.Id = reader["MixerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerId"]);
                                            mixer.Order = mixerOrder;
                                            formulationn.Mixer[mixerOrder] = mixer;
                                            // The attribute dictionary is made together with the
                                            // mixer, so the attribute step below can add to it
                                            // without a null check.
                                            mixer.MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();
                                        }

                                        // When no MixerAttribute row joined, the type reads as 0
                                        // and an entry under that value is added with quantity 0.
                                        // For each type only the first quantity read is kept.
                                        var mixerAttributeType = (MixerAttributeTypeEnum)(reader["MixerAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MixerAttributeTypeId"]));
                                        if (!mixer.MixerAttribute.ContainsKey(mixerAttributeType))
                                        {
                                            MixerAttribute mixerAttribute = new MixerAttribute();
                                            mixerAttribute.MixerAttributeType = mixerAttributeType;
                                            mixerAttribute.Quantity = (reader["MixerAttributeQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(reader["MixerAttributeQuantity"]));
                                            mixer.MixerAttribute[mixerAttributeType] = mixerAttribute;
                                        }
                                    }
                                    // FoodCategoryDefaultTypeId is cast to the same
                                    // FoodCategoryTypeEnum as the category itself; NULL becomes 0.
                                    food.FoodCategory = new FoodCategory();
                                    food.FoodCategory.FoodCategoryTypeEnum = foodCategory;
                                    food.FoodCategory.FoodCategoryDefaultTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryDefaultTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryDefaultTypeId"].ToString()));
                                    // Looks for a food already built in this formulation's list
                                    // with the same Unique() value; the branches below decide
                                    // whether to reuse it. Blend components are not kept in
                                    // formulationn.Food, so the component branch looks inside its
                                    // blend instead.
                                    var auxFood = formulationn.Food.Where(fo => fo.Unique() == food.Unique()).FirstOrDefault();

                                    // Three cases follow: the row is a blend; the row is a food
                                    // that belongs to a blend (FoodAssociateId set); or it is a
                                    // stand-alone food. A Blend-category food always takes the
                                    // first case, so it is never placed inside another blend.
                                    if (foodCategory == FoodCategoryTypeEnum.Blend)
                                    {

                                        // First row for this blend: it gets empty attribute,
                                        // nutrient and component collections before anything is
                                        // added to them.
                                        if (auxFood == null)
                                        {
                                            food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                            food.Nutrient = new Dictionary<string, FoodNutrient>();
                                            (food as Blend).Food = new Dictionary<string, Food>();
                                            // Components read before this row wait in a blend
                                            // that holds only the Id (see below).
                                            var waiting = formulationn.Food.Where(fo => fo.Id == food.Id).FirstOrDefault() as Blend;
                                            // A placeholder made earlier by a component row hands
                                            // over the components it gathered and is then removed,
                                            // so the blend appears once in the list.
                                            if (waiting != null)
                                            {
                                                (food as Blend).Food = waiting.Food;
                                                formulationn.Food.Remove(waiting);
                                            }

                                            // The cast is only for the Add; food was built as a
                                            // Blend in this case, so it keeps all blend data.
                                            formulationn.Food.Add(food as Blend);
                                        }
                                        else
                                        {
                                            // Later rows for the same blend switch to the stored
                                            // object, so the mixer, attribute and nutrient steps
                                            // below add to it, and the object built on this row is
                                            // dropped.
                                            food = auxFood;
                                        }
                                    }
                                    else if (reader["FoodAssociateId"] != DBNull.Value)
                                    {
                                        // FoodBlendId comes from the same FoodBlend row whose
                                        // FoodAssociateId was just checked, and names the blend
                                        // this food belongs to.
                                        var foodBlendId = Convert.ToInt32(reader["FoodBlendId"]);
                                        // The blend is found by Id among foods already added. The
                                        // rows come unordered and a blend is stored after its
                                        // foods, so a component read first is kept in a blend
                                        // holding only the Id until the blend's own row comes.
                                        var blend = formulationn.Food.Where(fo => fo.Id == foodBlendId).FirstOrDefault() as Blend;
                                        // Example: rows arrive as component 21 of blend 30, then
                                        // blend 30 itself. The first row finds no food with Id 30,
                                        // so it adds a placeholder Blend with Id 30 holding
                                        // component 21. The blend's own row then takes over that
                                        // component dictionary and removes the placeholder.
                                        if (blend == null)
                                        {
                                            blend = new Blend();
                                            blend.Id = foodBlendId;
                                            blend.Food = new Dictionary<string, Food>();
                                            formulationn.Food.Add(blend);
                                        }
                                        // Components are keyed by Unique() inside each blend. A
                                        // food that belongs to two blends gets a separate object
                                        // in each, since a new Food is built on every row.
                                        if (!blend.Food.ContainsKey(food.Unique()))
                                        {
                                            food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                            food.Nutrient = new Dictionary<string, FoodNutrient>();
                                            blend.Food.Add(food.Unique(), food);
                                        }
                                        else
                                        {
                                            // A repeat row of a known component switches to the
                                            // stored object, so its attributes and nutrients
                                            // collect there.
                                            food = blend.Food[food.Unique()];
                                        }
                                    }
                                    else if (auxFood == null)
                                    {
                                        // A stand-alone food seen for the first time gets empty
                                        // collections and joins the formulation's list.
                                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        food.Nutrient = new Dictionary<string, FoodNutrient>();

                                        formulationn.Food.Add(food);
                                    }
                                    else
                                    {
                                        // Repeat rows for a stand-alone food reuse the first
                                        // object; the one built on this row is discarded.
                                        food = auxFood;
                                    }   

                                    // food.Mixer gets a new Mixer holding only Id and Order, set
                                    // once. The mixer attributes stay on the shared entry in
                                    // formulationn.Mixer, which can be found by the same Order.
                                    if (mixer != null && food.Mixer == null)
                                    {
                                        food.Mixer = new Mixer();
                                        food.Mixer.Id = mixer.Id;
                                        food.Mixer.Order = mixer.Order;
                                    }

                                    // An attribute type of 0, or NULL, means no attribute on this
                                    // row. For each type only the first row's quantity is kept,
                                    // and a NULL quantity leaves the model default.
                                    var foodAttributeType = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);
                                    if (foodAttributeType != 0)
                                    {
                                        var foodAttributeTypeEnum = (FoodAttributeTypeEnum)foodAttributeType;
                                        if (!food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                                        {
                                            FoodAttribute foodAttribute = new FoodAttribute();
                                            foodAttribute.FoodAttributeType = foodAttributeTypeEnum;
                                            if (reader["FoodAttributeQuantity"] != DBNull.Value)
                                            {
                                                foodAttribute.Quantity = Convert.ToDouble(reader["FoodAttributeQuantity"]);   
                                            }
                                            food.FoodAttribute.Add(foodAttributeTypeEnum, foodAttribute);
                                        }
                                    }

                                    // The nut cache gives one Nutrient per id for the whole call,
                                    // built from the first row that names it; later rows for that
                                    // id reuse it and ignore their name columns.
                                    var nutrientId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    if (nutrientId != 0)
                                    {
                                        Nutrient nutrient = null;
                                        if (!nut.ContainsKey(nutrientId))
                                        {
                                            nutrient = new Nutrient();
                                            nutrient.Id = nutrientId;
                                            nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                            nutrient.ColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                            nut.Add(nutrient.Id, nutrient);
                                        }
                                        else
                                        {
                                            nutrient = nut[nutrientId];
                                        }                                        

                                        // Food nutrients are keyed by ColumnName, not by name or
                                        // id, so ColumnName must be non-null. The first row's
                                        // quantity wins and NULL becomes 0; the FoodNutrient
                                        // points back to its food and to the shared Nutrient.
                                        if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                        {
                                            var foodNutrient = new FoodNutrient();
                                            foodNutrient.Food = food;
                                            foodNutrient.Nutrient = nutrient;
                                            foodNutrient.Quantity = reader["FoodNutrientQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(reader["FoodNutrientQuantity"]);
                                            food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                        }
                                    }

                                }
                            }
                        }
                    }

                }
                catch (DbException ex)
                {
                    // Database errors are wrapped in RepositoryException, keeping the original
                    // message and the original exception as the inner one.
                    throw new RepositoryException(ex.Message, ex);
                }
                catch (Exception ex)
                {
                    // Any other exception is rethrown without wrapping.
                    throw ex;
                }
                finally
                {
                    // Runs on success and on error, before the using block disposes the
                    // connection.
                    CloseResources(conn);
                }
            }
            // Returned only when the whole read succeeded. A kind with no formulations has no key
            // at all rather than an empty dictionary.
            return results;
        }

        /// <summary>
        /// Loads the formulations of one customer, limited to farms flagged IsDefault = 1, and
        /// groups them by kind and name as GetById does. The tree is shallower: no restrictions,
        /// mixers, blends or report flag are read, and every food is a plain Food in one flat list
        /// per formulation.
        /// </summary>
        public IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetAllLevelByCutomerId(int id)
        {
            var results = new Dictionary<FormulationnEnum, IDictionary<string, Formulationn>>();
            // Nutrient cache for this call only, shared across all of the customer's formulations
            // so equal ids give one Nutrient object.
            var nut = new Dictionary<int, Nutrient>();
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The INNER JOINs to Farm and Customer drop formulations with no farm, on
                        // a farm not flagged IsDefault = 1, or whose farm has no customer row; the
                        // WHERE then keeps one customer. Rows still repeat per food attribute and
                        // nutrient: 2 foods with 2 attributes and 3 nutrients each come back as 2
                        // × 2 × 3 = 12 rows.
                        var query = @"SELECT 
	                                            sf.Id AS SupplementFormulationnId
	                                            ,sf.SupplementCategoryId AS SupplementFormulationnCategoryId
	                                            ,sf.Consumption AS SupplementFormulationnConsumption
	                                            ,sf.MixTotal AS SupplementFormulationnMixTotal
	                                            ,sf.BagTotal AS SupplementFormulationnBagTotal
	                                            ,sf.ExpirationDate AS SupplementFormulationnExpirationDate
	                                            ,sf.Observation AS SupplementFormulationnObservation
	                                            ,sf.PeriodFormulationnId AS SupplementFormulationnPeriodFormulationnId	
	                                            ,df.PhaseEnum AS DietFormulationnPhaseEnum
	                                            ,df.BreedTypeId AS BreedTypeId
	                                            ,df.GenderEnum AS DietFormulationnGenderEnum
	                                            ,df.StartWeight AS DietFormulationnStartWeight
	                                            ,df.EndWeight AS DietFormulationnEndWeight
	                                            ,df.AverageDailyGain AS DietFormulationnAverageDailyGain
	                                            ,df.DryMatterConsumption AS DietFormulationnDryMatterConsumption
	                                            ,df.AnimalQuantity AS DietFormulationnAnimalQuantity
	                                            ,df.InputYield AS DietFormulationnInputYield
	                                            ,df.OutYield AS DietFormulationnOutYield
	                                            ,df.Purchase AS DietFormulationnPurchase
	                                            ,df.Sale AS DietFormulationnSale
	                                            ,df.OperationalCost AS DietFormulationnOperationalCost
	                                            ,df.OtherCost AS DietFormulationnOtherCost
	                                            ,df.Observation AS DietFormulationnObservation
                                                ,df.Id AS DietFormulationnId
	                                            ,rf.Id as RationFormulationnId
	                                            ,rf.RationCategoryEnum AS RationFormulationnRationCategoryEnum
	                                            ,rf.Consumption AS RationFormulationnConsumption
	                                            ,rf.MixTotal AS RationFormulationnMixTotal
	                                            ,rf.BagTotal AS RationFormulationnBagTotal
	                                            ,rf.ExpirationDate AS RationFormulationnExpirationDate
	                                            ,rf.Observation AS RationFormulationnObservation	
	                                            ,fo.Id AS FormulationnId
	                                            ,fo.Name AS FormulationnName	
                                                ,fo.FormulationnStatusTypeId as FormulationnStatusTypeId
	                                            ,food.Id AS FoodId
	                                            ,food.IsSelected AS FoodIsSelected
	                                            ,food.Name AS FoodName
	                                            ,food.Number AS FoodNumber
	                                            ,food.FoodCategoryTypeId AS FoodCategoryTypeId
	                                            ,foa.FoodAttributeTypeId AS FoodAttributeTypeId
	                                            ,foa.Quantity AS FoodAttributeQuantity
	                                            ,fn.Quantity AS FoodNutrientQuantity
	                                            ,n.Id AS NutrientId
	                                            ,n.Name AS NutrientName
	                                            ,n.ColumnName AS NutrientColumnName
                                            FROM Formulationn fo
                                            INNER JOIN Farm fa
                                                ON fo.FarmId = fa.Id
                                                AND fa.IsDefault = 1
                                            INNER JOIN Customer c
                                                ON c.Id = fa.CustomerId
                                            LEFT JOIN RationFormulationn rf
	                                            ON fo.Id = rf.FormulationnId
                                            LEFT JOIN SupplementFormulationn sf
	                                            ON fo.Id = sf.FormulationnId
                                            LEFT JOIN DietFormulationn df
	                                            ON fo.Id = df.FormulationnId
                                            LEFT JOIN Food food
	                                            ON food.FormulationnId = fo.Id
                                            LEFT JOIN FoodAttribute foa
	                                            ON foa.FoodId = food.Id 
                                            LEFT JOIN FoodNutrient fn 
	                                            ON fn.FoodId = food.Id
                                            LEFT JOIN Nutrient n
	                                            ON n.Id = fn.NutrientId
                                    WHERE c.Id = @id;";
                        cmd.CommandText = query;
                        // The customer id is the only parameter; nothing is formatted into the SQL
                        // text.
                        cmd.Parameters.AddWithValue("id", id);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The formulation name is again the key that joins a row to a
                                // formulation already built.
                                var formulationnName = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                Formulationn formulationn = null;
                                var SupplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                var RationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                var DietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
                                // Lookup order is supplement, ration, diet, as in GetById; a name
                                // seen again under the same kind reuses the formulation built on
                                // its first row.
                                if (SupplementFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Supplement) && results[FormulationnEnum.Supplement].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Supplement][formulationnName];
                                }
                                else if (RationFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Ration) && results[FormulationnEnum.Ration].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Ration][formulationnName];
                                }
                                else if (DietFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Diet) && results[FormulationnEnum.Diet].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Diet][formulationnName];
                                }

                                // A new supplement formulation gets no report flag here, and of
                                // its collections only Food is created.
                                if (formulationn == null && SupplementFormulationnId > 0)
                                {
                                    var formulationnAlias = new SupplementFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    // SupplementFormulationnId holds sf.Id, while Id holds the
                                    // Formulationn row's id.
                                    formulationnAlias.SupplementFormulationnId = SupplementFormulationnId;
                                    formulationnAlias.BagTotal = reader["SupplementFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnBagTotal"]);
                                    formulationnAlias.MixTotal = reader["SupplementFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnMixTotal"]);
                                    formulationnAlias.PeriodFormulationn = (PeriodFormulationnEnum)(reader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnPeriodFormulationnId"]));
                                    formulationnAlias.SupplementCategory = (SupplementCategoryEnum)(reader["SupplementFormulationnCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnCategoryId"]));
                                    if (reader["SupplementFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        formulationnAlias.ExpirationDate = Convert.ToDateTime(reader["SupplementFormulationnExpirationDate"]);
                                    }
                                    formulationnAlias.Consumption = reader["SupplementFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnConsumption"]);
                                    formulationnAlias.Observation = reader["SupplementFormulationnObservation"] == DBNull.Value ? null : reader["SupplementFormulationnObservation"].ToString();
                                    // Only Food is initialised, because the food step below adds
                                    // to it directly; Mixer and Restriction are left as the model
                                    // sets them.
                                    formulationnAlias.Food = new List<Food>();
                                    if (!results.ContainsKey(FormulationnEnum.Supplement))
                                    {
                                        results[FormulationnEnum.Supplement] = new Dictionary<string, Formulationn>();
                                    }
                                    // Two supplement formulations with the same name on the
                                    // customer's default farms collide on this key, and Add throws
                                    // ArgumentException, which leaves the method as is since only
                                    // DbException is caught.
                                    results[FormulationnEnum.Supplement].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                // Reached only if no supplement row matched. A ration read here
                                // carries no start or end weight, confinement days or animal
                                // count.
                                if (formulationn == null && RationFormulationnId > 0)
                                {
                                    var formulationnAlias = new RationFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    formulationnAlias.RationFormulationnId = RationFormulationnId;
                                    formulationnAlias.BagTotal = reader["RationFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnBagTotal"]);
                                    formulationnAlias.MixTotal = reader["RationFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnMixTotal"]);
                                    formulationnAlias.RationCategoryEnum = (RationCategoryEnum)(reader["RationFormulationnRationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnRationCategoryEnum"]));
                                    if (reader["RationFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        formulationnAlias.ExpirationDate = Convert.ToDateTime(reader["RationFormulationnExpirationDate"]);
                                    }
                                    formulationnAlias.Consumption = reader["RationFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnConsumption"]);
                                    formulationnAlias.Observation = reader["RationFormulationnObservation"] == DBNull.Value ? null : reader["RationFormulationnObservation"].ToString();
                                    formulationnAlias.Food = new List<Food>();
                                    if (!results.ContainsKey(FormulationnEnum.Ration))
                                    {
                                        results[FormulationnEnum.Ration] = new Dictionary<string, Formulationn>();
                                    }
                                    // Ration names share one dictionary, so they must be unique
                                    // across the customer's default farms.
                                    results[FormulationnEnum.Ration].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                if (formulationn == null && DietFormulationnId > 0)
                                {
                                    // The diet fields read here are the same set GetById reads for
                                    // diets, apart from the report flag.
                                    var formulationnAlias = new DietFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    formulationnAlias.DietFormulationnId = DietFormulationnId;
                                    formulationnAlias.BreedTypeEnum = (BreedTypeEnum)(reader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["BreedTypeId"]));
                                    formulationnAlias.PhaseEnum = (PhaseEnum)(reader["DietFormulationnPhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnPhaseEnum"]));
                                    formulationnAlias.GenderEnum = (GenderEnum)(reader["DietFormulationnGenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnGenderEnum"]));
                                    formulationnAlias.StartWeight = reader["DietFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnStartWeight"]);
                                    formulationnAlias.AverageDailyGain = reader["DietFormulationnAverageDailyGain"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnAverageDailyGain"]);
                                    formulationnAlias.DryMatterConsumption = reader["DietFormulationnDryMatterConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnDryMatterConsumption"]);
                                    formulationnAlias.EndWeight = reader["DietFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnEndWeight"]);
                                    formulationnAlias.InputYield = reader["DietFormulationnInputYield"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnInputYield"]);
                                    formulationnAlias.OutYield = reader["DietFormulationnOutYield"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOutYield"]);
                                    formulationnAlias.Purchase = reader["DietFormulationnPurchase"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnPurchase"]);
                                    formulationnAlias.Sale = reader["DietFormulationnSale"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnSale"]);
                                    formulationnAlias.OperationalCost = reader["DietFormulationnOperationalCost"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOperationalCost"]);
                                    formulationnAlias.OtherCost = reader["DietFormulationnOtherCost"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOtherCost"]);
                                    formulationnAlias.Observation = reader["DietFormulationnObservation"] == DBNull.Value ? null : reader["DietFormulationnObservation"].ToString();
                                    formulationnAlias.AnimalQuantity = reader["DietFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnAnimalQuantity"]);
                                    formulationnAlias.Food = new List<Food>();
                                    if (!results.ContainsKey(FormulationnEnum.Diet))
                                    {
                                        results[FormulationnEnum.Diet] = new Dictionary<string, Formulationn>();
                                    }
                                    // The diet is stored by name like the other two kinds; Food is
                                    // its only collection set here.
                                    results[FormulationnEnum.Diet].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                // Food columns are NULL for a formulation with no foods; the
                                // formulation is still kept with an empty food list.
                                var foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                if (foodId > 0)
                                {
                                    // Every food is a plain Food, even one in the Blend category.
                                    // No blend grouping or mixer is read here, and ViewerName and
                                    // the default category are left unset.
                                    var food = new Food();
                                    food.Id = foodId;
                                    food.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                    food.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                    food.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());
                                    food.FoodCategory = new FoodCategory();
                                    food.FoodCategory.FoodCategoryTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));
                                    // Foods are deduplicated by Unique() within the formulation's
                                    // flat list.
                                    var auxFood = formulationn.Food.Where(fo => fo.Unique() == food.Unique()).FirstOrDefault();
                                    if (auxFood == null)
                                    {
                                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        food.Nutrient = new Dictionary<string, FoodNutrient>();

                                        formulationn.Food.Add(food);
                                    }
                                    else
                                    {
                                        food = auxFood;
                                    }

                                    // A type of 0 or NULL means the row has no food attribute. Per
                                    // type the first row's quantity is kept, and a NULL quantity
                                    // leaves the model default.
                                    var foodAttributeType = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);
                                    if (foodAttributeType != 0)
                                    {
                                        var foodAttributeTypeEnum = (FoodAttributeTypeEnum)foodAttributeType;
                                        if (!food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                                        {
                                            FoodAttribute foodAttribute = new FoodAttribute();
                                            foodAttribute.FoodAttributeType = foodAttributeTypeEnum;
                                            if (reader["FoodAttributeQuantity"] != DBNull.Value)
                                            {
                                                foodAttribute.Quantity = Convert.ToDouble(reader["FoodAttributeQuantity"]);
                                            }
                                            food.FoodAttribute.Add(foodAttributeTypeEnum, foodAttribute);
                                        }
                                    }

                                    // Nutrients come from the per-call cache, so the first row
                                    // that names an id decides its Name and ColumnName.
                                    var nutrientId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    if (nutrientId != 0)
                                    {
                                        Nutrient nutrient = null;
                                        if (!nut.ContainsKey(nutrientId))
                                        {
                                            nutrient = new Nutrient();
                                            nutrient.Id = nutrientId;
                                            nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                            nutrient.ColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                            nut.Add(nutrient.Id, nutrient);
                                        }
                                        else
                                        {
                                            nutrient = nut[nutrientId];
                                        }

                                        // Food nutrients are keyed by ColumnName, which must be
                                        // non-null. The first quantity wins and NULL becomes 0.
                                        if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                        {
                                            var foodNutrient = new FoodNutrient();
                                            foodNutrient.Food = food;
                                            foodNutrient.Nutrient = nutrient;
                                            foodNutrient.Quantity = reader["FoodNutrientQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(reader["FoodNutrientQuantity"]);
                                            food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                        }
                                    }

                                }
                            }
                        }
                    }

                }
                catch (DbException ex)
                {
                    // Only database errors are translated. Other exceptions pass through
                    // untouched, after the finally block has run.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs whether the read ended normally or with an error.
                    CloseResources(conn);
                }
            }
            // Kinds with no formulations for this customer are missing from the result rather than
            // mapped to empty dictionaries.
            return results;
        }

        /// <summary>
        /// Same query shape and mapping as the customer read, but filtered by one farm id with no
        /// IsDefault condition, so formulations on any farm can be read this way. Foods are flat
        /// plain Food objects, and no restrictions, mixers or blends are read.
        /// </summary>
        public IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetAllLevelByFarmId(int id)
        {
            var results = new Dictionary<FormulationnEnum, IDictionary<string, Formulationn>>();
            // Per-call nutrient cache, so foods across this farm's formulations share one Nutrient
            // object per id.
            var nut = new Dictionary<int, Nutrient>();
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Customer is still INNER JOINed although nothing is read from it, so a
                        // farm whose CustomerId has no matching Customer row returns nothing. Rows
                        // repeat once per food attribute and nutrient combination.
                        var query = @"SELECT 
	                                            sf.Id AS SupplementFormulationnId
	                                            ,sf.SupplementCategoryId AS SupplementFormulationnCategoryId
	                                            ,sf.Consumption AS SupplementFormulationnConsumption
	                                            ,sf.MixTotal AS SupplementFormulationnMixTotal
	                                            ,sf.BagTotal AS SupplementFormulationnBagTotal
	                                            ,sf.ExpirationDate AS SupplementFormulationnExpirationDate
	                                            ,sf.Observation AS SupplementFormulationnObservation
	                                            ,sf.PeriodFormulationnId AS SupplementFormulationnPeriodFormulationnId	
	                                            ,df.PhaseEnum AS DietFormulationnPhaseEnum
	                                            ,df.BreedTypeId AS BreedTypeId
	                                            ,df.GenderEnum AS DietFormulationnGenderEnum
	                                            ,df.StartWeight AS DietFormulationnStartWeight
	                                            ,df.EndWeight AS DietFormulationnEndWeight
	                                            ,df.AverageDailyGain AS DietFormulationnAverageDailyGain
	                                            ,df.DryMatterConsumption AS DietFormulationnDryMatterConsumption
	                                            ,df.AnimalQuantity AS DietFormulationnAnimalQuantity
	                                            ,df.InputYield AS DietFormulationnInputYield
	                                            ,df.OutYield AS DietFormulationnOutYield
	                                            ,df.Purchase AS DietFormulationnPurchase
	                                            ,df.Sale AS DietFormulationnSale
	                                            ,df.OperationalCost AS DietFormulationnOperationalCost
	                                            ,df.OtherCost AS DietFormulationnOtherCost
	                                            ,df.Observation AS DietFormulationnObservation
                                                ,df.Id AS DietFormulationnId
	                                            ,rf.Id as RationFormulationnId
	                                            ,rf.RationCategoryEnum AS RationFormulationnRationCategoryEnum
	                                            ,rf.Consumption AS RationFormulationnConsumption
	                                            ,rf.MixTotal AS RationFormulationnMixTotal
	                                            ,rf.BagTotal AS RationFormulationnBagTotal
	                                            ,rf.ExpirationDate AS RationFormulationnExpirationDate
	                                            ,rf.Observation AS RationFormulationnObservation	
	                                            ,fo.Id AS FormulationnId
	                                            ,fo.Name AS FormulationnName	
                                                ,fo.FormulationnStatusTypeId as FormulationnStatusTypeId
	                                            ,food.Id AS FoodId
	                                            ,food.IsSelected AS FoodIsSelected
	                                            ,food.Name AS FoodName
	                                            ,food.Number AS FoodNumber
	                                            ,food.FoodCategoryTypeId AS FoodCategoryTypeId
	                                            ,foa.FoodAttributeTypeId AS FoodAttributeTypeId
	                                            ,foa.Quantity AS FoodAttributeQuantity
	                                            ,fn.Quantity AS FoodNutrientQuantity
	                                            ,n.Id AS NutrientId
	                                            ,n.Name AS NutrientName
	                                            ,n.ColumnName AS NutrientColumnName
                                            FROM Formulationn fo
                                            INNER JOIN Farm fa
                                                ON fo.FarmId = fa.Id
                                            INNER JOIN Customer c
                                                ON c.Id = fa.CustomerId
                                            LEFT JOIN RationFormulationn rf
	                                            ON fo.Id = rf.FormulationnId
                                            LEFT JOIN SupplementFormulationn sf
	                                            ON fo.Id = sf.FormulationnId
                                            LEFT JOIN DietFormulationn df
	                                            ON fo.Id = df.FormulationnId
                                            LEFT JOIN Food food
	                                            ON food.FormulationnId = fo.Id
                                            LEFT JOIN FoodAttribute foa
	                                            ON foa.FoodId = food.Id 
                                            LEFT JOIN FoodNutrient fn 
	                                            ON fn.FoodId = food.Id
                                            LEFT JOIN Nutrient n
	                                            ON n.Id = fn.NutrientId
                                    WHERE fa.id = @id ";
                        cmd.CommandText = query;
                        // The farm id is bound as a parameter and compared with fa.id.
                        cmd.Parameters.AddWithValue("id", id);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Name is the key that maps later rows back to a formulation.
                                var formulationnName = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                Formulationn formulationn = null;
                                var SupplementFormulationnId = reader["SupplementFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnId"]);
                                var RationFormulationnId = reader["RationFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnId"]);
                                var DietFormulationnId = reader["DietFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnId"]);
                                // Supplement, then ration, then diet decide both the lookup and
                                // the kind a new formulation gets.
                                if (SupplementFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Supplement) && results[FormulationnEnum.Supplement].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Supplement][formulationnName];
                                }
                                else if (RationFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Ration) && results[FormulationnEnum.Ration].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Ration][formulationnName];
                                }
                                else if (DietFormulationnId > 0 && results.ContainsKey(FormulationnEnum.Diet) && results[FormulationnEnum.Diet].ContainsKey(formulationnName))
                                {
                                    formulationn = results[FormulationnEnum.Diet][formulationnName];
                                }

                                // A formulation whose ids for all three kinds are 0 matches none
                                // of the creation branches below.
                                if (formulationn == null && SupplementFormulationnId > 0)
                                {
                                    var formulationnAlias = new SupplementFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    formulationnAlias.SupplementFormulationnId = SupplementFormulationnId;
                                    formulationnAlias.BagTotal = reader["SupplementFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnBagTotal"]);
                                    formulationnAlias.MixTotal = reader["SupplementFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnMixTotal"]);
                                    formulationnAlias.PeriodFormulationn = (PeriodFormulationnEnum)(reader["SupplementFormulationnPeriodFormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnPeriodFormulationnId"]));
                                    formulationnAlias.SupplementCategory = (SupplementCategoryEnum)(reader["SupplementFormulationnCategoryId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SupplementFormulationnCategoryId"]));
                                    if (reader["SupplementFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        formulationnAlias.ExpirationDate = Convert.ToDateTime(reader["SupplementFormulationnExpirationDate"]);
                                    }
                                    formulationnAlias.Consumption = reader["SupplementFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["SupplementFormulationnConsumption"]);
                                    formulationnAlias.Observation = reader["SupplementFormulationnObservation"] == DBNull.Value ? null : reader["SupplementFormulationnObservation"].ToString();
                                    // Only the food list is set up for this read; no restriction
                                    // or mixer collection is filled.
                                    formulationnAlias.Food = new List<Food>();
                                    if (!results.ContainsKey(FormulationnEnum.Supplement))
                                    {
                                        results[FormulationnEnum.Supplement] = new Dictionary<string, Formulationn>();
                                    }
                                    // Same-named supplement formulations on this farm collide
                                    // here, and Add throws ArgumentException.
                                    results[FormulationnEnum.Supplement].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                // Runs only if no supplement row matched; ration weights, days and
                                // animal counts are not read here.
                                if (formulationn == null && RationFormulationnId > 0)
                                {
                                    var formulationnAlias = new RationFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    formulationnAlias.RationFormulationnId = RationFormulationnId;
                                    formulationnAlias.BagTotal = reader["RationFormulationnBagTotal"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnBagTotal"]);
                                    formulationnAlias.MixTotal = reader["RationFormulationnMixTotal"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnMixTotal"]);
                                    formulationnAlias.RationCategoryEnum = (RationCategoryEnum)(reader["RationFormulationnRationCategoryEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RationFormulationnRationCategoryEnum"]));
                                    if (reader["RationFormulationnExpirationDate"] != DBNull.Value)
                                    {
                                        formulationnAlias.ExpirationDate = Convert.ToDateTime(reader["RationFormulationnExpirationDate"]);
                                    }
                                    formulationnAlias.Consumption = reader["RationFormulationnConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["RationFormulationnConsumption"]);
                                    formulationnAlias.Observation = reader["RationFormulationnObservation"] == DBNull.Value ? null : reader["RationFormulationnObservation"].ToString();
                                    // Food is the one collection this branch needs, as only foods
                                    // are attached below.
                                    formulationnAlias.Food = new List<Food>();
                                    if (!results.ContainsKey(FormulationnEnum.Ration))
                                    {
                                        results[FormulationnEnum.Ration] = new Dictionary<string, Formulationn>();
                                    }
                                    // The ration name must be unique among this farm's ration
                                    // formulations.
                                    results[FormulationnEnum.Ration].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                // A diet is created only when neither a supplement nor a ration
                                // row matched.
                                if (formulationn == null && DietFormulationnId > 0)
                                {
                                    var formulationnAlias = new DietFormulationn();
                                    formulationnAlias.Id = reader["FormulationnId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnId"]);
                                    formulationnAlias.Name = reader["FormulationnName"] == DBNull.Value ? null : reader["FormulationnName"].ToString();
                                    formulationnAlias.FormulationnStatusType = (FormulationnStatusTypeEnum)(reader["FormulationnStatusTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnStatusTypeId"].ToString()));
                                    formulationnAlias.DietFormulationnId = DietFormulationnId;
                                    formulationnAlias.BreedTypeEnum = (BreedTypeEnum)(reader["BreedTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["BreedTypeId"]));
                                    formulationnAlias.PhaseEnum = (PhaseEnum)(reader["DietFormulationnPhaseEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnPhaseEnum"]));
                                    formulationnAlias.GenderEnum = (GenderEnum)(reader["DietFormulationnGenderEnum"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnGenderEnum"]));
                                    formulationnAlias.StartWeight = reader["DietFormulationnStartWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnStartWeight"]);
                                    formulationnAlias.AverageDailyGain = reader["DietFormulationnAverageDailyGain"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnAverageDailyGain"]);
                                    formulationnAlias.DryMatterConsumption = reader["DietFormulationnDryMatterConsumption"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnDryMatterConsumption"]);
                                    formulationnAlias.EndWeight = reader["DietFormulationnEndWeight"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnEndWeight"]);
                                    formulationnAlias.InputYield = reader["DietFormulationnInputYield"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnInputYield"]);
                                    formulationnAlias.OutYield = reader["DietFormulationnOutYield"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOutYield"]);
                                    formulationnAlias.Purchase = reader["DietFormulationnPurchase"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnPurchase"]);
                                    formulationnAlias.Sale = reader["DietFormulationnSale"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnSale"]);
                                    formulationnAlias.OperationalCost = reader["DietFormulationnOperationalCost"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOperationalCost"]);
                                    formulationnAlias.OtherCost = reader["DietFormulationnOtherCost"] == DBNull.Value ? 0 : Convert.ToDouble(reader["DietFormulationnOtherCost"]);
                                    formulationnAlias.Observation = reader["DietFormulationnObservation"] == DBNull.Value ? null : reader["DietFormulationnObservation"].ToString();
                                    formulationnAlias.AnimalQuantity = reader["DietFormulationnAnimalQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(reader["DietFormulationnAnimalQuantity"]);
                                    // As with the other kinds, only the food list is created.
                                    formulationnAlias.Food = new List<Food>();
                                    if (!results.ContainsKey(FormulationnEnum.Diet))
                                    {
                                        results[FormulationnEnum.Diet] = new Dictionary<string, Formulationn>();
                                    }
                                    // Diet names on this farm must be unique, since Add throws
                                    // ArgumentException on a repeated key.
                                    results[FormulationnEnum.Diet].Add(formulationnAlias.Name, formulationnAlias);
                                    formulationn = formulationnAlias;
                                }
                                // Foods with NULL ids are skipped; the formulation then keeps an
                                // empty list.
                                var foodId = reader["FoodId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodId"].ToString());
                                if (foodId > 0)
                                {
                                    // Built as a plain Food whatever its category; later rows for
                                    // the same food reuse the first object.
                                    var food = new Food();
                                    food.Id = foodId;
                                    food.Name = reader["FoodName"] == DBNull.Value ? null : reader["FoodName"].ToString();
                                    food.Number = reader["FoodNumber"] == DBNull.Value ? null : reader["FoodNumber"].ToString();
                                    food.IsSelected = reader["FoodIsSelected"] != DBNull.Value && Convert.ToBoolean(reader["FoodIsSelected"].ToString());
                                    food.FoodCategory = new FoodCategory();
                                    food.FoodCategory.FoodCategoryTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodCategoryTypeId"].ToString()));
                                    // Matches an earlier food of this formulation by Unique(), so
                                    // repeat rows do not add duplicates.
                                    var auxFood = formulationn.Food.Where(fo => fo.Unique() == food.Unique()).FirstOrDefault();
                                    if (auxFood == null)
                                    {
                                        food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                                        food.Nutrient = new Dictionary<string, FoodNutrient>();

                                        formulationn.Food.Add(food);
                                    }
                                    else
                                    {
                                        food = auxFood;
                                    }

                                    // Attribute type 0 or NULL means no attribute; the first
                                    // quantity per type is kept.
                                    var foodAttributeType = reader["FoodAttributeTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FoodAttributeTypeId"]);
                                    if (foodAttributeType != 0)
                                    {
                                        var foodAttributeTypeEnum = (FoodAttributeTypeEnum)foodAttributeType;
                                        if (!food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                                        {
                                            FoodAttribute foodAttribute = new FoodAttribute();
                                            foodAttribute.FoodAttributeType = foodAttributeTypeEnum;
                                            if (reader["FoodAttributeQuantity"] != DBNull.Value)
                                            {
                                                foodAttribute.Quantity = Convert.ToDouble(reader["FoodAttributeQuantity"]);
                                            }
                                            food.FoodAttribute.Add(foodAttributeTypeEnum, foodAttribute);
                                        }
                                    }

                                    // Nutrients are shared through the per-call cache, built from
                                    // the first row for each id.
                                    var nutrientId = reader["NutrientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientId"]);
                                    if (nutrientId != 0)
                                    {
                                        Nutrient nutrient = null;
                                        if (!nut.ContainsKey(nutrientId))
                                        {
                                            nutrient = new Nutrient();
                                            nutrient.Id = nutrientId;
                                            nutrient.Name = reader["NutrientName"] == DBNull.Value ? null : reader["NutrientName"].ToString();
                                            nutrient.ColumnName = reader["NutrientColumnName"] == DBNull.Value ? null : reader["NutrientColumnName"].ToString();
                                            nut.Add(nutrient.Id, nutrient);
                                        }
                                        else
                                        {
                                            nutrient = nut[nutrientId];
                                        }

                                        // Keyed by ColumnName; repeat rows for the same food and
                                        // nutrient add nothing.
                                        if (!food.Nutrient.ContainsKey(nutrient.ColumnName))
                                        {
                                            var foodNutrient = new FoodNutrient();
                                            foodNutrient.Food = food;
                                            foodNutrient.Nutrient = nutrient;
                                            foodNutrient.Quantity = reader["FoodNutrientQuantity"] == DBNull.Value ? 0 : Convert.ToDouble(reader["FoodNutrientQuantity"]);
                                            food.Nutrient.Add(nutrient.ColumnName, foodNutrient);
                                        }
                                    }

                                }
                            }
                        }
                    }

                }
                catch (DbException ex)
                {
                    // Database failures become RepositoryException with the original as inner
                    // exception; other exceptions are not caught here.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on both paths before the connection is disposed.
                    CloseResources(conn);
                }
            }
            // A farm with no formulations, or with a missing customer row, gives an empty
            // dictionary.
            return results;
        }

    }
}
