/*
 * Returns the culture names in a Language model straight from the repository's GetCmd, with no
 * validation or exception wrapping.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class LanguageService : ServiceBase, ILanguageService
	{
		private readonly ILanguageRepository _languageRepository;
		public LanguageService(ILanguageRepository languageRepository)
		{
			_languageRepository = languageRepository;
		}

		public Language GetCulturesNames()
		{
			return _languageRepository.GetCmd();
		}
	}
}
