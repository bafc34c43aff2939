/*
 * Declares a single parameterless read that returns a Language.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;

    public interface ILanguageRepository
    {
        Language GetCmd();
    }
}
