/*
 * Diet formulation persistence: standalone create, update, delete and formulate calls, plus Cmd
 * variants and a Delete overload that run on a caller's SQLite connection. Reads go by id, search
 * text or farm.
 */
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Data.SQLite;


namespace TELRAVIK.Domain.Repository
{
    public interface IDietFormulationnRepository
    {
        void Create(DietFormulationn dietFormulationn);

        void Update(DietFormulationn dietFormulationn);

        void Delete(DietFormulationn dietFormulationn);
        void Delete(DietFormulationn df, SQLiteConnection conn);

        ICollection<DietFormulationn> List(string search);


        DietFormulationn GetById(int id);

        void UpdateCmd(DietFormulationn dietFormulationn, SQLiteConnection conn);

        void DeleteCmd(int id, SQLiteConnection conn);

        void CreateCmd(DietFormulationn dietFormulationn, SQLiteConnection conn);
        ICollection<DietFormulationn> GetByFarm(int id);

        /// <summary>
        /// clearMixer is a flag passed in with the formulation; FormulateCmd has no such flag.
        /// </summary>
        void Formulate(DietFormulationn dietFormulationn, bool clearMixer);

        void FormulateCmd(DietFormulationn dietFormulationn, SQLiteConnection conn);


    }
}
