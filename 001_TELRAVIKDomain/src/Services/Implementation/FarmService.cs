/*
 * Validates and stores a customer's farms, and deletes them together with their formulations.
 * Create always saves a non-default farm, and Update takes the default flag from the stored row.
 * Both run ValidateSave first and stamp LastUpdate. Delete loads the farm and, when it is locked,
 * removes each formulation through the repository of its type before removing the farm row. Every
 * repository failure is rethrown as a ServiceException that carries the same message.
 */
using Resources.Languages;
using System;
using System.Collections.Generic;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// Farms of a customer. The customer's default farm is created with the customer and is not
    /// edited here.
    /// </summary>
    public class FarmService : ServiceBase, IFarmService
    {
        private readonly IFarmRepository _farmRepository;
        /// <summary>
        /// These four formulation repositories are used only by Delete.
        /// </summary>
        private readonly IFormulationnRepository _formulationnRepository;
        private readonly IDietFormulationnRepository _dietFormulationnRepository;
        private readonly IRationFormulationnRepository _rationFormulationnRepository;
        private readonly ISupplementFormulationnRepository _supplementFormulationnRepository;

        public FarmService(IFarmRepository farmRepository, IFormulationnRepository formulationnRepository, IDietFormulationnRepository dietFormulationnRepository,
            IRationFormulationnRepository rationFormulationnRepository, ISupplementFormulationnRepository supplementFormulationnRepository)
        {
            _farmRepository = farmRepository;
            _formulationnRepository = formulationnRepository;
            _dietFormulationnRepository = dietFormulationnRepository;
            _rationFormulationnRepository = rationFormulationnRepository;
            _supplementFormulationnRepository = supplementFormulationnRepository;
        }

        public void Create(Farm farm)
        {
            ValidateSave(farm);

            // Whatever flag the caller set is overwritten, so a created farm is never the default
            // one.
            farm.IsDefault = false;
            farm.LastUpdate = DateTime.Now;

            try
            {
                _farmRepository.Create(farm);
            }
            catch (RepositoryException e)
            {
                // Callers only see ServiceException; the original exception is kept as the inner
                // exception.
                throw new ServiceException(e.Message, e);
            }
        }

        public void Update(Farm farm)
        {
            ValidateSave(farm);

            try
            {
                // The form sends a new instance, so the default flag comes from the stored farm.
                Farm entity = _farmRepository.GetById(farm.Id);
                // If no farm is stored under this id, the flag becomes false and the update still
                // goes ahead.
                farm.IsDefault = entity != null && entity.IsDefault;
                farm.LastUpdate = DateTime.Now;

                _farmRepository.Update(farm);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// A farm goes with its formulations, each deleted through its own repository before the
        /// farm row. An id that does not exist does nothing.
        /// </summary>
        public void Delete(int id)
        {
            try
            {
                Farm farm = _farmRepository.GetById(id);
                if (farm == null)
                {
                    return;
                }

                // Formulations are removed only for a locked farm; for any other farm, only the
                // farm row delete is called.
                if (farm.Locked)
                {
                    // The result groups formulations by type: the key is the FormulationnEnum and
                    // the value maps to that type's formulations, so each cast below matches its
                    // key.
                    foreach (var formulationnByEnum in _formulationnRepository.GetAllLevelByFarmId(id))
                    {
                        foreach (var formulationn in formulationnByEnum.Value.Values)
                        {
                            // The typed deletes stamp the customer through Farm.Customer.
                            formulationn.Farm = farm;
                            // A key other than the three listed deletes nothing for that group.
                            switch (formulationnByEnum.Key)
                            {
                                case FormulationnEnum.Diet:
                                    _dietFormulationnRepository.Delete((DietFormulationn)formulationn);
                                    break;
                                case FormulationnEnum.Ration:
                                    _rationFormulationnRepository.Delete((RationFormulationn)formulationn);
                                    break;
                                case FormulationnEnum.Supplement:
                                    _supplementFormulationnRepository.Delete((SupplementFormulationn)formulationn);
                                    break;
                            }
                        }
                    }
                }

                // The farm row is removed after its formulations, whether or not any were found.
                _farmRepository.Delete(farm);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public ICollection<Farm> List(string search)
        {
            try
            {
                // A null search becomes an empty string before it reaches the repository.
                return _farmRepository.List(search ?? string.Empty);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// The farms the user added to the customer; the default farm is not listed.
        /// </summary>
        public ICollection<Farm> GetByCustomerId(int customerId, string search)
        {
            try
            {
                return _farmRepository.GetByCustomerId(customerId, search ?? string.Empty);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        #region -> Validadores <-

        /// <summary>
        /// The second argument names the form field in the farm form's focus map.
        /// </summary>
        private void ValidateSave(Farm farm)
        {
            if (farm == null || string.IsNullOrWhiteSpace(farm.Name))
            {
                throw new ValidationException(StringsWords.RequiredNameField, "farm.Name");
            }

            // The name is trimmed before the length check, so surrounding spaces don't count. For
            // example, a 100-character name sent with one space on each side arrives as 102
            // characters and still passes.
            farm.Name = farm.Name.Trim();

            if (farm.Name.Length > 100)
            {
                throw new ValidationException(StringsWords.MustMaxCharaterName, "farm.Name");
            }

            // A farm belongs to a stored customer.
            if (farm.Customer == null || farm.Customer.Id <= 0)
            {
                // No field name is passed here, so this error has no form field to focus.
                throw new ValidationException(StringsWords.NotSaveCustomer);
            }
        }

        #endregion
    }
}
