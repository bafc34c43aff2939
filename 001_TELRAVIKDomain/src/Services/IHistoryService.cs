/*
 * Declares a single call that records history for a User.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;

    public interface IHistoryService
    {
        void CreateHistory(User user);
    }
}
