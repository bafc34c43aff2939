/*
 * Stores application update records per ApplicationEnum. Members ending in Cmd take a caller's
 * DbConnection, and delete and last-version reads also take a DbTransaction. The others need
 * neither.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Data.Common;

namespace TELRAVIK.Domain.Repository
{
    public interface IApplicationUpdateRepository
    {
        void Create(ApplicationUpdate applicationUpdate);

        void DeleteCmd(ApplicationEnum applicationType, DbConnection conn, DbTransaction trans);

        void CreateVersionCmd(ApplicationUpdate applicationUpdate, DbConnection conn);

        ApplicationUpdate GetLastVersion(ApplicationEnum applicationType);
        ApplicationUpdate GetLastVersionCmd(ApplicationEnum applicationType, DbConnection conn, DbTransaction trans);
        ICollection<ApplicationUpdate> Get();
    }
}
