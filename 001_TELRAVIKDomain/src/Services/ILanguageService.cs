/*
 * Declares one parameterless read that returns a Language of culture names.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;
    public interface ILanguageService
    {
        Language GetCulturesNames();
    }
}
