/*
 * Moves the default minimum and maximum limits of nutritional restrictions between a spreadsheet
 * file and the restriction repositories. Export pulls export rows from the diet, ration and
 * supplement repositories and hands them to the Excel service as three named groups. Import reads
 * those same three sheet names back, flattens them into one list of id/min/max records, replaces
 * the defaults through the restriction repository and then writes a version record. The remaining
 * members pass straight through to the repositories.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class RestrictionDefaultService : IRestrictionDefaultService
    {
        /// <summary>
        /// The diet, ration and supplement repositories serve only Export; imports write through
        /// _restrictionDefaultRepository.
        /// </summary>
        private readonly IRestrictionDietDefaultRepository _restrictionDietDefaultRepository;
        private readonly IRestrictionRationDefaultRepository _restrictionRationDefaultRepository;
        private readonly IRestrictionSupplementDefaultRepository _restrictionSupplementDefaultRepository;
        private readonly IRestrictionDefaultRepository _restrictionDefaultRepository;
        private readonly INutritionalRestrictionsUpdateRepositorySQLite _nutritionalRestrictionsUpdateRepositorySQLite;
        private readonly IExcelService _excelService;

        public RestrictionDefaultService(IRestrictionDietDefaultRepository restrictionDietDefaultRepository,
            IRestrictionRationDefaultRepository restrictionRationDefaultRepository,
            IRestrictionSupplementDefaultRepository restrictionSupplementDefaultRepository,
            IRestrictionDefaultRepository restrictionDefaultRepository, 
            IExcelService excelService, 
            INutritionalRestrictionsUpdateRepositorySQLite nutritionalRestrictionsUpdateRepositorySQLite)
        {
            _restrictionDietDefaultRepository = restrictionDietDefaultRepository;
            _restrictionRationDefaultRepository = restrictionRationDefaultRepository;
            _restrictionSupplementDefaultRepository = restrictionSupplementDefaultRepository;
            _restrictionDefaultRepository = restrictionDefaultRepository;
            _excelService = excelService;
            _nutritionalRestrictionsUpdateRepositorySQLite = nutritionalRestrictionsUpdateRepositorySQLite;
        }

        public void Export(string fileName)
        {
            // The keys are the same strings Import passes to GetDataFromExcel, so a file written
            // here reads back only while both sets of names stay identical.
            Dictionary<string, List<object>> values = new Dictionary<string, List<object>>();

            // Each row is cast to object so the three differently typed lists fit one dictionary
            // value type.
            var dataDiet = _restrictionDietDefaultRepository.GetRestrictionDietDefaultExport().Select(m => (object)m).ToList();
            var dataRation = _restrictionRationDefaultRepository.GetRestrictionRationDefaultExport().Select(m => (object)m).ToList();
            var dataSupplement = _restrictionSupplementDefaultRepository.GetRestrictionSupplementDefaultExport().Select(m => (object)m).ToList();

            values.Add("Dieta", dataDiet);
            values.Add("Ração", dataRation);
            values.Add("Suplemento", dataSupplement);

            _excelService.GenerateFile(fileName, values);
        }

        public void Import(string filename)
        {
            var listDefault = new List<RestrictionDefaultImportDTO>();
            // All three sheets are read and mapped inside the try, including the lazy Select that
            // AddRange enumerates. Any read or conversion failure therefore becomes a
            // ValidationException with the original as its inner exception, and nothing has been
            // written yet.
            try
            {

                var dataDiet = _excelService.GetDataFromExcel<RestrictionDietDefaultImportDTO>(filename, "Dieta");
                var dataRation = _excelService.GetDataFromExcel<RestrictionRationDefaultImportDTO>(filename, "Ração");
                var dataSupplement = _excelService.GetDataFromExcel<RestrictionRationDefaultImportDTO>(filename, "Suplemento");


                listDefault.AddRange(dataDiet.Select(dr => new RestrictionDefaultImportDTO()
                {
                    RestrictionId = dr.RestrictionId,
                    Min = dr.Min,
                    Max = dr.Max
                }));

                listDefault.AddRange(dataRation.Select(rr => new RestrictionDefaultImportDTO()
                {
                    RestrictionId = rr.RestrictionId,
                    Min = rr.Min,
                    Max = rr.Max
                }));

                listDefault.AddRange(dataSupplement.Select(sr => new RestrictionDefaultImportDTO()
                {
                    RestrictionId = sr.RestrictionId,
                    Min = sr.Min,
                    Max = sr.Max
                }));
            }
            catch (Exception x)
            {
                throw new ValidationException(StringsWords.ErrorReadFile, x);
            }

            // This runs outside the try, so repository failures propagate unwrapped.
            _restrictionDefaultRepository.UpdateRestrictions(listDefault);

            // If no version record exists, a new one starts at RestrictionVersion 1; otherwise the
            // existing record keeps its version and has LastUpdate cleared. In both cases
            // DownloadDate is set to the current UTC time before DoBackup stores the record.
            NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate = _nutritionalRestrictionsUpdateRepositorySQLite.GetLastVersion();
            if (nutritionalRestrictionsUpdate == null)
            {
                nutritionalRestrictionsUpdate = new NutritionalRestrictionsUpdate();
                nutritionalRestrictionsUpdate.RestrictionVersion = 1;
            }
            else
            {
                nutritionalRestrictionsUpdate.LastUpdate = null;
            }
            nutritionalRestrictionsUpdate.DownloadDate = DateTime.UtcNow;
            _nutritionalRestrictionsUpdateRepositorySQLite.DoBackup(nutritionalRestrictionsUpdate);
        }

        public void UpdateRestrictions(List<RestrictionDefaultImportDTO> restrictions)
        {
            _restrictionDefaultRepository.UpdateRestrictions(restrictions);
        }

        /// <summary>
        /// Performs the same update as the single-argument overload, then stores the supplied
        /// version record as given. Unlike Import, it sets no fields on that record.
        /// </summary>
        public void UpdateRestrictions(List<RestrictionDefaultImportDTO> restrictions, NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate)
        {
            _restrictionDefaultRepository.UpdateRestrictions(restrictions);
            _nutritionalRestrictionsUpdateRepositorySQLite.DoBackup(nutritionalRestrictionsUpdate);
        }

        public List<RestrictionDefaultImportDTO> GetAll()
        {
            return _restrictionDefaultRepository.GetAll();
        }
    }
}
