/*
 * Declares commands on a caller-supplied SQLiteConnection that write one Restriction with its
 * RestrictionValueTypeEnum, save a whole Formulationn, or delete by formulationn id.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Data.SQLite;

    public interface IRestrictionRepository
    {
        void CreateCmd(RestrictionValueTypeEnum restrictionType, Restriction restriction, Formulationn formulationn, SQLiteConnection conn);

        void DeleteCmd(int formulationnId, SQLiteConnection conn);

        void SaveCmd(Formulationn formulationn, SQLiteConnection conn);
    }
}
