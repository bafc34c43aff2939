/*
 * Exports chosen formulations as a flat list in a DTO and, on import, brings such a list back into
 * a farm of the local database. An import takes the file through ValidatePathImport and
 * ParserFile, then each formulation through ValidateImport before Create. ValidateImport sets the
 * farm and clears the ids that Create needs cleared to insert new rows. Reads go through the
 * generic formulation repository and inserts through the repository of the formulation's kind. Bad
 * input raises ValidationException, and repository failures are rethrown as ServiceException with
 * the same message.
 */
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.IO;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.Serialize;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// Export of formulations to a file and their import into a farm chosen by the user. Each
    /// formulation is created again through the repository of its kind.
    /// </summary>
    public class FormulationnService : ServiceBase, IFormulationnService
    {
        /// <summary>
        /// Here the generic repository serves only reads across all kinds, while each of the three
        /// typed ones does the inserts for its own kind.
        /// </summary>
        private readonly IFormulationnRepository _formulationnRepository;
        private readonly IDietFormulationnRepository _dietFormulationnRepository;
        private readonly IRationFormulationnRepository _rationFormulationnRepository;
        private readonly ISupplementFormulationnRepository _supplementFormulationnRepository;

        public FormulationnService(IFormulationnRepository formulationnRepository, IDietFormulationnRepository dietFormulationnRepository,
            IRationFormulationnRepository rationFormulationnRepository, ISupplementFormulationnRepository supplementFormulationnRepository)
        {
            _formulationnRepository = formulationnRepository;
            _dietFormulationnRepository = dietFormulationnRepository;
            _rationFormulationnRepository = rationFormulationnRepository;
            _supplementFormulationnRepository = supplementFormulationnRepository;
        }

        /// <summary>
        /// The selected formulations with foods, restrictions and mixers, grouped by kind and
        /// name; the page serializes the result into the .nif file.
        /// </summary>
        public FormulationnImportDTO Export(int[] id)
        {
            // A null or empty selection is refused before any query is made; the message template
            // takes a line break as its argument.
            if (id == null || id.Length == 0)
            {
                throw new ValidationException(string.Format(StringsWords.RegisterExport, Environment.NewLine));
            }

            try
            {
                var formulationnImportDTO = new FormulationnImportDTO();
                // The repository groups by kind and then by name, and both levels are flattened
                // here: ids of two diets and one ration give a list of three formulations, in the
                // repository's enumeration order.
                foreach (var formulationnByEnum in _formulationnRepository.GetById(id))
                {
                    foreach (var formulationn in formulationnByEnum.Value.Values)
                    {
                        formulationnImportDTO.Formulationn.Add(formulationn);
                    }
                }
                return formulationnImportDTO;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Passes the per-kind, per-name dictionary straight through and wraps only repository
        /// errors.
        /// </summary>
        public IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetAllLevelByCutomerId(int id)
        {
            try
            {
                return _formulationnRepository.GetAllLevelByCutomerId(id);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void ValidatePathImport(string filename, string extension)
        {
            // Existence is checked first, so a missing file reports Notfile even when its
            // extension is also wrong.
            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
            {
                throw new ValidationException(StringsWords.Notfile);
            }

            // The comparison includes the dot and ignores case: for "farm.NIF", Path.GetExtension
            // yields ".NIF", which matches ".nif" but never matches "nif".
            if (!string.Equals(Path.GetExtension(filename), extension, StringComparison.OrdinalIgnoreCase))
            {
                throw new ValidationException(StringsWords.ErrorReadFile);
            }
        }

        /// <summary>
        /// Reads the decompressed export file; its JSON carries the type of each formulation.
        /// </summary>
        public FormulationnImportDTO ParserFile(string fileName)
        {
            FormulationnImportDTO formulationnImportDTO = null;
            try
            {
                // The whole file is read into memory as text; only JSON and I/O failures become
                // ValidationException, and any other exception passes through unchanged.
                formulationnImportDTO = SerializeUtil.Deserialize<FormulationnImportDTO>(File.ReadAllText(fileName));
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is IOException)
            {
                throw new ValidationException(StringsWords.ErrorReadContentCorrupt, e);
            }

            // A null result is refused as corrupt rather than returned to the caller.
            if (formulationnImportDTO == null)
            {
                throw new ValidationException(StringsWords.ErrorReadContentCorrupt);
            }
            return formulationnImportDTO;
        }

        /// <summary>
        /// Moves the formulation into the chosen farm and drops the ids it had on the other
        /// machine, so Create writes new rows. The name rules are those of a save.
        /// </summary>
        public void ValidateImport(Formulationn formulationn, Farm farmDefault)
        {
            // Only a farm that is already stored, with a positive id, can receive the import.
            if (farmDefault == null || farmDefault.Id <= 0)
            {
                throw new ValidationException(StringsWords.NotSelectedFarm);
            }

            if (formulationn == null || string.IsNullOrWhiteSpace(formulationn.Name))
            {
                throw new ValidationException(StringsWords.EmptyFormulaitonName);
            }

            // The name is trimmed before the length test and stays trimmed, so "  Ration A  " is
            // stored as "Ration A" and counts 8 characters against the limit of 50.
            formulationn.Name = formulationn.Name.Trim();

            if (formulationn.Name.Length > 50)
            {
                throw new ValidationException(StringsWords.ValidSizeName);
            }

            // Default means the kind could not be told from the parsed object, so the content
            // counts as corrupt.
            if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Default)
            {
                throw new ValidationException(StringsWords.ErrorReadContentCorrupt);
            }

            formulationn.Farm = farmDefault;
            // Both the shared id and the kind's own id are zeroed, and the chain of type tests
            // reaches only the one subtype that matches.
            formulationn.Id = 0;
            if (formulationn is DietFormulationn)
                (formulationn as DietFormulationn).DietFormulationnId = 0;
            else if (formulationn is RationFormulationn)
                (formulationn as RationFormulationn).RationFormulationnId = 0;
            else if (formulationn is SupplementFormulationn)
                (formulationn as SupplementFormulationn).SupplementFormulationnId = 0;
        }

        /// <summary>
        /// Creates the formulation in its farm. A ration's gross-protein limits are then set to
        /// the defaults of the importing user's profile, as on a login with another profile.
        /// </summary>
        public void Create(Formulationn formulationn, User user)
        {
            try
            {
                // The kind picks both the repository and the cast, and the cast assumes the enum
                // agrees with the runtime type. Default matches no case, so nothing is created for
                // it; ValidateImport already refuses it on import.
                switch (formulationn.GetFormulationnTypeEnum())
                {
                    case FormulationnEnum.Diet:
                        _dietFormulationnRepository.Create((DietFormulationn)formulationn);
                        break;
                    case FormulationnEnum.Ration:
                        _rationFormulationnRepository.Create((RationFormulationn)formulationn);
                        // Only rations get this follow-up, and only when a user is given. It runs
                        // after the insert inside the same try, so its repository errors are
                        // wrapped as well.
                        if (user != null)
                        {
                            _rationFormulationnRepository.UpdateGrossProtein(user);
                        }
                        break;
                    case FormulationnEnum.Supplement:
                        _supplementFormulationnRepository.Create((SupplementFormulationn)formulationn);
                        break;
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }
    }
}
