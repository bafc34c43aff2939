/*
 * Builds the set of report sections offered for a formulation, keyed by section type. GetSections
 * picks section types by two conditions: whether the formulation's type is Diet, and whether
 * MixerIsOnReport is set. ParseSection turns each chosen type into a DTO that carries its display
 * name and an initial selection flag. On every path each key is added at most once, so
 * Dictionary.Add never meets a duplicate.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.Enum;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class PDFService : ServiceBase, IPDFService
    {
        /// <summary>
        /// formulationn must not be null, because it is dereferenced at the first type check.
        /// Example: a Diet with MixerIsOnReport false yields ten entries: Info, Description,
        /// Economic_Data, Formulationn, Nutrient, Input_Purchase_Estimate, Cost_Chart,
        /// Natural_Matter_Chart, Dry_Matter_Chart and Nutrient_Chart. A non-Diet with the mixer on
        /// also yields ten, swapping the Diet-only sections for Short_Nutrient, Complete_Nutrient,
        /// No_Nutrient and Mixer.
        /// </summary>
        public IDictionary<ReportSectionTypeEnum, ReportSectionDTO> GetSections(Formulationn formulationn)
        {
            IDictionary<ReportSectionTypeEnum, ReportSectionDTO> sections = new Dictionary<ReportSectionTypeEnum, ReportSectionDTO>();

            ReportSectionDTO section = null;


            section = ParseSection(ReportSectionTypeEnum.Info);
            sections.Add(ReportSectionTypeEnum.Info, section);

            section = ParseSection(ReportSectionTypeEnum.Description);
            sections.Add(ReportSectionTypeEnum.Description, section);
            // Economic data is included only for Diet formulations.
            if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
            {
                section = ParseSection(ReportSectionTypeEnum.Economic_Data);
                sections.Add(ReportSectionTypeEnum.Economic_Data, section);
            }
            section = ParseSection(ReportSectionTypeEnum.Formulationn);
            sections.Add(ReportSectionTypeEnum.Formulationn, section);

            if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
            {
                section = ParseSection(ReportSectionTypeEnum.Nutrient);
                sections.Add(ReportSectionTypeEnum.Nutrient, section);
            }
            else
            {
                // Non-Diet formulations get three nutrient sections instead of one. Only the short
                // one starts selected; the complete and no-nutrient variants are offered but
                // unselected.
                section = ParseSection(ReportSectionTypeEnum.Short_Nutrient);
                sections.Add(ReportSectionTypeEnum.Short_Nutrient, section);

                section = ParseSection(ReportSectionTypeEnum.Complete_Nutrient, false);
                sections.Add(ReportSectionTypeEnum.Complete_Nutrient, section);

                section = ParseSection(ReportSectionTypeEnum.No_Nutrient, false);
                sections.Add(ReportSectionTypeEnum.No_Nutrient, section);
            }
            if (formulationn.MixerIsOnReport)
            {
                section = ParseSection(ReportSectionTypeEnum.Mixer);
                sections.Add(ReportSectionTypeEnum.Mixer, section);
            }

            // Input_Purchase_Estimate is added on both branches, and Diet also gets Cost_Chart.
            // Moving the estimate outside the if requires removing it from both branches, or Add
            // throws on the duplicate key.
            if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
            {
                section = ParseSection(ReportSectionTypeEnum.Input_Purchase_Estimate);
                sections.Add(ReportSectionTypeEnum.Input_Purchase_Estimate, section);

                section = ParseSection(ReportSectionTypeEnum.Cost_Chart);
                sections.Add(ReportSectionTypeEnum.Cost_Chart, section);
            }
            else
            {
                section = ParseSection(ReportSectionTypeEnum.Input_Purchase_Estimate);
                sections.Add(ReportSectionTypeEnum.Input_Purchase_Estimate, section);
            }


            section = ParseSection(ReportSectionTypeEnum.Natural_Matter_Chart);
            sections.Add(ReportSectionTypeEnum.Natural_Matter_Chart, section);

            if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
            {
                section = ParseSection(ReportSectionTypeEnum.Dry_Matter_Chart);
                sections.Add(ReportSectionTypeEnum.Dry_Matter_Chart, section);
            }

            section = ParseSection(ReportSectionTypeEnum.Nutrient_Chart);
            sections.Add(ReportSectionTypeEnum.Nutrient_Chart, section);

            return sections;
        }
        /// <summary>
        /// Every section defaults to selected unless the caller passes false. Name comes from
        /// GetDisplayName on the enum value.
        /// </summary>
        private ReportSectionDTO ParseSection(ReportSectionTypeEnum reportSectionType, bool isSelected = true)
        {
            return new ReportSectionDTO()
            {
                IsSelected = isSelected,
                ReportSectionType = reportSectionType,
                Name = reportSectionType.GetDisplayName()
            };
        }
    }
}
