/*
 * Gives callers two ways to get food categories. The two List overloads pass their search
 * arguments straight to the injected repository and rethrow any RepositoryException as a
 * ServiceException. The Get methods build fixed dictionaries in memory and never touch the
 * repository. Their keys are the descriptions that EnumUtil returns for FoodCategoryTypeEnum
 * members, and each entry holds a new FoodCategory with only its enum set. The lowercase variants
 * change only the key text, and GetFoodDefaultLower leaves out Rations_Supplements.
 */
using System;
using System.Collections.Generic;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.Enum;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class FoodCategoryService  : ServiceBase, IFoodCategoryService

    {
        /// <summary>
        /// Used only by the two List methods. The constructor does not check it for null, so a null
        /// repository first fails when List is called.
        /// </summary>
        private readonly IFoodCategoryRepository _foodCategoryRepository;
      
        public FoodCategoryService(IFoodCategoryRepository foodCategoryRepository)
        {
            _foodCategoryRepository = foodCategoryRepository;
        }

        /// <summary>
        /// Passes search and user to the repository unchanged. Only RepositoryException is
        /// converted here; any other exception reaches the caller as it was thrown.
        /// </summary>
        public ICollection<FoodCategory> List(string search, User user)
        {
            ICollection<FoodCategory> foodCat;

            try
            {
                foodCat = _foodCategoryRepository.List(search, user);
            }
            catch (RepositoryException e)
            {
                // The repository exception is kept as the inner exception, so its stack trace
                // stays available to whoever catches the ServiceException.
                throw new ServiceException(e.Message, e);
            }

            return foodCat;
        }

        /// <summary>
        /// Returns seven entries, one per listed category, keyed by the exact description text.
        /// Dictionary.Add throws ArgumentException if two descriptions are equal. Every call builds
        /// new FoodCategory objects, so a caller that changes them does not affect later calls.
        /// </summary>
        public IDictionary<string, FoodCategory> GetAll()
        {
            var list = new Dictionary<string, FoodCategory>();

            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Energy_Concentrates), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Fodder_Other), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Fodder_Other });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Minerals_Aditives), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Minerals_Aditives });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.EvvelorBeef), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.EvvelorBeef });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Protein_Concentrates), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Protein_Concentrates });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.PX_Cores_Concentrates_Probeef), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.PX_Cores_Concentrates_Probeef });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Rations_Supplements), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Rations_Supplements });
            return list;
        }

        /// <summary>
        /// Holds the same seven categories as GetAll, but each key is run through ToLower, which
        /// uses the current culture. Callers must lowercase their lookup key the same way. Two
        /// descriptions that differ only in case would collide here and make Add throw.
        /// </summary>
        public IDictionary<string, FoodCategory> GetAllLower()
        {
            var list = new Dictionary<string, FoodCategory>();
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Energy_Concentrates).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Fodder_Other).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Fodder_Other });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Minerals_Aditives).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Minerals_Aditives });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.EvvelorBeef).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.EvvelorBeef });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Protein_Concentrates).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Protein_Concentrates });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.PX_Cores_Concentrates_Probeef).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.PX_Cores_Concentrates_Probeef });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Rations_Supplements).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Rations_Supplements });
            return list;
        }

        /// <summary>
        /// Matches GetAllLower except that Rations_Supplements is not added, so the result has six
        /// entries.
        /// </summary>
        public IDictionary<string, FoodCategory> GetFoodDefaultLower() {
         
            var list = new Dictionary<string, FoodCategory>();
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Energy_Concentrates).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Fodder_Other).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Fodder_Other });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Minerals_Aditives).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Minerals_Aditives });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.EvvelorBeef).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.EvvelorBeef });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.Protein_Concentrates).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Protein_Concentrates });
            list.Add(EnumUtil.GetDescription(FoodCategoryTypeEnum.PX_Cores_Concentrates_Probeef).ToLower(), new FoodCategory() { FoodCategoryTypeEnum = FoodCategoryTypeEnum.PX_Cores_Concentrates_Probeef });
            return list;
        }


        /// <summary>
        /// Passes the formulation type and id to the repository along with search and user. It
        /// converts exceptions the same way as the other List overload.
        /// </summary>
        public ICollection<FoodCategory> List(string search, FormulationnEnum formulationnEnum, User user,int formulationnId)
        {

            ICollection<FoodCategory> foodCat;

            try
            {
                foodCat = _foodCategoryRepository.List(search, formulationnEnum, user, formulationnId);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return foodCat;
        }
    }
}
