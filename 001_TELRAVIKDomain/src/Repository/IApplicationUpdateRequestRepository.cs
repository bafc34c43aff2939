/*
 * Creates, reads and updates ApplicationUpdate records; Get takes an ApplicationUpdate rather than
 * an id.
 */
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository
{
    public interface IApplicationUpdateRequestRepository
    {
        void Create(ApplicationUpdate applicationUpdate);

        ApplicationUpdate Get(ApplicationUpdate applicationUpdate);

        void Update(ApplicationUpdate applicationUpdate);
    }
}
