/*
 * Declares storage for FoodUpdate records over the general DbConnection type. DeleteCmd and
 * GetLastVersionCmd also take a DbTransaction, while CreateVersionCmd takes only a connection.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Data.Common;

    public interface IFoodUpdateRepository
    {
        void Create(FoodUpdate foodUpdate);

        FoodUpdate Get();

        void DeleteCmd(DbConnection conn, DbTransaction trans);

        void CreateVersionCmd(FoodUpdate foodUpdate, DbConnection conn);

        FoodUpdate GetLastVersion();

        FoodUpdate GetLastVersionCmd(DbConnection conn, DbTransaction trans);
    }
}
