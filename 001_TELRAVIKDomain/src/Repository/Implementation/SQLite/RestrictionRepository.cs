using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// The limits a formulation overrides, one Restriction row per bound (Min or Max) of each
    /// default restriction. Formulationn.Restriction is keyed by the RestrictionDefault id, which
    /// the readers also put back in Restriction.Id. All methods run on the caller's connection and
    /// transaction.
    /// </summary>
    public class RestrictionRepository : SQLiteBaseRepository, IRestrictionRepository
    {
        /// <summary>
        /// Writes the bound named by restrictionType: Min stores restriction.Min, Max stores
        /// restriction.Max (a null bound is stored as NULL, meaning no limit).
        /// </summary>
        public void CreateCmd(RestrictionValueTypeEnum restrictionType, Restriction restriction, Formulationn formulationn, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO Restriction
                                            (FormulationnId
                                            ,RestrictionDefaultId
                                            ,RestrictionValueTypeId
                                            ,Value)
                                        VALUES
                                            (@formulationnId
                                            ,@restrictionDefaultId
                                            ,@restrictionValueTypeId
                                            ,@value);";

                double? value = restrictionType == RestrictionValueTypeEnum.Min ? restriction.Min : restriction.Max;

                cmd.Parameters.AddWithValue("formulationnId", formulationn.Id);
                cmd.Parameters.AddWithValue("restrictionDefaultId", restriction.Id);
                cmd.Parameters.AddWithValue("restrictionValueTypeId", (int)restrictionType);
                cmd.Parameters.AddWithValue("value", value.HasValue ? (object)value.Value : DBNull.Value);

                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmd(int formulationnId, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM Restriction
                                    WHERE FormulationnId = @formulationnId";

                cmd.Parameters.AddWithValue("formulationnId", formulationnId);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Replaces the formulation's stored restrictions with Formulationn.Restriction, so saving
        /// twice in one transaction leaves one copy. The value type says which bounds the
        /// formulation overrides: Min, Max, or both for MinMax. A null dictionary only clears.
        /// </summary>
        public void SaveCmd(Formulationn formulationn, SQLiteConnection conn)
        {
            DeleteCmd(formulationn.Id, conn);

            if (formulationn.Restriction == null)
                return;

            foreach (var keyValue in formulationn.Restriction)
            {
                var restriction = keyValue.Value;
                // Restrictions built by the pages carry their default's id only as the key.
                restriction.Id = keyValue.Key;

                if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Min || restriction.RestrictionValueType == RestrictionValueTypeEnum.MinMax)
                {
                    CreateCmd(RestrictionValueTypeEnum.Min, restriction, formulationn, conn);
                }

                if (restriction.RestrictionValueType == RestrictionValueTypeEnum.Max || restriction.RestrictionValueType == RestrictionValueTypeEnum.MinMax)
                {
                    CreateCmd(RestrictionValueTypeEnum.Max, restriction, formulationn, conn);
                }
            }
        }
    }
}
