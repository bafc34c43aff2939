/*
 * Builds a MigraDoc PDF report for one diet formulation: the constructor captures the formulation,
 * nutrient map, user and creation time, and CreateDocument then adds a title followed by each
 * section the inherited PutSectionInReport check allows. The sections run in a fixed order:
 * general info, general description, observations, economic data, ingredient formulation, nutrient
 * levels, mixers, purchase estimate, and finally charts. Each table section builds its rows as
 * dictionaries keyed by row and by label or column index, then passes them to the inherited
 * AddInfo. The mixer, estimate and chart sections repeat while the inherited ChangedPage check
 * reports a page change. If neither a text section nor a chart section is selected, a
 * ValidationException is thrown.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Report DTO for a single diet formulation; the inherited layout helpers (CreatePage,
    /// CreateSubtitle, CreateTableTitle, AddInfo, CreateTableFooter, ChangedPage) work on the
    /// Document this class creates.
    /// </summary>
    public class DietFormulationnPDFReportDTO : BasePDFReportDTO
    {
        /// <summary>
        /// Passed as the last argument to CreateObservation for the asterisk note under the
        /// formulation table; the general observations block passes 33 instead.
        /// </summary>
        private const int RowHightValue = 11;
        /// <summary>
        /// The constructor only gathers state; no document is built until CreateDocument is called,
        /// and that method needs User and DietFormulationn.Farm to be non-null.
        /// </summary>
        public DietFormulationnPDFReportDTO(DietFormulationn dietFormulationn, IDictionary<string, Nutrient> nutrient, User user)
        {
            this.DietFormulationn = dietFormulationn;

            // The formulation check runs once, at construction, against the same nutrient
            // dictionary that the nutrient table and charts read later.
            this.DietFormulationn.FormulationnIsOk(nutrient, FormulationnEnum.Diet);

            this.User = user;

            this.Nutrient = nutrient;

            // The timestamp is taken at construction, not at rendering, and the info table prints
            // it as dd/MM/yyyy.
            this.DateTime = DateTime.Now;

            this.FormulationnStatusTypeEnum = this.DietFormulationn.FormulationnStatusType;

            // The report name is three localized words joined by spaces, with the diet word
            // lowercased; CreateDocument uses it as the page title.
            this.ReportName = string.Format("{0} {1} {2}", Resources.Languages.StringsWords.Report, Resources.Languages.StringsWords.Of, Resources.Languages.StringsWords.Diet.ToLower());

            // Called last, after every property it might read has been assigned.
            this.GetFoodReport(this.DietFormulationn);
        }

        public DietFormulationn DietFormulationn { get; set; }
        public User User { get; set; }
        public IDictionary<string, Nutrient> Nutrient { get; set; }

        /// <summary>
        /// Builds a fresh Document and renderer on each call, so calling it twice discards the
        /// previous document. Sections are appended in a fixed order, and each one is gated by its
        /// ReportSectionTypeEnum flag.
        /// </summary>
        public override Document CreateDocument()
        {
            // The renderer is bound to this new document before any content is added.
            this.Document = new Document();
            this.DocumentRenderer = new MigraDocCore.Rendering.DocumentRenderer(this.Document);

            this.Document.Info.Title = this.DietFormulationn.Name;
            this.Document.Info.Subject = this.DietFormulationn.Name;
            this.Document.Info.Author = this.User.Name;

            // A page must exist before the title, because every later step writes into
            // Document.LastSection.
            this.CreatePage();

            this.CreateTitle(this.ReportName);

            if (this.PutSectionInReport(ReportSectionTypeEnum.Info))
            {
                this.CreateDietFormulationn();
            }

            if (this.PutSectionInReport(ReportSectionTypeEnum.Description))
            {
                this.CreateGeralDescription();
            }

            // The observation block has no flag of its own; it appears when either the Info or the
            // Description section is selected.
            if (this.PutSectionInReport(ReportSectionTypeEnum.Info)
               || this.PutSectionInReport(ReportSectionTypeEnum.Description))
            {
                this.CreateObservation(Resources.Languages.StringsWords.Observations, this.DietFormulationn.Observation, 33);
            }

            if (this.PutSectionInReport(ReportSectionTypeEnum.Economic_Data))
            {
                this.CreateEconomicData();
            }

            if (this.PutSectionInReport(ReportSectionTypeEnum.Formulationn))
            {
                this.CreateDietFormulationnData();
            }

            if (this.PutSectionInReport(ReportSectionTypeEnum.Nutrient))
            {
                this.CreateNutrientData();
            }

            // The mixer section also needs at least one configured mixer; an empty or null Mixer
            // map skips it even when its flag is set.
            if (this.PutSectionInReport(ReportSectionTypeEnum.Mixer) && this.DietFormulationn.Mixer != null && this.DietFormulationn.Mixer.Count > 0)
            {
                // While ChangedPage(3) returns true the whole mixer section is built again, so
                // CreateMixer must not depend on state left by a previous pass.
                do
                {
                    this.CreateMixer();
                } while (this.ChangedPage(3));
            }

            // The purchase estimate uses the same rebuild-on-page-change loop as the mixer
            // section.
            if (this.PutSectionInReport(ReportSectionTypeEnum.Input_Purchase_Estimate))
            {
                do
                {
                    this.EstimatedPurchaseInput();
                } while (this.ChangedPage(3));
            }

            // Charts come last, after every table.
            if (this.IsPDFContainChart())
            {
                this.CreateChart();
            }

            // The check runs after the document has been built, so an all-empty selection still
            // builds a title page before it fails.
            if (!this.PDFContainInfo() && !this.IsPDFContainChart())
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotEmptySesion);
            }

            return this.Document;
        }

        #region Informações do relatório
        /// <summary>
        /// Fills a six-column grid with three label/value groups: owner and farm, author and date,
        /// then municipality and state. Farm and Farm.Customer must be non-null.
        /// </summary>
        private void CreateDietFormulationn()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.InitInformations.ToUpper());

            // AddColumn receives the table together with 6 and 0.35, and its layout is applied
            // before rows are added by AddInfo.
            Table table = this.Document.LastSection.AddTable();
            this.AddColumn(table, 6, 0.35);

            // The outer key is the group index 0..2, and each inner dictionary maps a localized
            // label to its value; AddInfo receives both levels.
            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            // Inner dictionaries are keyed by label, so two equal labels in the same group would
            // make Dictionary.Add throw.
            d = new Dictionary<string, string>();
            d.Add(Resources.Languages.StringsWords.Owner_, this.DietFormulationn.Farm.Customer.Name);
            d.Add(Resources.Languages.StringsWords.Farm, this.DietFormulationn.Farm.Name);
            dic.Add(0, d);

            d = new Dictionary<string, string>();
            d.Add(Resources.Languages.StringsWords.FormulatedBy_, this.User.FullName);
            d.Add(Resources.Languages.StringsWords.Date_, this.DateTime.ToString("dd/MM/yyyy"));
            dic.Add(1, d);

            // Municipality and state are always added, with an empty value when the address or
            // field is missing, so the third group always holds two entries.
            d = new Dictionary<string, string>();
            if (this.DietFormulationn.Farm.Address != null && !string.IsNullOrWhiteSpace(this.DietFormulationn.Farm.Address.City))
            {
                d.Add(Resources.Languages.StringsWords.Municipality_, this.DietFormulationn.Farm.Address.City);
            }
            else
            {
                d.Add(Resources.Languages.StringsWords.Municipality_, string.Empty);
            }

            if (this.DietFormulationn.Farm.Address != null && !string.IsNullOrWhiteSpace(this.DietFormulationn.Farm.Address.State))
            {
                // The label is recased to an uppercase first letter followed by lowercase text;
                // indexing [0] requires the resource string to be non-empty.
                d.Add(char.ToUpper(Resources.Languages.StringsWords.StateTwoPoints[0]) + Resources.Languages.StringsWords.StateTwoPoints.Substring(1).ToLower(), this.DietFormulationn.Farm.Address.State);
            }
            else
            {
                d.Add(char.ToUpper(Resources.Languages.StringsWords.StateTwoPoints[0]) + Resources.Languages.StringsWords.StateTwoPoints.Substring(1).ToLower(), string.Empty);
            }
            dic.Add(2, d);

            // AddInfo lays the three groups into the table created above.
            this.AddInfo(table, dic);
        }

        /// <summary>
        /// Fills the general description grid with three groups: animal indication, weights and
        /// yields; gains, consumption, days, head count and kg produced; and purchase, sale and
        /// cost prices.
        /// </summary>
        private void CreateGeralDescription()
        {
            this.CreateSubtitle(string.Format("{0} {1}", Resources.Languages.StringsWords.Description.ToUpper(), Resources.Languages.StringsWords.General.ToUpper()));

            Table table = this.Document.LastSection.AddTable();
            // Six fractional widths are given; they add up to 1.0, so the grid appears to fill the
            // full usable width.
            this.AddColumn(table, 0.13, 0.2, 0.15, 0.19, 0.23, 0.10);

            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.Indication), string.Format("{0} - {1}", this.DietFormulationn.BreedTypeEnum.GetDisplayName(), this.DietFormulationn.PhaseEnum.GetDisplayName()));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.InputWeight, Resources.Languages.StringsWords.KG), ConvertUtil.ToString(this.DietFormulationn.StartWeight, 3));
            // middleYield holds the output yield and yield holds the input yield; either one
            // prints as 0 % when the nullable value is missing.
            double middleYield = !this.DietFormulationn.OutYield.HasValue ? 0 : (double)this.DietFormulationn.OutYield.Value;
            double yield = !this.DietFormulationn.InputYield.HasValue ? 0 : (double)this.DietFormulationn.InputYield.Value;
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.YieldInitial), string.Format("{0} %", ConvertUtil.ToString(yield, 3)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.OutputWeight, Resources.Languages.StringsWords.KG), ConvertUtil.ToString(this.DietFormulationn.EndWeight, 3));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.YieldOutput), string.Format("{0} %", ConvertUtil.ToString(middleYield, 3)));
            dic.Add(0, d);

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} {1}:", Resources.Languages.StringsWords.GPD, Resources.Languages.StringsWords.Formulated.ToLower()), string.Format("{0} {1}", ConvertUtil.ToString(this.DietFormulationn.AverageDailyGain, 3), Resources.Languages.StringsWords.DayKg));
            // The consumption value also shows its percentage of live weight, which comes from
            // CalcDryMatterConsumptionPercent on the formulation.
            d.Add(string.Format("{0} {1}:", Resources.Languages.StringsWords.CMS, Resources.Languages.StringsWords.Formulated.ToLower()), string.Format("{0} {1} ({2}% PV)", ConvertUtil.ToString(this.DietFormulationn.DryMatterConsumption, 3), Resources.Languages.StringsWords.DayKg, ConvertUtil.ToString(this.DietFormulationn.CalcDryMatterConsumptionPercent(), 3)));
            d.Add(string.Format("{0}:", char.ToUpper(Resources.Languages.StringsWords.DaysInConfinement[0]) + Resources.Languages.StringsWords.DaysInConfinement.Substring(1).ToLower()), ConvertUtil.ToString(this.DietFormulationn.CalcConfinementDay()));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.CountAnimals), ConvertUtil.ToString(this.DietFormulationn.AnimalQuantity));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.KgProducedCab), ConvertUtil.ToString(this.DietFormulationn.CalcArrobaProduced(), 3));
            dic.Add(1, d);

            d = new Dictionary<string, string>();
            // All four nullable money fields print as 0.00 when they have no value, so the third
            // group always has four entries.
            double otherCost = !this.DietFormulationn.OtherCost.HasValue ? 0 : (double)this.DietFormulationn.OtherCost.Value;
            double operationalCost = !this.DietFormulationn.OperationalCost.HasValue ? 0 : (double)this.DietFormulationn.OperationalCost.Value;
            double purchase = !this.DietFormulationn.Purchase.HasValue ? 0 : (double)this.DietFormulationn.Purchase.Value;
            double sale = !this.DietFormulationn.Sale.HasValue ? 0 : (double)this.DietFormulationn.Sale.Value;
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.Purchase, Resources.Languages.StringsWords.ReaisKg), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(purchase, 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.OSale, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(sale, 2)));
            d.Add(string.Format("{0} ({1}):", char.ToUpper(Resources.Languages.StringsWords.COperation[0]) + Resources.Languages.StringsWords.COperation.Substring(1).ToLower(), Resources.Languages.StringsWords.ReaisCabDay), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(operationalCost, 2)));
            d.Add(string.Format("{0} ({1}):", char.ToUpper(Resources.Languages.StringsWords.OCost[0]) + Resources.Languages.StringsWords.OCost.Substring(1).ToLower(), Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(otherCost, 2)));
            dic.Add(2, d);

            this.AddInfo(table, dic);
        }
        #endregion

        #region Dados econômicos do relatório
        /// <summary>
        /// Builds the economic data section from formulation calculations: a three-column title
        /// strip, then a six-column grid whose last cells are bolded and colored by margin.
        /// </summary>
        private void CreateEconomicData()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.EconomicsDatas.ToUpper());

            ICollection<string> tableTiltle = new List<string>();
            tableTiltle.Add(Resources.Languages.StringsWords.Diet);
            tableTiltle.Add(Resources.Languages.StringsWords.ProducedDiary);
            // Only the first character is uppercased and the rest is lowercased; the same recasing
            // is applied to other labels in this class.
            tableTiltle.Add(char.ToUpper(Resources.Languages.StringsWords.EstimatedMarge[0]) + Resources.Languages.StringsWords.EstimatedMarge.Substring(1).ToLower());

            // The title strip is added before the data table, so the headings sit above it.
            this.CreateTableTitle(tableTiltle);

            Table table = this.Document.LastSection.AddTable();
            this.AddColumn(table, 0.16, 0.17, 0.25, 0.09, 0.23, 0.10);

            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MSCost, Resources.Languages.StringsWords.ReaisKg), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.SumDryMatterValuePerKg(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MSCost, Resources.Languages.StringsWords.ReaisTon), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.SumDryMatterValue(), 2)));
            // An empty label/value pair acts as a spacer between the dry and natural matter cost
            // rows. Only one such pair fits in each dictionary because the keys must be unique.
            d.Add(string.Empty, string.Empty);
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MNCost, Resources.Languages.StringsWords.ReaisKg), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.SumNaturalMatterValuePerKg(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MNCost, Resources.Languages.StringsWords.ReaisTon), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.SumNaturalMatterValue(), 2)));
            dic.Add(0, d);

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.DiaryCost, Resources.Languages.StringsWords.Nutritional.ToLower()), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcDailyNutritionalCost(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.DiaryCost, Resources.Languages.StringsWords.NutriOperatOthers), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcDailyNutritionalCostTotal(), 2)));
            d.Add(string.Empty, string.Empty);
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.CostKgProduced, Resources.Languages.StringsWords.Nutritional.ToLower()), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcArrobaProducedCost(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.CostKgProduced, Resources.Languages.StringsWords.NutriOperatOthers), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcArrobaProducedCostTotal(), 2)));
            dic.Add(1, d);

            // Other cost falls back to 0 when it is missing, matching the description section.
            double otherCost = !this.DietFormulationn.OtherCost.HasValue ? 0 : (double)this.DietFormulationn.OtherCost.Value;

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} {1} ({2}):", Resources.Languages.StringsWords.TotalCost, Resources.Languages.StringsWords.WithFood, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcFoodCost(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.CostTotalOperation, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcOperacionalCostTotal(), 2)));
            d.Add(string.Format("{0} ({1}):", char.ToUpper(Resources.Languages.StringsWords.OCost[0]) + Resources.Languages.StringsWords.OCost.Substring(1).ToLower(), Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(otherCost, 2)));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.CostPurchaseCowLean), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcPurchaseLeanBeef(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.TotalCost, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcCostTotal(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.Revenue, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcRevenues(), 2)));
            // The margin is revenue minus total cost; for example, revenue 3000.00 with cost
            // 2800.00 prints 200.00.
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.EstimatedMarge, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.CalcRevenues() - this.DietFormulationn.CalcCostTotal(), 2)));
            dic.Add(2, d);

            this.AddInfo(table, dic);

            // Black is only a starting value, because the branches below always replace it.
            Color color = new Color(0, 0, 0);
            // A positive margin gives green (76,173,77), a negative one gives red, and exactly
            // zero gives yellow. CalcRevenues and CalcCostTotal are called again for each
            // comparison.
            if (this.DietFormulationn.CalcRevenues() - this.DietFormulationn.CalcCostTotal() > 0)
            {
                color = new Color(76, 173, 77);
            }
            else if (this.DietFormulationn.CalcRevenues() - this.DietFormulationn.CalcCostTotal() < 0)
            {
                color = new Color(255, 0, 0);
            }
            else
            {
                color = new Color(255, 255, 0);
            }

            // The sixth cell of the last three rows is bolded, and only the very last one takes
            // the margin color. This indexing assumes AddInfo produced at least three rows with
            // six cells each.
            table.Rows[table.Rows.Count - 3][5].Format.Font.Bold = true;
            table.Rows[table.Rows.Count - 2][5].Format.Font.Bold = true;
            table.Rows[table.Rows.Count - 1][5].Format.Font.Bold = true;
            table.Rows[table.Rows.Count - 1][5].Format.Font.Color = color;
        }
        #endregion

        #region Formulação da dieta
        /// <summary>
        /// Lists every selected ingredient with a positive dry matter inclusion, together with its
        /// costs, dry matter, inclusion percentages and per-head consumption, and then adds a
        /// footer row of diet totals.
        /// </summary>
        private void CreateDietFormulationnData()
        {
            this.CreateSubtitle(string.Format("{0} {1}", Resources.Languages.StringsWords.Formulation.ToUpper(), Resources.Languages.StringsWords.Diet.ToUpper()));
            ICollection<string> headers = new List<string>();
            headers.Add(Resources.Languages.StringsWords.Ingredients);
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTonsMN));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTonsMS));
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Ms, Resources.Languages.StringsWords.Ingredient.ToLower()));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Includ, Resources.Languages.StringsWords.Ms));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Includ, Resources.Languages.StringsWords.Mn));
            headers.Add(Resources.Languages.StringsWords.CMSKgCab);
            headers.Add(Resources.Languages.StringsWords.CMNKgDay);
            // Eight headers are given with eight widths; the ingredient column takes 0.3 and each
            // of the others takes 0.1.
            this.CreateTableTitle(headers, 0.3, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1);

            // Column alignments are keyed by column index: names are left-aligned and every
            // numeric column is centered.
            IDictionary<int, ParagraphAlignment> pas = new Dictionary<int, ParagraphAlignment>();
            pas.Add(0, ParagraphAlignment.Left);
            pas.Add(1, ParagraphAlignment.Center);
            pas.Add(2, ParagraphAlignment.Center);
            pas.Add(3, ParagraphAlignment.Center);
            pas.Add(4, ParagraphAlignment.Center);
            pas.Add(5, ParagraphAlignment.Center);
            pas.Add(6, ParagraphAlignment.Center);
            pas.Add(7, ParagraphAlignment.Center);

            IDictionary<int, IDictionary<int, string>> dic = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> d = null;

            // Only the two consumption columns are summed here; the footer's cost and dry matter
            // totals come from methods on the formulation instead.
            double sumDryMatter = 0;
            double sumNaturalMatter = 0;
            bool containOsterisk = false;
            // The loop runs over the full Food list and passes the position i to the Calc methods,
            // so i refers to this.Food and not to the row number in the table.
            for (int i = 0; i < this.Food.Count; i++)
            {
                Food food = this.Food.ElementAt(i);

                // Foods that are unselected or have zero dry matter inclusion are left out; the
                // mixer and estimate sections apply the same filter.
                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                {
                    d = new Dictionary<int, string>();
                    // Edited or uncategorised foods get a trailing asterisk, and the flag makes
                    // the footnote appear below the table.
                    if (food.FoodCategory.FoodCategoryTypeEnum == FoodCategoryTypeEnum.Edited_Food || food.FoodCategory.FoodCategoryTypeEnum == FoodCategoryTypeEnum.Null)
                    {
                        d.Add(0, string.Format("{0}*", food.ViewerName));
                        containOsterisk = true;
                    }
                    else
                    {
                        d.Add(0, food.ViewerName);
                    }
                    d.Add(1, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity, 2));
                    d.Add(2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.DryMatterValue].Quantity, 2));
                    d.Add(3, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity, 3));
                    d.Add(4, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity, 3));
                    d.Add(5, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterFormulationn].Quantity, 3));
                    // The per-food consumption values are read from the formulation, given the
                    // full list and the index, and added into the footer sums.
                    double drymMatterConsumption = this.DietFormulationn.CalcDryMatterConsumption(this.Food, i);
                    double naturalMatterConsumption = this.DietFormulationn.CalcNaturalMatterConsumption(this.Food, i);
                    sumDryMatter += drymMatterConsumption;
                    sumNaturalMatter += naturalMatterConsumption;
                    d.Add(6, ConvertUtil.ToString(drymMatterConsumption, 3));
                    d.Add(7, ConvertUtil.ToString(naturalMatterConsumption, 3));

                    // Rows are keyed 0, 1, 2 and so on in insertion order, so a skipped food
                    // leaves no gap in the keys.
                    dic.Add(dic.Count, d);
                }
            }

            // No table is added in this method; the rows go into whatever table is last in the
            // section after CreateTableTitle.
            this.AddInfo(this.Document.LastSection.LastTable, dic, pas);

            headers = new List<string>();
            headers.Add(Resources.Languages.StringsWords.Diet);
            // Footer cells follow the same column order as the headers: label, then the two costs,
            // dry matter, the two inclusions and the two consumption sums.
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.SumNaturalMatterValue(), 2)));
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.DietFormulationn.SumDryMatterValue(), 2)));
            headers.Add(string.Format("{0} %", ConvertUtil.ToString(this.DietFormulationn.SumDryMatter(), 3)));
            // Both inclusion totals are printed as a fixed 100 % and are not summed from the rows.
            headers.Add(string.Format("{0} %", ConvertUtil.ToString(100, 3)));
            headers.Add(string.Format("{0} %", ConvertUtil.ToString(100, 3)));
            headers.Add(ConvertUtil.ToString(sumDryMatter, 3));
            headers.Add(ConvertUtil.ToString(sumNaturalMatter, 3));
            this.CreateTableFooter(headers);

            // The footnote text names the user and uses RowHightValue instead of the value passed
            // for general observations.
            if (containOsterisk)
            {
                this.CreateObservation(string.Format("{0} {1} {2}", Resources.Languages.StringsWords.FormulationObservation, Resources.Languages.StringsWords.TheF, Resources.Languages.StringsWords.Diet.ToLower()), string.Format("*{0} {1} " + Resources.Languages.StringsWords.SubtitleFormulationObservation, Resources.Languages.StringsWords.ThisF, Resources.Languages.StringsWords.Diet.ToLower(), this.User.FullName), RowHightValue);
            }
        }
        #endregion

        #region Níveis nutricionais do relatório
        /// <summary>
        /// Shows each nutrient's result in four label/value groups of roughly equal size.
        /// </summary>
        private void CreateNutrientData()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.LevelsNutritions);
            Table table = this.Document.LastSection.AddTable();

            // OrderBy is stable, so the second sort puts restriction nutrients first and keeps
            // ViewerOrder inside each group. Report-only nutrients are included only when their
            // result is positive.
            ICollection<Nutrient> lstNutrient = Nutrient.Values
                .Where(n => n.IsRestriction || (n.IsReport && n.Result > 0))
                .OrderBy(n => n.ViewerOrder)
                .OrderByDescending(n => n.IsRestriction)
                .ToList<Nutrient>();
            // AddColumn receives the table together with 8 and 0.75.
            this.AddColumn(table, 8, 0.75);

            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            d = new Dictionary<string, string>();
            // Nutrient names are the keys, so two nutrients with the same name in one group would
            // make Dictionary.Add throw.
            foreach (Nutrient n in lstNutrient)
            {
                d.Add(n.Name, string.Format("{0}", ConvertUtil.ToString(n.Result, 3)));

                // The group size is ceil(count/4); for example, 10 nutrients give a size of 3 and
                // groups of 3, 3, 3 and 1.
                if (d.Count == Math.Ceiling(lstNutrient.Count / (double)4))
                {
                    dic.Add(dic.Count, d);
                    d = new Dictionary<string, string>();
                }
            }
            // The last partial group is added here; when the count divides evenly, d is already
            // empty and nothing more is added.
            if (d.Count > 0)
            {
                dic.Add(dic.Count, d);
            }

            this.AddInfo(table, dic);
        }
        #endregion

        #region Misturador do relatório
        /// <summary>
        /// Builds the mixer table: one row per included ingredient with its mixer and quantity, two
        /// blank spacer rows, one row per mixer transfer, and a footer of adjustments for each
        /// mixer. Mixer keys 1 to 3 map to columns 3 to 5.
        /// </summary>
        private void CreateMixer()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.Mixers);
            Table table = this.Document.LastSection.AddTable();

            // OrderBy is stable, so rows are sorted by mixer order and then by ViewerName. Foods
            // without a mixer sort as order 4, after mixers 1 to 3.
            ICollection<Food> lstFoodOrdered = this.Food.Where(f => f.IsSelected && f.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                                                        .OrderBy(f => f.ViewerName)
                                                        .OrderBy(f => f.Mixer != null ? f.Mixer.Order : 4)
                                                        .ToList();

            ICollection<string> headers = new List<string>();
            headers.Add(Resources.Languages.StringsWords.Ingredients);
            headers.Add(Resources.Languages.StringsWords.Mixer);
            headers.Add(Resources.Languages.StringsWords.IncludMN);
            // Mixer slots 1 to 3 always produce three header cells; a missing mixer leaves its
            // header empty so the column positions stay fixed.
            for (int i = 1; i < 4; i++)
            {
                if (this.DietFormulationn.Mixer.ContainsKey(i))
                {
                    headers.Add(string.Format("{0} {1} (Capac. {2} {3})", Resources.Languages.StringsWords.Mixer, i, this.DietFormulationn.Mixer[i].MixerAttribute[MixerAttributeTypeEnum.Capacity].QuantityText, Resources.Languages.StringsWords.KG));
                }
                else
                {
                    headers.Add(string.Empty);
                }
            }
            // Six headers are given with six widths: 0.3 for the ingredient and 0.14 for each of
            // the others.
            this.CreateTableTitle(headers, 0.3, 0.14, 0.14, 0.14, 0.14, 0.14);

            IDictionary<int, ParagraphAlignment> pas = new Dictionary<int, ParagraphAlignment>();
            pas.Add(0, ParagraphAlignment.Left);
            pas.Add(1, ParagraphAlignment.Center);
            pas.Add(2, ParagraphAlignment.Center);
            pas.Add(3, ParagraphAlignment.Center);
            pas.Add(4, ParagraphAlignment.Center);
            pas.Add(5, ParagraphAlignment.Center);

            IDictionary<int, IDictionary<int, string>> dic = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> d = null;
            // Each ingredient row fills columns 0 to 2 and at most one mixer column, so a row can
            // have fewer than six keys.
            for (int i = 0; i < lstFoodOrdered.Count; i++)
            {
                Food food = lstFoodOrdered.ElementAt(i);

                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                {
                    d = new Dictionary<int, string>();
                    d.Add(0, food.ViewerName);
                    d.Add(1, food.Mixer != null ? food.Mixer.Order.ToString() : "-");
                    d.Add(2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterFormulationn].Quantity, 3));
                    // A positive MixerAdjust value takes priority over MixerMN. With mixer order
                    // 2, for example, the value lands in column 4.
                    if (food.Mixer != null && food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixerAdjust) && food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity > 0)
                    {
                        d.Add(food.Mixer.Order + 2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity, 3));
                    }
                    else if (food.Mixer != null)
                    {
                        // Foods without a mixer get no value in columns 3 to 5.
                        d.Add(food.Mixer.Order + 2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity, 3));
                    }
                    dic.Add(dic.Count, d);
                }
            }

            // The two spacer rows have one empty cell per header, six in total.
            for (int i = 0; i < 2; i++)
            {
                d = new Dictionary<int, string>();
                for (int j = 0; j < headers.Count; j++)
                {
                    d.Add(j, string.Empty);
                }
                dic.Add(dic.Count, d);
            }

            // The first transfer shows its source mixer's quantity in column 4, under the mixer 2
            // header, and the second shows it in column 5, under mixer 3. Any further transfers
            // only fill columns 0 to 3.
            ICollection<MixerTransferDTO> lstMixerTransfer = MixerTransferDTOParser.Parse(this.DietFormulationn);
            for (int i = 0; i < lstMixerTransfer.Count; i++)
            {
                MixerTransferDTO mixerTransfer = lstMixerTransfer.ElementAt(i);

                d = new Dictionary<int, string>();
                d.Add(0, string.Format("{0} {1} {2}", mixerTransfer.NameFrom, Resources.Languages.StringsWords.At, mixerTransfer.NameTo));
                d.Add(1, "-");
                d.Add(2, "-");
                d.Add(3, "-");
                if (i == 0)
                {
                    d.Add(4, ConvertUtil.ToString(mixerTransfer.MixerFrom.MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity, 3));
                    d.Add(5, "-");
                }
                else if (i == 1)
                {
                    d.Add(4, "-");
                    d.Add(5, ConvertUtil.ToString(mixerTransfer.MixerFrom.MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity, 3));
                }
                dic.Add(dic.Count, d);
            }

            this.AddInfo(this.Document.LastSection.LastTable, dic, pas);

            // The footer leaves the first two columns empty, shows the total natural matter
            // inclusion, and then each mixer's adjustment text, or an empty cell when that slot
            // has no mixer.
            headers = new List<string>();
            headers.Add(string.Empty);
            headers.Add(string.Empty);
            headers.Add(string.Format("{0} %", ConvertUtil.ToString(this.DietFormulationn.SumNaturalMatterFormulationn(), 3)));
            for (int i = 1; i < 4; i++)
            {
                if (this.DietFormulationn.Mixer.ContainsKey(i))
                {
                    headers.Add(this.DietFormulationn.Mixer[i].MixerAttribute[MixerAttributeTypeEnum.MixerAdjust].QuantityText);
                }
                else
                {
                    headers.Add(string.Empty);
                }
            }
            this.CreateTableFooter(headers);
        }
        #endregion

        #region Estimativa de compra de insumos do relatório
        /// <summary>
        /// Estimates purchases for each included ingredient: cost per ton, daily consumption and
        /// cost per head, total consumption and total cost, followed by a footer of sums. The rows
        /// are computed before the table header is created.
        /// </summary>
        private void EstimatedPurchaseInput()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.Estimate);

            IDictionary<int, IDictionary<int, string>> dic = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> d = null;

            IDictionary<int, ParagraphAlignment> pas = new Dictionary<int, ParagraphAlignment>();

            ICollection<string> headers = new List<string>();
            headers.Add(Resources.Languages.StringsWords.Ingredients);
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTon));
            headers.Add(Resources.Languages.StringsWords.CMNBoiDay);
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisBoiDay));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.TotalConsumption, Resources.Languages.StringsWords.Ton));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.TotalCost, Resources.Languages.StringsWords.Reais));

            pas.Add(0, ParagraphAlignment.Left);
            pas.Add(1, ParagraphAlignment.Center);
            pas.Add(2, ParagraphAlignment.Center);
            pas.Add(3, ParagraphAlignment.Center);
            pas.Add(4, ParagraphAlignment.Center);
            pas.Add(5, ParagraphAlignment.Center);

            // The four running sums feed the footer. The cost-per-ton column is not summed, and
            // the footer shows "-" in its place.
            double sumNaturalMatterConsumption = 0;
            double sumDayCost = 0;
            double sumConsumptionTotal = 0;
            double sumCostTotal = 0;
            // As in the formulation table, i indexes the full Food list and is passed to each Calc
            // method on the formulation.
            for (int i = 0; i < this.Food.Count; i++)
            {
                Food food = this.Food.ElementAt(i);

                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                {
                    double naturalMatterConsumption = this.DietFormulationn.CalcNaturalMatterConsumption(this.Food, i);
                    double dayCost = this.DietFormulationn.CalcOxPerDay(this.Food, i);
                    double consumptionTotal = this.DietFormulationn.CalcConsumptionTotal(this.Food, i);
                    double costTotal = this.DietFormulationn.CalcEstimatedPurchaseCostTotal(this.Food, i);

                    sumNaturalMatterConsumption += naturalMatterConsumption;
                    sumDayCost += dayCost;
                    sumConsumptionTotal += consumptionTotal;
                    sumCostTotal += costTotal;

                    d = new Dictionary<int, string>();
                    d.Add(0, food.ViewerName);
                    d.Add(1, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity, 2));
                    d.Add(2, ConvertUtil.ToString(naturalMatterConsumption, 3));
                    d.Add(3, ConvertUtil.ToString(dayCost, 2));
                    d.Add(4, ConvertUtil.ToString(consumptionTotal, 3));
                    d.Add(5, ConvertUtil.ToString(costTotal, 2));
                    dic.Add(dic.Count, d);
                }
            }

            // The title strip is created after the rows are computed but before they are added,
            // and AddInfo then writes into the section's last table.
            this.CreateTableTitle(headers, 0.3, 0.14, 0.14, 0.14, 0.14, 0.14);

            this.AddInfo(this.Document.LastSection.LastTable, dic, pas);

            // The footer follows the column order of the headers, with currency prefixes on the
            // two cost sums.
            headers = new List<string>();
            headers.Add(string.Empty);
            headers.Add("-");
            headers.Add(ConvertUtil.ToString(sumNaturalMatterConsumption, 3));
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(sumDayCost, 2)));
            headers.Add(ConvertUtil.ToString(sumConsumptionTotal, 3));
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(sumCostTotal, 2)));
            this.CreateTableFooter(headers);
        }
        #endregion

        #region Gráficos do relatório
        /// <summary>
        /// Adds up to four chart blocks (cost, natural and dry matter pies, nutrient), each as an
        /// image inside a bordered one-row table. Each block repeats while ChangedPage reports that
        /// the elements it added changed the page.
        /// </summary>
        private void CreateChart()
        {
            // One chart DTO serves every image; SetLayout is called before CreateChart so that
            // each image gets its own size.
            DietFormulationnChartDTO chart = new DietFormulationnChartDTO(this.DietFormulationn, this.Nutrient, this.User);
            chart.SetLayout(750, 300);

            Table table = null;

            // iniCount records how many section elements existed before the current block, so
            // diffCount measures only what that block added.
            int iniCount = this.Document.LastSection.Elements.Count;
            int diffCount = 0;
            // firstPageChart tracks whether the chart subtitle has already been added; it is reset
            // to false after a page change so that the retry adds the subtitle again.
            bool firstPageChart = false;
            if (this.PutSectionInReport(ReportSectionTypeEnum.Cost_Chart))
            {
                bool changedPage = false;
                do
                {
                    if (!firstPageChart)
                    {
                        this.CreateSubtitleChart();
                        firstPageChart = true;
                    }
                    // A single-column table holds the cost chart image, and a border box is drawn
                    // around it.
                    table = this.Document.LastSection.AddTable();
                    this.AddColumn(table, 1);
                    table.AddRow()[0].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.Cost), 100));
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                    // ChangedPage receives the number of elements added since iniCount, and the
                    // loop repeats while it returns true.
                    diffCount = this.Document.LastSection.Elements.Count - iniCount;
                    changedPage = this.ChangedPage(diffCount);
                    firstPageChart = !changedPage;
                } while (changedPage);

                // The baseline moves forward so that the next block counts only its own elements.
                iniCount = this.Document.LastSection.Elements.Count;
            }

            // With ten or fewer included foods and both pie charts selected, the pies are placed
            // side by side at 370x300. Otherwise each selected pie is drawn separately at 750x450;
            // this also applies when 12 foods are selected and both pies are chosen.
            if (this.FoodCount() <= 10 && this.PutSectionInReport(ReportSectionTypeEnum.Dry_Matter_Chart) && this.PutSectionInReport(ReportSectionTypeEnum.Natural_Matter_Chart))
            {
                bool changedPage = false;
                do
                {
                    if (!firstPageChart)
                    {
                        this.CreateSubtitleChart();
                        firstPageChart = true;
                    }
                    Section section = this.Document.LastSection;
                    // The layout is set inside the loop so that a retry draws the pies at the same
                    // size.
                    chart.SetLayout(370, 300);

                    table = section.AddTable();
                    this.AddColumn(table, 2);
                    Row row = table.AddRow();
                    // The box and interior borders frame both cells and the line between them.
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Interior, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                    row[0].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.NaturalMatterPieChart), 100));
                    row[1].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.DryMatterPieChart), 100));
                    // The element count is taken after both images have been added, so both pies
                    // are measured together as one block.
                    diffCount = this.Document.LastSection.Elements.Count - iniCount;
                    changedPage = this.ChangedPage(diffCount);
                    firstPageChart = !changedPage;
                } while (changedPage);

                iniCount = this.Document.LastSection.Elements.Count;
            }
            else
            {
                // In this branch, the natural matter pie uses a full-width one-column table.
                if (this.PutSectionInReport(ReportSectionTypeEnum.Natural_Matter_Chart))
                {
                    bool changedPage = false;
                    do
                    {
                        if (!firstPageChart)
                        {
                            this.CreateSubtitleChart();
                            firstPageChart = true;
                        }
                        table = this.Document.LastSection.AddTable();
                        this.AddColumn(table, 1);

                        chart.SetLayout(750, 450);

                        table.AddRow()[0].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.NaturalMatterPieChart), 100));
                        table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                        diffCount = this.Document.LastSection.Elements.Count - iniCount;
                        changedPage = this.ChangedPage(diffCount);
                        firstPageChart = !changedPage;
                    } while (changedPage);

                    iniCount = this.Document.LastSection.Elements.Count;
                }
                // This runs independently of the natural matter block, so either pie can appear on
                // its own.
                if (this.PutSectionInReport(ReportSectionTypeEnum.Dry_Matter_Chart))
                {
                    bool changedPage = false;
                    do
                    {
                        if (!firstPageChart)
                        {
                            this.CreateSubtitleChart();
                            firstPageChart = true;
                        }
                        table = this.Document.LastSection.AddTable();
                        this.AddColumn(table, 1);

                        chart.SetLayout(750, 450);

                        table.AddRow()[0].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.DryMatterPieChart), 100));
                        table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                        diffCount = this.Document.LastSection.Elements.Count - iniCount;
                        changedPage = this.ChangedPage(diffCount);
                        firstPageChart = !changedPage;
                    } while (changedPage);

                    iniCount = this.Document.LastSection.Elements.Count;
                }
            }

            // The nutrient chart resets the layout to 750x300, because an earlier pie block may
            // have left it at 370 or at 450 in height.
            if (this.PutSectionInReport(ReportSectionTypeEnum.Nutrient_Chart))
            {
                bool changedPage = false;
                do
                {
                    if (!firstPageChart)
                    {
                        this.CreateSubtitleChart();
                        firstPageChart = true;
                    }

                    chart.SetLayout(750, 300);

                    table = this.Document.LastSection.AddTable();
                    this.AddColumn(table, 1);
                    table.AddRow()[0].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.NutrientFoodPercent), 100));
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                    diffCount = this.Document.LastSection.Elements.Count - iniCount;
                    changedPage = this.ChangedPage(diffCount);
                    firstPageChart = !changedPage;
                } while (changedPage);

                iniCount = this.Document.LastSection.Elements.Count;
            }
        }

        /// <summary>
        /// Adds the charts subtitle only when at least one chart flag is selected.
        /// </summary>
        private void CreateSubtitleChart()
        {
            if (this.PutSectionInReport(ReportSectionTypeEnum.Cost_Chart)||
                this.PutSectionInReport(ReportSectionTypeEnum.Dry_Matter_Chart)||
                this.PutSectionInReport(ReportSectionTypeEnum.Natural_Matter_Chart)||
                this.PutSectionInReport(ReportSectionTypeEnum.Nutrient_Chart))
            {
                this.CreateSubtitle(Resources.Languages.StringsWords.Grafics.ToUpper());
            }
        }
        #endregion

        #region Métodos auxiliares
        /// <summary>
        /// Reports whether any of the seven text sections is selected; chart sections are not
        /// counted here, because CreateDocument checks them separately through IsPDFContainChart.
        /// </summary>
        protected override bool PDFContainInfo()
        {
            if (this.PutSectionInReport(ReportSectionTypeEnum.Info) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Description) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Economic_Data) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Input_Purchase_Estimate) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Nutrient) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Mixer) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Formulationn))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the foods on DietFormulationn.Food that pass the same selection and positive
        /// inclusion filter as the tables; CreateChart compares this count against 10.
        /// </summary>
        private int FoodCount()
        {
            return this.DietFormulationn.Food.Where(f => f.IsSelected && f.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0).ToList().Count;
        }
        #endregion
    }
}
