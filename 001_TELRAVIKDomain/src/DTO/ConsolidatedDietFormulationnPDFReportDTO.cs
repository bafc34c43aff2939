/*
 * Turns one consolidated diet formulation into a MigraDoc document. The constructor checks the
 * formulation against the nutrient dictionary, fixes the report date and name, and loads the food
 * list through GetFoodReport. CreateDocument then starts a page, writes the title and appends, in
 * a fixed order, each section that PutSectionInReport allows: initial info, general description,
 * economic data, formulation table, nutrient levels, purchase estimate and charts. Every table is
 * filled by building row dictionaries (row index to label/value pairs, or column index to text)
 * that are handed to AddInfo, while totals are summed inside the row loops and written as a
 * footer. Sections that may not fit are rebuilt in do/while loops for as long as ChangedPage
 * reports a page change.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Builds the PDF of a consolidated diet: the diets of consecutive phases merged into one, as
    /// ConsolidatedDietFormulationn.Consolidate makes it. It has the diet report's sections, except
    /// the mixers and the observation, which belong to each phase's own diet.
    /// </summary>
    public class ConsolidatedDietFormulationnPDFReportDTO : BasePDFReportDTO
    {
        /// <summary>
        /// Row height handed to CreateObservation for the note under the formulation table; that is
        /// its only use in this class.
        /// </summary>
        private const int RowHightValue = 11;

        /// <summary>
        /// Order matters here: the formulation is assigned first because every later step reads it.
        /// The report date and name are then fixed, and the food list is loaded last so that the
        /// sections built in CreateDocument can read it.
        /// </summary>
        public ConsolidatedDietFormulationnPDFReportDTO(ConsolidatedDietFormulationn consolidatedDietFormulationn, IDictionary<string, Nutrient> nutrient, User user)
        {
            this.ConsolidatedDietFormulationn = consolidatedDietFormulationn;

            // Runs against the same nutrient dictionary that the report later shows, with Diet as
            // the formulation kind. It comes before the name, status or food list is read, and any
            // return value is discarded.
            this.ConsolidatedDietFormulationn.FormulationnIsOk(nutrient, FormulationnEnum.Diet);

            this.User = user;

            this.Nutrient = nutrient;

            // Taken once, so the date printed in the info section is the construction time, not
            // the time CreateDocument runs.
            this.DateTime = DateTime.Now;

            this.FormulationnStatusTypeEnum = this.ConsolidatedDietFormulationn.FormulationnStatusType;

            // The consolidated name lists the phases' diets, e.g. " (Adaptação, Terminação)".
            this.ReportName = string.Format("{0} {1} {2}{3}", Resources.Languages.StringsWords.Report, Resources.Languages.StringsWords.Of, Resources.Languages.StringsWords.Diet.ToLower(), this.ConsolidatedDietFormulationn.Name);

            // Receives the formulation assigned above. The Food collection read by
            // CreateDietFormulationnData and EstimatedPurchaseInput is used only after this call.
            this.GetFoodReport(this.ConsolidatedDietFormulationn);
        }

        /// <summary>
        /// The merged diet that every section and chart reads; it is also passed whole to the chart
        /// builder in CreateChart.
        /// </summary>
        public ConsolidatedDietFormulationn ConsolidatedDietFormulationn { get; set; }
        /// <summary>
        /// Supplies the document author (Name) and the "formulated by" and observation text
        /// (FullName); it must not be null when CreateDocument runs.
        /// </summary>
        public User User { get; set; }
        /// <summary>
        /// Only the values are read here: the nutrient section filters and sorts them, and the same
        /// dictionary goes to the chart builder.
        /// </summary>
        public IDictionary<string, Nutrient> Nutrient { get; set; }

        /// <summary>
        /// Builds a fresh Document on each call, replacing any earlier one, and sets the renderer
        /// over it. The title and subject both carry ReportName. Each optional section is added
        /// only if PutSectionInReport allows it, so the page order of sections is the order of
        /// these calls.
        /// </summary>
        public override Document CreateDocument()
        {
            this.Document = new Document();
            this.DocumentRenderer = new MigraDocCore.Rendering.DocumentRenderer(this.Document);

            this.Document.Info.Title = this.ReportName;
            this.Document.Info.Subject = this.ReportName;
            this.Document.Info.Author = this.User.Name;

            // A page must exist before the title and sections, because every section appends to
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

            // The purchase estimate is rebuilt while ChangedPage(3) returns true.
            // EstimatedPurchaseInput starts from fresh locals and sums on every call, so running
            // it again yields the same rows and totals.
            if (this.PutSectionInReport(ReportSectionTypeEnum.Input_Purchase_Estimate))
            {
                do
                {
                    this.EstimatedPurchaseInput();
                } while (this.ChangedPage(3));
            }

            // Charts come last. IsPDFContainChart gates the whole block, and each chart is then
            // gated again inside CreateChart by its own section type.
            if (this.IsPDFContainChart())
            {
                this.CreateChart();
            }

            // This check runs after the document has been built. A report with no text section
            // (see PDFContainInfo) and no chart fails with a ValidationException instead of
            // returning an empty document.
            if (!this.PDFContainInfo() && !this.IsPDFContainChart())
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotEmptySesion);
            }

            return this.Document;
        }

        #region Informações do relatório
        /// <summary>
        /// Writes three rows of label/value pairs: owner and farm, the formulating user and the
        /// report date, then municipality and state. Customer and Farm are read without null
        /// checks, so both must be set.
        /// </summary>
        private void CreateDietFormulationn()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.InitInformations.ToUpper());

            Table table = this.Document.LastSection.AddTable();
            this.AddColumn(table, 6, 0.35);

            // The outer key is the row index (0 to 2). Each inner dictionary maps a label to its
            // value, so two equal labels in one row would make Add throw.
            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            d = new Dictionary<string, string>();
            d.Add(Resources.Languages.StringsWords.Owner_, this.ConsolidatedDietFormulationn.Farm.Customer.Name);
            d.Add(Resources.Languages.StringsWords.Farm, this.ConsolidatedDietFormulationn.Farm.Name);
            dic.Add(0, d);

            d = new Dictionary<string, string>();
            d.Add(Resources.Languages.StringsWords.FormulatedBy_, this.User.FullName);
            // Formatted as day/month/four-digit year from the time captured in the constructor.
            d.Add(Resources.Languages.StringsWords.Date_, this.DateTime.ToString("dd/MM/yyyy"));
            dic.Add(1, d);

            d = new Dictionary<string, string>();
            // With no address or a blank city, the label is still added with an empty value, so
            // this row always has its two pairs.
            if (this.ConsolidatedDietFormulationn.Farm.Address != null && !string.IsNullOrWhiteSpace(this.ConsolidatedDietFormulationn.Farm.Address.City))
            {
                d.Add(Resources.Languages.StringsWords.Municipality_, this.ConsolidatedDietFormulationn.Farm.Address.City);
            }
            else
            {
                d.Add(Resources.Languages.StringsWords.Municipality_, string.Empty);
            }

            if (this.ConsolidatedDietFormulationn.Farm.Address != null && !string.IsNullOrWhiteSpace(this.ConsolidatedDietFormulationn.Farm.Address.State))
            {
                // Uppercases the first character and lowercases the rest, so a label written
                // "STATE:" appears as "State:". An empty resource string would throw on the [0]
                // index.
                d.Add(char.ToUpper(Resources.Languages.StringsWords.StateTwoPoints[0]) + Resources.Languages.StringsWords.StateTwoPoints.Substring(1).ToLower(), this.ConsolidatedDietFormulationn.Farm.Address.State);
            }
            else
            {
                d.Add(char.ToUpper(Resources.Languages.StringsWords.StateTwoPoints[0]) + Resources.Languages.StringsWords.StateTwoPoints.Substring(1).ToLower(), string.Empty);
            }
            dic.Add(2, d);

            this.AddInfo(table, dic);
        }

        /// <summary>
        /// Three rows: breed and weights with yields, then gain, intake, confinement days, head
        /// count and production, then purchase, sale, operational and other costs. Every nullable
        /// value falls back to 0, so missing data prints as zero rather than failing.
        /// </summary>
        private void CreateGeralDescription()
        {
            this.CreateSubtitle(string.Format("{0} {1}", Resources.Languages.StringsWords.Description.ToUpper(), Resources.Languages.StringsWords.General.ToUpper()));

            Table table = this.Document.LastSection.AddTable();
            // Six relative widths that sum to 1.0, which fits three label/value pairs per table
            // row.
            this.AddColumn(table, 0.13, 0.2, 0.15, 0.19, 0.23, 0.10);

            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.Indication), this.ConsolidatedDietFormulationn.BreedTypeEnum.GetDisplayName());
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.InputWeight, Resources.Languages.StringsWords.KG), ConvertUtil.ToString(this.ConsolidatedDietFormulationn.StartWeight, 3));
            double middleYield = !this.ConsolidatedDietFormulationn.OutYield.HasValue ? 0 : (double)this.ConsolidatedDietFormulationn.OutYield.Value;
            double yield = !this.ConsolidatedDietFormulationn.InputYield.HasValue ? 0 : (double)this.ConsolidatedDietFormulationn.InputYield.Value;
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.YieldInitial), string.Format("{0} %", ConvertUtil.ToString(yield, 3)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.OutputWeight, Resources.Languages.StringsWords.KG), ConvertUtil.ToString(this.ConsolidatedDietFormulationn.EndWeight, 3));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.YieldOutput), string.Format("{0} %", ConvertUtil.ToString(middleYield, 3)));
            dic.Add(0, d);

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} {1}:", Resources.Languages.StringsWords.GPD, Resources.Languages.StringsWords.Formulated.ToLower()), string.Format("{0} {1}", ConvertUtil.ToString(this.ConsolidatedDietFormulationn.AverageDailyGain, 3), Resources.Languages.StringsWords.DayKg));
            // The intake line shows kg per day together with CalcDryMatterConsumptionPercent in
            // brackets, marked "% PV".
            d.Add(string.Format("{0} {1}:", Resources.Languages.StringsWords.CMS, Resources.Languages.StringsWords.Formulated.ToLower()), string.Format("{0} {1} ({2}% PV)", ConvertUtil.ToString(this.ConsolidatedDietFormulationn.DryMatterConsumption, 3), Resources.Languages.StringsWords.DayKg, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcDryMatterConsumptionPercent(), 3)));
            d.Add(string.Format("{0}:", char.ToUpper(Resources.Languages.StringsWords.DaysInConfinement[0]) + Resources.Languages.StringsWords.DaysInConfinement.Substring(1).ToLower()), ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcConfinementDay()));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.CountAnimals), ConvertUtil.ToString(this.ConsolidatedDietFormulationn.AnimalQuantity));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.KgProducedCab), ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcArrobaProduced(), 3));
            dic.Add(1, d);

            d = new Dictionary<string, string>();
            // Four nullable costs and prices, each replaced by 0 when absent and shown in reais
            // with two decimals.
            double otherCost = !this.ConsolidatedDietFormulationn.OtherCost.HasValue ? 0 : (double)this.ConsolidatedDietFormulationn.OtherCost.Value;
            double operationalCost = !this.ConsolidatedDietFormulationn.OperationalCost.HasValue ? 0 : (double)this.ConsolidatedDietFormulationn.OperationalCost.Value;
            double purchase = !this.ConsolidatedDietFormulationn.Purchase.HasValue ? 0 : (double)this.ConsolidatedDietFormulationn.Purchase.Value;
            double sale = !this.ConsolidatedDietFormulationn.Sale.HasValue ? 0 : (double)this.ConsolidatedDietFormulationn.Sale.Value;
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
        /// A three-part title row (diet, daily produced, estimated margin) sits above a six-column
        /// table of three rows. The table holds costs per kg and per ton for dry and natural
        /// matter, then daily and per-unit-produced costs, then cost totals, revenue and margin.
        /// The margin cell is coloured by sign.
        /// </summary>
        private void CreateEconomicData()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.EconomicsDatas.ToUpper());

            ICollection<string> tableTiltle = new List<string>();
            tableTiltle.Add(Resources.Languages.StringsWords.Diet);
            tableTiltle.Add(Resources.Languages.StringsWords.ProducedDiary);
            // Same first-letter capitalisation as in the info section; the resource must not be
            // empty.
            tableTiltle.Add(char.ToUpper(Resources.Languages.StringsWords.EstimatedMarge[0]) + Resources.Languages.StringsWords.EstimatedMarge.Substring(1).ToLower());

            this.CreateTableTitle(tableTiltle);

            Table table = this.Document.LastSection.AddTable();
            // Widths sum to 1.0 (0.16+0.17+0.25+0.09+0.23+0.10).
            this.AddColumn(table, 0.16, 0.17, 0.25, 0.09, 0.23, 0.10);

            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MSCost, Resources.Languages.StringsWords.ReaisKg), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.SumDryMatterValuePerKg(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MSCost, Resources.Languages.StringsWords.ReaisTon), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.SumDryMatterValue(), 2)));
            // An empty label and value leave a blank pair between the dry-matter and
            // natural-matter costs. Only one such pair fits in each row dictionary, because a
            // second empty key would throw.
            d.Add(string.Empty, string.Empty);
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MNCost, Resources.Languages.StringsWords.ReaisKg), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.SumNaturalMatterValuePerKg(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.MNCost, Resources.Languages.StringsWords.ReaisTon), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.SumNaturalMatterValue(), 2)));
            dic.Add(0, d);

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.DiaryCost, Resources.Languages.StringsWords.Nutritional.ToLower()), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcDailyNutritionalCost(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.DiaryCost, Resources.Languages.StringsWords.NutriOperatOthers), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcDailyNutritionalCostTotal(), 2)));
            d.Add(string.Empty, string.Empty);
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.CostKgProduced, Resources.Languages.StringsWords.Nutritional.ToLower()), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcArrobaProducedCost(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.CostKgProduced, Resources.Languages.StringsWords.NutriOperatOthers), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcArrobaProducedCostTotal(), 2)));
            dic.Add(1, d);

            // Handled the same way as in the description section: an absent other cost prints as
            // 0.
            double otherCost = !this.ConsolidatedDietFormulationn.OtherCost.HasValue ? 0 : (double)this.ConsolidatedDietFormulationn.OtherCost.Value;

            d = new Dictionary<string, string>();
            d.Add(string.Format("{0} {1} ({2}):", Resources.Languages.StringsWords.TotalCost, Resources.Languages.StringsWords.WithFood, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcFoodCost(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.CostTotalOperation, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcOperacionalCostTotal(), 2)));
            d.Add(string.Format("{0} ({1}):", char.ToUpper(Resources.Languages.StringsWords.OCost[0]) + Resources.Languages.StringsWords.OCost.Substring(1).ToLower(), Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(otherCost, 2)));
            d.Add(string.Format("{0}:", Resources.Languages.StringsWords.CostPurchaseCowLean), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcPurchaseLeanBeef(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.TotalCost, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcCostTotal(), 2)));
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.Revenue, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcRevenues(), 2)));
            // The estimated margin is revenue minus total cost. For example, revenue 3000 and
            // total cost 2800 give 200.00.
            d.Add(string.Format("{0} ({1}):", Resources.Languages.StringsWords.EstimatedMarge, Resources.Languages.StringsWords.ReaisCab), string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.CalcRevenues() - this.ConsolidatedDietFormulationn.CalcCostTotal(), 2)));
            dic.Add(2, d);

            this.AddInfo(table, dic);

            // Starts black, then becomes green for a positive margin, red for a negative one and
            // yellow for exactly zero. The margin is recomputed for each comparison.
            Color color = new Color(0, 0, 0);
            if (this.ConsolidatedDietFormulationn.CalcRevenues() - this.ConsolidatedDietFormulationn.CalcCostTotal() > 0)
            {
                color = new Color(76, 173, 77);
            }
            else if (this.ConsolidatedDietFormulationn.CalcRevenues() - this.ConsolidatedDietFormulationn.CalcCostTotal() < 0)
            {
                color = new Color(255, 0, 0);
            }
            else
            {
                color = new Color(255, 255, 0);
            }

            // Cells are indexed from the end of the table, so this bolds column index 5 (the
            // sixth) of the last three rows. The table needs at least three rows and six columns
            // for these indexes to exist.
            table.Rows[table.Rows.Count - 3][5].Format.Font.Bold = true;
            table.Rows[table.Rows.Count - 2][5].Format.Font.Bold = true;
            table.Rows[table.Rows.Count - 1][5].Format.Font.Bold = true;
            // Only the last row's sixth cell takes the colour chosen from the margin's sign.
            table.Rows[table.Rows.Count - 1][5].Format.Font.Color = color;
        }
        #endregion

        #region Formulação da dieta
        /// <summary>
        /// One table row per food that is selected and has a dry-matter inclusion above zero,
        /// followed by a footer of totals. Foods in the Edited_Food or Null category get an
        /// asterisk, and the asterisk triggers an explanatory observation after the table.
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
            // Eight headers with widths 0.3 plus seven times 0.1, which sum to 1.0. The rows below
            // are written into the table that this call leaves last in the section.
            this.CreateTableTitle(headers, 0.3, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1);

            // The first column (the ingredient name) is left-aligned and the seven numeric columns
            // are centred.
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

            double sumDryMatter = 0;
            double sumNaturalMatter = 0;
            bool containOsterisk = false;
            // The loop index i runs over the full Food collection, not over the rows kept, because
            // the consumption methods below take the collection and that index.
            for (int i = 0; i < this.Food.Count; i++)
            {
                Food food = this.Food.ElementAt(i);

                // Unselected foods and foods with zero or negative inclusion are skipped. The
                // purchase estimate and FoodCount use the same filter.
                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                {
                    d = new Dictionary<int, string>();
                    // The flag remembers that at least one marked row exists, so the observation
                    // is written once at the end, not once per row.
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
                    // Per-food intakes are summed here, so the footer totals cover only the rows
                    // shown.
                    double drymMatterConsumption = this.ConsolidatedDietFormulationn.CalcDryMatterConsumption(this.Food, i);
                    double naturalMatterConsumption = this.ConsolidatedDietFormulationn.CalcNaturalMatterConsumption(this.Food, i);
                    sumDryMatter += drymMatterConsumption;
                    sumNaturalMatter += naturalMatterConsumption;
                    d.Add(6, ConvertUtil.ToString(drymMatterConsumption, 3));
                    d.Add(7, ConvertUtil.ToString(naturalMatterConsumption, 3));

                    // Using dic.Count as the key gives consecutive row keys 0, 1, 2, … even when
                    // foods are skipped. For example, if foods 0 and 2 pass the filter and food 1
                    // does not, their rows get keys 0 and 1.
                    dic.Add(dic.Count, d);
                }
            }

            // AddInfo writes into the section's last table, so no other table may be added between
            // CreateTableTitle and this call.
            this.AddInfo(this.Document.LastSection.LastTable, dic, pas);

            headers = new List<string>();
            headers.Add(Resources.Languages.StringsWords.Diet);
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.SumNaturalMatterValue(), 2)));
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.ConsolidatedDietFormulationn.SumDryMatterValue(), 2)));
            headers.Add(string.Format("{0} %", ConvertUtil.ToString(this.ConsolidatedDietFormulationn.SumDryMatter(), 3)));
            // The two inclusion columns show a fixed 100 % in the footer. This figure is not
            // summed from the rows.
            headers.Add(string.Format("{0} %", ConvertUtil.ToString(100, 3)));
            headers.Add(string.Format("{0} %", ConvertUtil.ToString(100, 3)));
            headers.Add(ConvertUtil.ToString(sumDryMatter, 3));
            headers.Add(ConvertUtil.ToString(sumNaturalMatter, 3));
            this.CreateTableFooter(headers);

            if (containOsterisk)
            {
                // SubtitleFormulationObservation is concatenated into the format string. Any
                // braces in that resource are therefore read as placeholders, and the user's full
                // name (argument {2}) appears only where the resource text contains {2}.
                this.CreateObservation(string.Format("{0} {1} {2}", Resources.Languages.StringsWords.FormulationObservation, Resources.Languages.StringsWords.TheF, Resources.Languages.StringsWords.Diet.ToLower()), string.Format("*{0} {1} " + Resources.Languages.StringsWords.SubtitleFormulationObservation, Resources.Languages.StringsWords.ThisF, Resources.Languages.StringsWords.Diet.ToLower(), this.User.FullName), RowHightValue);
            }
        }
        #endregion

        #region Níveis nutricionais do relatório
        /// <summary>
        /// Lists every restriction nutrient, plus report nutrients with a result above zero, as
        /// name/value pairs spread over up to four rows of an eight-column table.
        /// </summary>
        private void CreateNutrientData()
        {
            this.CreateSubtitle(Resources.Languages.StringsWords.LevelsNutritions);
            Table table = this.Document.LastSection.AddTable();

            // OrderBy followed by OrderByDescending on the LINQ-to-Objects stable sort puts
            // restrictions first and keeps ViewerOrder order within each group.
            ICollection<Nutrient> lstNutrient = Nutrient.Values
                .Where(n => n.IsRestriction || (n.IsReport && n.Result > 0))
                .OrderBy(n => n.ViewerOrder)
                .OrderByDescending(n => n.IsRestriction)
                .ToList<Nutrient>();
            this.AddColumn(table, 8, 0.75);

            IDictionary<int, IDictionary<string, string>> dic = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> d = null;

            d = new Dictionary<string, string>();
            // Nutrient names are dictionary keys, so two nutrients with the same name in the list
            // would make Add throw.
            foreach (Nutrient n in lstNutrient)
            {
                d.Add(n.Name, string.Format("{0}", ConvertUtil.ToString(n.Result, 3)));

                // Each row holds ceil(count / 4) nutrients. With 10 nutrients that is ceil(2.5) =
                // 3, giving rows of 3, 3, 3 and 1. With no nutrients the loop never runs and an
                // empty set of rows reaches AddInfo.
                if (d.Count == Math.Ceiling(lstNutrient.Count / (double)4))
                {
                    dic.Add(dic.Count, d);
                    d = new Dictionary<string, string>();
                }
            }
            // Flushes the last, shorter row when the count does not divide evenly. In the
            // 10-nutrient example this is the row holding one nutrient.
            if (d.Count > 0)
            {
                dic.Add(dic.Count, d);
            }

            this.AddInfo(table, dic);
        }
        #endregion

        #region Estimativa de compra de insumos do relatório
        /// <summary>
        /// For each kept food, this adds its cost per ton, natural-matter intake per head per day,
        /// daily cost per head, total consumption and total purchase cost, then a footer of the
        /// sums. Nothing carries over between calls, which lets CreateDocument call it again after
        /// a page change.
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

            double sumNaturalMatterConsumption = 0;
            double sumDayCost = 0;
            double sumConsumptionTotal = 0;
            double sumCostTotal = 0;
            // Uses the same filter and the same full-collection index as the formulation table, so
            // both tables list the same foods in the same order.
            for (int i = 0; i < this.Food.Count; i++)
            {
                Food food = this.Food.ElementAt(i);

                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                {
                    double naturalMatterConsumption = this.ConsolidatedDietFormulationn.CalcNaturalMatterConsumption(this.Food, i);
                    double dayCost = this.ConsolidatedDietFormulationn.CalcOxPerDay(this.Food, i);
                    double consumptionTotal = this.ConsolidatedDietFormulationn.CalcConsumptionTotal(this.Food, i);
                    double costTotal = this.ConsolidatedDietFormulationn.CalcEstimatedPurchaseCostTotal(this.Food, i);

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

            // Here the title is added after the rows are computed. That still works because the
            // rows sit in a dictionary until AddInfo writes them into the table this call leaves
            // last. Widths are 0.3 plus five times 0.14, which sums to 1.0.
            this.CreateTableTitle(headers, 0.3, 0.14, 0.14, 0.14, 0.14, 0.14);

            this.AddInfo(this.Document.LastSection.LastTable, dic, pas);

            headers = new List<string>();
            headers.Add(string.Empty);
            // A "-" goes under the per-ton cost, because prices per ton are not summed. Every
            // other numeric column shows the total of its rows.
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
        /// Adds up to four chart blocks in order: cost, the natural- and dry-matter pies, then
        /// nutrients. Each chart image is framed in a bordered table and re-created while
        /// ChangedPage reports a page change. The "Graphics" subtitle is written before the first
        /// chart and again whenever a chart has to be rebuilt after a page change.
        /// </summary>
        private void CreateChart()
        {
            ConsolidatedDietFormulationnChartDTO chart = new ConsolidatedDietFormulationnChartDTO(this.ConsolidatedDietFormulationn, this.Nutrient, this.User);
            // The chart builder keeps its layout between calls, so every block sets its own size
            // before rendering. This 750×300 size serves the cost chart.
            chart.SetLayout(750, 300);

            Table table = null;

            // Marks how many elements the section held before the current block, so diffCount
            // counts only what the block added.
            int iniCount = this.Document.LastSection.Elements.Count;
            int diffCount = 0;
            // Shared across all blocks: once a chart has been placed without a page change, later
            // blocks skip the subtitle.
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
                    table = this.Document.LastSection.AddTable();
                    this.AddColumn(table, 1);
                    // CreateChart is called inside the loop, so the image is produced again on
                    // every retry.
                    table.AddRow()[0].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.Cost), 100));
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                    diffCount = this.Document.LastSection.Elements.Count - iniCount;
                    changedPage = this.ChangedPage(diffCount);
                    // After a page change the flag is cleared, so the retry writes the subtitle
                    // again above the chart on its new page.
                    firstPageChart = !changedPage;
                } while (changedPage);

                iniCount = this.Document.LastSection.Elements.Count;
            }

            // The two pies go side by side only when at most 10 foods pass the row filter and both
            // pie sections are selected. With 12 foods, or with only one pie selected, the else
            // branch draws each selected pie alone at full width.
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
                    // Half width (370) so that the two pies fit in the two cells of one row.
                    chart.SetLayout(370, 300);

                    table = section.AddTable();
                    this.AddColumn(table, 2);
                    Row row = table.AddRow();
                    // Box and Interior borders are set after AddRow so that the range covers the
                    // new row, and the interior edge draws a line between the two pies.
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Interior, BorderStyle.Single, MigraDocCore.DocumentObjectModel.Unit.FromPoint(1));
                    row[0].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.NaturalMatterPieChart), 100));
                    row[1].AddImage(ImageSource.FromFile(chart.CreateChart(ChartEnum.DryMatterPieChart), 100));
                    diffCount = this.Document.LastSection.Elements.Count - iniCount;
                    changedPage = this.ChangedPage(diffCount);
                    firstPageChart = !changedPage;
                } while (changedPage);

                // Moves the baseline past this block so the next block's diffCount counts only its
                // own elements.
                iniCount = this.Document.LastSection.Elements.Count;
            }
            else
            {
                // Each pie here is optional on its own and drawn taller (750×450), one per table.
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

            // Resets the layout to 750×300, because an earlier pie block may have left 370×300 or
            // 750×450 on the shared chart builder.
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
        /// Writes the chart subtitle only when at least one chart section is selected. Every caller
        /// in CreateChart sits inside a block whose own section was selected, so the check passes
        /// there.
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
        /// True when any of the six text sections is selected. CreateDocument combines this with
        /// IsPDFContainChart to decide whether to throw.
        /// </summary>
        protected override bool PDFContainInfo()
        {
            if (this.PutSectionInReport(ReportSectionTypeEnum.Info) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Description) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Economic_Data) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Input_Purchase_Estimate) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Nutrient) ||
               this.PutSectionInReport(ReportSectionTypeEnum.Formulationn))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the foods from the formulation's own Food list using the same filter as the table
        /// rows. CreateChart compares this count with 10 to choose between the paired and the
        /// separate pie layout.
        /// </summary>
        private int FoodCount()
        {
            return this.ConsolidatedDietFormulationn.Food.Where(f => f.IsSelected && f.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0).ToList().Count;
        }
        #endregion
    }
}
