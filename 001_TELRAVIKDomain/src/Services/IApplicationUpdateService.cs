/*
 * Declares serving an update as a Stream per ApplicationEnum, recording an ApplicationUpdate, and
 * IncreaseRequest, which returns an int.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.IO;

    public interface IApplicationUpdateService
    {
        Stream Get(ApplicationEnum applicationType);

        void Create(ApplicationUpdate applicationUpdate);

        int IncreaseRequest(ApplicationUpdate applicationUpdate);
    }
}
