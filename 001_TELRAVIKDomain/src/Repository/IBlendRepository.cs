/*
 * Blend persistence; CreateCmd and DeleteByFormulationn run on a caller's SQLite connection, and
 * GetAllByFormulationnId returns Food items, not blends.
 */
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{

    public interface IBlendRepository
    {
        void Create(Blend blend);
        void Delete(Blend blend);

        void CreateCmd(Blend blend, SQLiteConnection conn);

        void DeleteByFormulationn(Formulationn formulationn, SQLiteConnection conn);

        ICollection<Food> GetAllByFormulationnId(int id);
    }
}
