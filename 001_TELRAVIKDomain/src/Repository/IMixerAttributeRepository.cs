/*
 * Declares creation of MixerAttribute records, with or without a caller-supplied SQLiteConnection,
 * and deletion by mixer id or formulationn id.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Data.SQLite;

    public interface IMixerAttributeRepository
    {
        void Create(MixerAttribute mixerAttribute);

        void CreateCmd(MixerAttribute mixerAttribute, SQLiteConnection conn);

        void DeleteByMixerId(int id, SQLiteConnection conn);

        void DeleteByFormulationnId(int id, SQLiteConnection conn);
    }
}
