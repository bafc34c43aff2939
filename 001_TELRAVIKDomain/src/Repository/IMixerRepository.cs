using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    /// <summary>
    /// Loads and persists the mixers belonging to a formulation, keyed by mixer order.
    /// Mixer persistence. Methods ending in Cmd use a connection the caller supplies.
    /// </summary>
    public interface IMixerRepository
    {
        void Create(Mixer mixer);

        void Update(Mixer mixer);

        void Delete(Mixer mixer);

        void CreateCmd(Mixer mixer, SQLiteConnection conn);

        void UpdateCmd(Mixer mixer, SQLiteConnection conn);

        void DeleteCmd(Mixer mixer, SQLiteConnection conn);

        void DeleteByFormulationnId(int id, SQLiteConnection conn);

        /// <summary>
        /// Results are keyed by an int.
        /// </summary>
        IDictionary<int, Mixer> GetByFormulationnId(Formulationn formulationn);

        /// <summary>
        /// Creates mixers from a formulation.
        /// </summary>
        void Create(Formulationn formulationn);
    }
}
