/*
 * Builds a MigraDoc PDF report for one supplement formulation. The constructor checks the
 * formulation against the nutrient dictionary and stores it with the user and a timestamp, then
 * CreateDocument assembles the document section by section. Each section is emitted only when
 * PutSectionInReport accepts its type, and several table sections sit in do/while loops that rerun
 * the builder while ChangedPage returns true. Builders collect rows as dictionaries keyed by
 * column index or label and pass them to the shared AddInfo, CreateTableTitle and
 * CreateTableFooter helpers, so Document and its last section are state shared by every step. A
 * document with neither table sections nor charts is rejected with a ValidationException.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// PDF report for a supplement formulation. After construction, CreateDocument is the entry
    /// point. The private builders append to Document.LastSection in the order CreateDocument calls
    /// them, so they only work once CreatePage has run.
    /// </summary>
    public class SupplementFormulationnPDFReportDTO : BasePDFReportDTO
    {
        #region Propriedades

        /// <summary>
        /// Row height in points, used for every row of the general description table and passed to
        /// CreateObservation for the footnote.
        /// </summary>
        private const int RowHightValue = 11;

        /// <summary>
        /// Nutrient results keyed by string. The nutrient tables and the chart DTO read the values;
        /// the key itself is not used here.
        /// </summary>
        public IDictionary<string, Nutrient> Nutrient { get; set; }
        public SupplementFormulationn SupplementFormulationn { get; set; }
        /// <summary>
        /// FullName appears as the formulator and in the footnote, while Name becomes the PDF
        /// author metadata.
        /// </summary>
        public User User { get; set; }

        #endregion Propriedades

        #region construtor

        /// <summary>
        /// Nothing null-checked here: a null formulation fails on the validation call before any
        /// property is stored.
        /// </summary>
        public SupplementFormulationnPDFReportDTO(SupplementFormulationn supplementFormulationn, IDictionary<string, Nutrient> nutrient, User user)
        {
            SupplementFormulationn = supplementFormulationn;
            // Validation runs first, against the supplied nutrients in Supplement mode, so later
            // fields are assigned only if this call returns.
            SupplementFormulationn.FormulationnIsOk(nutrient, FormulationnEnum.Supplement);
            User = user;
            Nutrient = nutrient;
            // Creation time of the report object, later printed as the report date in the info
            // table, not the formulation date.
            DateTime = DateTime.Now;
            FormulationnStatusTypeEnum = supplementFormulationn.FormulationnStatusType;
            ReportName = Resources.Languages.StringsWords.SuplementReport;
            // Passes the formulation to the base class. The table builders below iterate the
            // inherited Food collection rather than the formulation's foods directly.
            GetFoodReport(SupplementFormulationn);
        }

        #endregion construtor

        #region Metodos

        /// <summary>
        /// Header block with three rows of label/value pairs: owner and farm, formulator and report
        /// date, city and state. Rows are keyed 0 to 2 so AddInfo lays them out in that order.
        /// </summary>
        private void CreateSupplementFormulationn()
        {
            CreateSubtitle(Resources.Languages.StringsWords.InitInformations.ToUpper());

            Table table = Document.LastSection.AddTable();
            AddColumn(table, 6, 0.35);

            // Outer key is the row index; each inner dictionary maps a label to its value. Labels
            // within a row must therefore be distinct.
            IDictionary<int, IDictionary<string, string>> Info = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> line = null;

            line = new Dictionary<string, string>();
            // Reads Farm.Customer and Farm.Address through the formulation, so all of those must
            // be loaded when the report is built.
            line.Add(Resources.Languages.StringsWords.Owner_, SupplementFormulationn.Farm.Customer.Name);
            line.Add(Resources.Languages.StringsWords.Farm, SupplementFormulationn.Farm.Name);
            Info.Add(0, line);

            line = new Dictionary<string, string>();
            line.Add(Resources.Languages.StringsWords.FormulatedBy_, User.FullName);
            line.Add(Resources.Languages.StringsWords.Date_, DateTime.ToString("dd/MM/yyyy"));
            Info.Add(1, line);

            line = new Dictionary<string, string>();
            line.Add(Resources.Languages.StringsWords.Municipality_, SupplementFormulationn.Farm.Address.City);
            // Normalizes the label casing to first letter upper and the rest lower, so a label
            // "ABC:" becomes "Abc:". An empty resource string would make the index 0 access throw.
            line.Add(Resources.Languages.StringsWords.StateTwoPoints[0].ToString().ToUpper() + Resources.Languages.StringsWords.StateTwoPoints.Substring(1).ToLower(), SupplementFormulationn.Farm.Address.State);
            Info.Add(2, line);

            AddInfo(table, Info);
        }

        /// <summary>
        /// Five-column description table. Columns 0 to 3 alternate right-aligned labels and
        /// left-aligned values; column 4 holds an observations header and a merged text block.
        /// </summary>
        private void CreateGeralDescription()
        {
            CreateSubtitle(string.Format("{0} {1}", Resources.Languages.StringsWords.Description.ToUpper(), Resources.Languages.StringsWords.General.ToUpper()));

            Table table = Document.LastSection.AddTable();
            // Relative widths sum to 1.00, with half the width going to the observations column.
            AddColumn(table, 0.15, 0.15, 0.13, 0.07, 0.50);

            IDictionary<int, ParagraphAlignment> alignment = new Dictionary<int, ParagraphAlignment>();
            alignment.Add(0, ParagraphAlignment.Right);
            alignment.Add(1, ParagraphAlignment.Left);
            alignment.Add(2, ParagraphAlignment.Right);
            alignment.Add(3, ParagraphAlignment.Left);
            alignment.Add(4, ParagraphAlignment.Center);

            IDictionary<int, IDictionary<int, string>> Info = new Dictionary<int, IDictionary<int, string>>();
            // Every one of the six rows gets the same fixed height of RowHightValue points.
            IDictionary<int, Unit> rowsHigth = new Dictionary<int, Unit>();

            IDictionary<int, string> line = null;

            line = new Dictionary<int, string>();
            line.Add(0, string.Format("{0} / {1}:", Resources.Languages.StringsWords.Indication, Resources.Languages.StringsWords.Period));
            // Two display names joined with a slash, for example category "A" and period "B" give
            // "A / B".
            line.Add(1, string.Format("{0} / {1}", SupplementFormulationn.SupplementCategory.GetDisplayName(), SupplementFormulationn.PeriodFormulationn.GetDisplayName()));
            line.Add(2, string.Format("{0} ({1}):", Resources.Languages.StringsWords.InitialWeight, Resources.Languages.StringsWords.KG));
            line.Add(3, ConvertUtil.ToString(SupplementFormulationn.StartWeight));
            // Column 4 header for the observations block. The text itself goes in row 1 and is
            // merged downward below.
            line.Add(4, Resources.Languages.StringsWords.Observations);
            Info.Add(0, line);
            rowsHigth.Add(0, new Unit(RowHightValue, UnitType.Point));

            line = new Dictionary<int, string>();
            line.Add(0, string.Format("{0}:", Resources.Languages.StringsWords.Consume));
            // Consumption is shown with 3 decimals, followed by the description of the
            // grams-per-100-kg-live-weight unit.
            line.Add(1, string.Format("{0} {1}", ConvertUtil.ToString(SupplementFormulationn.Consumption, 3), EnumUtil.GetDescription(UnitEnum.GramPer100KilogramLiveWeight)));
            line.Add(2, string.Format("{0} ({1}):", Resources.Languages.StringsWords.FinalWeight, Resources.Languages.StringsWords.KG));
            line.Add(3, ConvertUtil.ToString(SupplementFormulationn.EndWeight));
            line.Add(4, SupplementFormulationn.Observation);
            Info.Add(1, line);
            rowsHigth.Add(1, new Unit(RowHightValue, UnitType.Point));

            // Rows 2 to 5 fill fewer than five cells. The remaining cells still exist in the
            // MigraDoc row, so the font settings below can address column 2 on every row.
            line = new Dictionary<int, string>();
            line.Add(0, string.Format("{0}:", Resources.Languages.StringsWords.Product));
            line.Add(1, EnumExtensions.GetDisplayName(SupplementFormulationn.SupplementProductType));
            line.Add(2, string.Format("{0}:", Resources.Languages.StringsWords.DaysUse));
            line.Add(3, ConvertUtil.ToString(SupplementFormulationn.ConfinementDay));
            Info.Add(2, line);
            rowsHigth.Add(2, new Unit(RowHightValue, UnitType.Point));

            line = new Dictionary<int, string>();
            line.Add(0, string.Format("{0}({1}):", Resources.Languages.StringsWords.TotalBatida, Resources.Languages.StringsWords.KG));
            line.Add(1, ConvertUtil.ToString(SupplementFormulationn.MixTotal));
            line.Add(2, string.Format("{0}:", Resources.Languages.StringsWords.CountAnimals));
            line.Add(3, ConvertUtil.ToString(SupplementFormulationn.AnimalQuantity));
            Info.Add(3, line);
            rowsHigth.Add(3, new Unit(RowHightValue, UnitType.Point));

            line = new Dictionary<int, string>();
            line.Add(0, string.Format("{0}:", Resources.Languages.StringsWords.SizeDaSacariaKg));
            // Bag size keeps 3 decimals, unlike the weight and mix fields that use ConvertUtil's
            // default formatting.
            line.Add(1, ConvertUtil.ToString(SupplementFormulationn.BagTotal, 3));
            Info.Add(4, line);
            rowsHigth.Add(4, new Unit(RowHightValue, UnitType.Point));

            line = new Dictionary<int, string>();
            line.Add(0, string.Format("{0}:", Resources.Languages.StringsWords.Validate));
            // The MMM pattern prints the abbreviated month name of the current culture, unlike the
            // numeric dd/MM/yyyy used in the info table.
            line.Add(1, SupplementFormulationn.ExpirationDate.ToString("dd/MMM/yyyy"));
            Info.Add(5, line);
            rowsHigth.Add(5, new Unit(RowHightValue, UnitType.Point));

            // Row heights and alignments only take effect through AddInfo, so the merge, borders
            // and fonts below must come after it, once the rows exist.
            AddInfo(table, Info, alignment, rowsHigth);

            // The observation cell in row 1, column 4 spans rows 1 to 4, giving the text one tall
            // block under its header.
            table.Rows[1].Cells[4].MergeDown = 3;
            // SetEdge takes column, row, column count, row count. This boxes columns 0 to 3 across
            // all six rows.
            table.SetEdge(0, 0, 4, 6, Edge.Box, BorderStyle.Single, 1);
            // Boxes only the observations header cell (column 4, row 0). The merged text block
            // below it gets no box here.
            table.SetEdge(4, 0, 1, 1, Edge.Box, BorderStyle.Single, 1);

            // Header font for the observations caption. Column 2, the second label column, gets
            // the label font on each row.
            table.Rows[0][4].Format.Font = GetSubtitleFont();
            table.Rows[0][2].Format.Font = GetLabelFont();
            table.Rows[1][2].Format.Font = GetLabelFont();
            table.Rows[2][2].Format.Font = GetLabelFont();
            table.Rows[3][2].Format.Font = GetLabelFont();
            table.Rows[4][2].Format.Font = GetLabelFont();
            table.Rows[5][2].Format.Font = GetLabelFont();
        }

        /// <summary>
        /// Ingredient table of the formulation: one row per selected food with a positive
        /// supplement percentage, a totals footer, and an optional asterisk footnote.
        /// CreateDocument reruns this while ChangedPage(3) is true.
        /// </summary>
        private void CreateSupplementFormulationnData()
        {
            CreateSubtitle(string.Format("{0} {1}", Resources.Languages.StringsWords.Formulation.ToUpper(), Resources.Languages.StringsWords.Suplement.ToUpper()));

            ICollection<string> headers = new List<string>();
            headers.Add(Resources.Languages.StringsWords.Ingredients);
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTonsMN));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTonsMS));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Ms, Resources.Languages.StringsWords.Ingredient.ToLower()));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Includ, Resources.Languages.StringsWords.Mn));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Includ, Resources.Languages.StringsWords.Ms));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Batida[0].ToString().ToUpper() + Resources.Languages.StringsWords.Batida.Substring(1).ToLower(), Resources.Languages.StringsWords.KG));
            headers.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.CostBatida, Resources.Languages.StringsWords.Reais));
            // Creates the header row and the table that LastTable refers to below. The eight
            // widths sum to 1.00 and must match the eight headers.
            CreateTableTitle(headers, 0.25, 0.11, 0.11, 0.10, 0.10, 0.10, 0.10, 0.13);

            IDictionary<int, ParagraphAlignment> alignment = new Dictionary<int, ParagraphAlignment>();
            alignment.Add(0, ParagraphAlignment.Left);
            alignment.Add(1, ParagraphAlignment.Center);
            alignment.Add(2, ParagraphAlignment.Center);
            alignment.Add(3, ParagraphAlignment.Center);
            alignment.Add(4, ParagraphAlignment.Center);
            alignment.Add(5, ParagraphAlignment.Center);
            alignment.Add(6, ParagraphAlignment.Center);
            alignment.Add(7, ParagraphAlignment.Center);

            IDictionary<int, IDictionary<int, string>> Info = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> line = null;
            bool hasObservation = false;
            double sumCost = 0;
            // Iterates by index because the Calc* methods take the whole Food collection plus the
            // position i. Skipped foods must still advance i to keep positions aligned.
            for (int i = 0; i < Food.Count; i++)
            {
                var food = Food.ElementAt(i);
                if (food.IsSelected)
                {
                    if (food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity > 0)
                    {
                        line = new Dictionary<int, string>();
                        // Edited or dropped foods are marked with an asterisk. Any one of them
                        // switches on the explanatory footnote after the table.
                        if (food.FoodCategory.FoodCategoryTypeEnum == FoodCategoryTypeEnum.Edited_Food || food.FoodCategory.FoodCategoryTypeEnum == FoodCategoryTypeEnum.Droped)
                        {
                            line.Add(0, string.Format("{0}*", food.ViewerName));
                            hasObservation = true;
                        }
                        else
                        {
                            line.Add(0, food.ViewerName);
                        }
                        line.Add(1, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity, 2));
                        line.Add(2, ConvertUtil.ToString(SupplementFormulationn.CalcDryMatterValue(Food, i), 2));
                        line.Add(3, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity, 3));
                        line.Add(4, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity, 3));
                        // Share of this food in the mix's total dry-matter kilograms, as a
                        // percentage. For example, 30 kg out of a 150 kg sum gives 20.000.
                        line.Add(5, ConvertUtil.ToString((food.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter].Quantity / SupplementFormulationn.SumMixKgDryMatter()) * 100, 3));
                        line.Add(6, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity, 3));

                        // Cost is taken once, so the summed footer total matches the per-row
                        // values shown.
                        var value = SupplementFormulationn.CalcMixKgCost(Food, i);
                        sumCost += value;
                        line.Add(7, ConvertUtil.ToString(value, 2));

                        // Using Info.Count as the key numbers the kept rows 0, 1, 2… without gaps,
                        // whatever foods were skipped.
                        Info.Add(Info.Count, line);
                    }
                }
            }

            AddInfo(Document.LastSection.LastTable, Info, alignment);

            //imprime rodapé da tabela.
            headers = new List<string>();
            headers.Add(Resources.Languages.StringsWords.Suplement);
            // The footer reuses the title column layout: a label, then totals aligned under each
            // column.
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(SupplementFormulationn.SumNaturalMatterValue(), 2)));
            // Dry-matter cost derived from the natural-matter total and the dry-matter percentage.
            // For example, 500 × 100 / 80 gives 625.00.
            headers.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(SupplementFormulationn.SumNaturalMatterValue() * 100 / SupplementFormulationn.SumDryMatter(), 2)));
            headers.Add(string.Format("{0} {1}", ConvertUtil.ToString(SupplementFormulationn.SumDryMatter(), 3), Resources.Languages.StringsWords.Porcent));
            // Both inclusion columns always total 100 % by construction, so their footers are
            // fixed rather than summed.
            headers.Add(string.Format("{0} {1}", ConvertUtil.ToString(100, 3), Resources.Languages.StringsWords.Porcent));
            headers.Add(string.Format("{0} {1}", ConvertUtil.ToString(100, 3), Resources.Languages.StringsWords.Porcent));
            headers.Add(ConvertUtil.ToString(SupplementFormulationn.MixTotal));
            // Footer cost is the sum of the rounded-before-display values added in the loop, not a
            // separate formulation total.
            headers.Add(ConvertUtil.ToString(sumCost, 2));
            CreateTableFooter(headers);

            if (hasObservation)
            {
                // The resource text is concatenated into the format string. The demonstrative and
                // the product name fill {0} and {1}, and User.FullName is supplied as {2} for any
                // placeholder the resource contains.
                CreateObservation(string.Format("{0} {1} {2}", Resources.Languages.StringsWords.FormulationObservation, Resources.Languages.StringsWords.TheM, Resources.Languages.StringsWords.Suplement.ToLower()),
                    string.Format("*{0} {1} " + Resources.Languages.StringsWords.SubtitleFormulationObservation, Resources.Languages.StringsWords.ThisM, Resources.Languages.StringsWords.Suplement.ToLower(), User.FullName),
                    RowHightValue);
            }
        }

        /// <summary>
        /// Summary nutrient grid: restrictions always, plus reported nutrients with a positive
        /// result, laid out across up to four rows of label/value pairs.
        /// </summary>
        private void CreateNutrientData()
        {
            CreateSubtitle(string.Format("{0} ({1})", Resources.Languages.StringsWords.LevelsNutritions, Resources.Languages.StringsWords.Resumen));

            Table table = Document.LastSection.AddTable();

            // The second OrderBy becomes the primary sort. Because LINQ ordering is stable, the
            // result is restrictions first, each group still in ViewerOrder.
            var nutrients = Nutrient.Values.Where(n => n.IsRestriction || (n.IsReport && n.Result > 0)).OrderBy(n => n.ViewerOrder).OrderByDescending(n => n.IsRestriction).ToList();

            AddColumn(table, 8, 0.75);

            IDictionary<int, IDictionary<string, string>> Info = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> line = null;

            line = new Dictionary<string, string>();
            // Fills rows of ceil(n / 4) nutrients each. For example, 10 nutrients give 3 per row,
            // so rows hold 3, 3, 3 and 1.
            foreach (var nutrient in nutrients)
            {
                // Keys are nutrient names, so two nutrients with the same Name would make Add
                // throw.
                line.Add(nutrient.Name, string.Format("{0}", ConvertUtil.ToString(nutrient.Result, 3)));
                if (line.Count == Math.Ceiling((double)nutrients.Count / 4))
                {
                    Info.Add(Info.Count, line);
                    line = new Dictionary<string, string>();
                }
            }
            // Flushes the last partial row. With no nutrients the loop never runs and the table
            // gets no rows.
            if (line.Count > 0)
            {
                Info.Add(Info.Count, line);
            }

            AddInfo(table, Info);
        }

        /// <summary>
        /// Same grid as CreateNutrientData, but over every nutrient with no result filter, so zero
        /// results are printed too.
        /// </summary>
        private void CreateCompleteNutrientData()
        {
            CreateSubtitle(string.Format("{0} ({1})", Resources.Languages.StringsWords.LevelsNutritions, Resources.Languages.StringsWords.Complete));

            Table table = Document.LastSection.AddTable();

            // Stable sorting again puts restrictions first, ordered by ViewerOrder within each
            // group.
            var nutrients = Nutrient.Values.OrderBy(n => n.ViewerOrder).OrderByDescending(n => n.IsRestriction).ToList();

            AddColumn(table, 8, 0.75);

            IDictionary<int, IDictionary<string, string>> Info = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> line = null;

            line = new Dictionary<string, string>();
            foreach (var nutrient in nutrients)
            {
                line.Add(nutrient.Name, string.Format("{0}", ConvertUtil.ToString(nutrient.Result, 3)));
                if (line.Count == Math.Ceiling((double)nutrients.Count / 4))
                {
                    Info.Add(Info.Count, line);
                    line = new Dictionary<string, string>();
                }
            }
            if (line.Count > 0)
            {
                Info.Add(Info.Count, line);
            }

            AddInfo(table, Info);
        }

        /// <summary>
        /// Purchase estimate table. Per ingredient it shows the cost per ton, the natural-matter
        /// consumption per animal per day, the daily cost, the total consumption and the total
        /// cost, with summed footers.
        /// </summary>
        private void EstimatedPurchaseInput()
        {
            CreateSubtitle(Resources.Languages.StringsWords.Estimate);

            IDictionary<int, IDictionary<int, string>> Info = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> line = null;
            IDictionary<int, ParagraphAlignment> alignment = new Dictionary<int, ParagraphAlignment>();

            ICollection<string> headerEstimated = new List<string>();
            headerEstimated.Add(Resources.Languages.StringsWords.Ingredients);
            headerEstimated.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTon));
            headerEstimated.Add(string.Format("{0}", Resources.Languages.StringsWords.CMNBoiDay));
            headerEstimated.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisBoiDay));
            headerEstimated.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.TotalConsumption, Resources.Languages.StringsWords.Ton));
            headerEstimated.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.TotalCost, Resources.Languages.StringsWords.Reais));

            alignment.Add(0, ParagraphAlignment.Left);
            alignment.Add(1, ParagraphAlignment.Center);
            alignment.Add(2, ParagraphAlignment.Center);
            alignment.Add(3, ParagraphAlignment.Center);
            alignment.Add(4, ParagraphAlignment.Center);
            alignment.Add(5, ParagraphAlignment.Center);

            double sumConsumo = 0;
            double sumPerDay = 0;
            double sumTotal = 0;
            double sumCost = 0;
            // Rows are collected before the title is created. Info is independent of the table, so
            // it only has to exist before AddInfo.
            for (int i = 0; i < Food.Count; i++)
            {
                var food = Food.ElementAt(i);

                if (food.IsSelected)
                {
                    if (food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity > 0)
                    {
                        // All four figures come from the formulation's Calc* methods for position
                        // i and are summed for the footer as they are computed.
                        var consumption = SupplementFormulationn.CalcNaturalMatterConsumption(Food, i);
                        var perDay = SupplementFormulationn.CalcOxPerDay(Food, i);
                        var total = SupplementFormulationn.CalcConsumptionTotal(Food, i);
                        var cost = SupplementFormulationn.CalcEstimatedPurchaseCostTotal(Food, i);

                        sumConsumo += consumption;
                        sumPerDay += perDay;
                        sumTotal += total;
                        sumCost += cost;

                        line = new Dictionary<int, string>();
                        line.Add(0, food.ViewerName);
                        line.Add(1, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity, 2));
                        line.Add(2, ConvertUtil.ToString(consumption, 3));
                        line.Add(3, ConvertUtil.ToString(perDay, 2));
                        line.Add(4, ConvertUtil.ToString(total, 3));
                        line.Add(5, ConvertUtil.ToString(cost, 2));

                        Info.Add(Info.Count, line);
                    }
                }
            }

            // Creates the table that LastTable refers to. Six widths summing to 1.00 match the six
            // headers.
            CreateTableTitle(headerEstimated, 0.30, 0.14, 0.14, 0.14, 0.14, 0.14);
            AddInfo(Document.LastSection.LastTable, Info, alignment);

            //imprime rodapé da tabela.
            headerEstimated = new List<string>();
            // The per-ton cost column gets a dash instead of a sum, and the label column stays
            // blank.
            headerEstimated.Add(string.Empty);
            headerEstimated.Add("-");
            headerEstimated.Add(ConvertUtil.ToString(sumConsumo, 3));
            headerEstimated.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(sumPerDay, 2)));
            headerEstimated.Add(ConvertUtil.ToString(sumTotal, 3));
            headerEstimated.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(sumCost, 2)));
            CreateTableFooter(headerEstimated);
        }

        /// <summary>
        /// Mixer table: ingredient rows grouped by mixer, two blank separator rows, transfer rows
        /// between mixers, and a footer with the inclusion total and each mixer's adjust text.
        /// </summary>
        private void CreateMixer()
        {
            CreateSubtitle(Resources.Languages.StringsWords.Mixers);

            var table = Document.LastSection.AddTable();

            // Stable sorting: the later OrderBy groups by mixer order, with unassigned foods given
            // 4 so they come last, and names stay alphabetical within each group.
            ICollection<Food> mixerFood = Food.Where(f => f.IsSelected && f.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity > 0).OrderBy(f => f.ViewerName).OrderBy(f => f.Mixer != null ? f.Mixer.Order : 4).ToList(); ;

            ICollection<string> header = new List<string>();
            header.Add(Resources.Languages.StringsWords.Ingredients);
            header.Add(Resources.Languages.StringsWords.Mixer);
            header.Add(Resources.Languages.StringsWords.IncludMN);
            // Mixer columns 1 to 3 are always reserved; a missing mixer leaves an empty header, so
            // the table keeps six columns.
            for (int i = 1; i < 4; i++)
            {
                if (SupplementFormulationn.Mixer.ContainsKey(i))
                {
                    header.Add(string.Format("{0} {1} (Capac. {2} {3})", Resources.Languages.StringsWords.Mixer, i, SupplementFormulationn.Mixer[i].MixerAttribute[MixerAttributeTypeEnum.Capacity].QuantityText, Resources.Languages.StringsWords.KG));
                }
                else
                {
                    header.Add(string.Empty);
                }
            }
            // Six widths for six headers: three fixed columns plus three mixer columns.
            CreateTableTitle(header, 0.30, 0.14, 0.14, 0.14, 0.14, 0.14);

            IDictionary<int, ParagraphAlignment> alignment = new Dictionary<int, ParagraphAlignment>();
            alignment.Add(0, ParagraphAlignment.Left);
            alignment.Add(1, ParagraphAlignment.Center);
            alignment.Add(2, ParagraphAlignment.Center);
            alignment.Add(3, ParagraphAlignment.Center);
            alignment.Add(4, ParagraphAlignment.Center);
            alignment.Add(5, ParagraphAlignment.Center);

            IDictionary<int, IDictionary<int, string>> Info = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> line = null;
            for (int i = 0; i < mixerFood.Count; i++)
            {
                var food = mixerFood.ElementAt(i);

                if (food.IsSelected)
                {
                    if (food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity > 0)
                    {
                        line = new Dictionary<int, string>();
                        line.Add(0, food.ViewerName);
                        // An ingredient without a mixer assigned shows a dash in the mixer column
                        // and no quantity in the mixer columns.
                        line.Add(1, food.Mixer != null ? food.Mixer.Order.ToString() : "-");
                        line.Add(2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity, 3));
                        if (food.Mixer != null && food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixerAdjust) && food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity > 0)
                        {
                            // Mixer order n maps to column n + 2, so mixers 1, 2 and 3 land in
                            // columns 3, 4 and 5. A positive MixerAdjust takes precedence over
                            // MixerMN.
                            line.Add(food.Mixer.Order + 2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity, 3));
                        }
                        else if (food.Mixer != null)
                        {
                            // With no positive adjust value, the plain natural-matter mixer
                            // quantity is shown.
                            line.Add(food.Mixer.Order + 2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity, 3));
                        }

                        Info.Add(Info.Count, line);
                    }
                }
            }

            //imprime a tabela de transferencia de triturador
            for (int i = 0; i < 2; i++)
            {
                // Two rows of six empty cells separate the ingredient rows from the transfer rows
                // in the same table.
                line = new Dictionary<int, string>();
                for (int j = 0; j < header.Count; j++)
                {
                    line.Add(j, String.Empty);
                }
                Info.Add(Info.Count, line);
            }
            // Transfer entries come from the parser in the order it returns them. Their position
            // decides which mixer column receives the quantity.
            var listMixerDto = MixerTransferDTOParser.Parse(SupplementFormulationn);
            for (int i = 0; i < listMixerDto.Count; i++)
            {
                MixerTransferDTO element = listMixerDto.ElementAt(i);

                line = new Dictionary<int, string>();
                // Label reads "<from> <at> <to>". Columns 1 to 3 are dashes because transfers have
                // no ingredient data.
                line.Add(0, string.Format("{0} {1} {2}", element.NameFrom, Resources.Languages.StringsWords.At, element.NameTo));
                line.Add(1, "-");
                line.Add(2, "-");
                line.Add(3, "-");

                // The first transfer's quantity goes under mixer 2 (column 4) and the second under
                // mixer 3 (column 5). Any further transfer gets only columns 0 to 3.
                if (i == 0)
                {
                    line.Add(4, ConvertUtil.ToString(element.MixerFrom.MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity, 3));
                    line.Add(5, "-");
                }
                else if (i == 1)
                {
                    line.Add(4, "-");
                    line.Add(5, ConvertUtil.ToString(element.MixerFrom.MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity, 3));
                }
                Info.Add(Info.Count, line);
            }

            // Ingredient, separator and transfer rows are all added in one AddInfo call with the
            // same column alignments.
            AddInfo(Document.LastSection.LastTable, Info, alignment);

            ICollection<string> headerMixer = new List<string>();
            headerMixer.Add(string.Empty);
            headerMixer.Add(string.Empty);
            // Footer under the inclusion column: the formulation's summed supplement percentage.
            headerMixer.Add(string.Format("{0} {1}", ConvertUtil.ToString(SupplementFormulationn.SumSupplementPercent(), 3), Resources.Languages.StringsWords.Porcent));

            for (int i = 1; i < 4; i++)
            {
                if (SupplementFormulationn.Mixer.ContainsKey(i))
                {
                    // Each present mixer shows its MixerAdjust attribute text; missing mixers
                    // leave the cell empty, matching the header.
                    headerMixer.Add(SupplementFormulationn.Mixer[i].MixerAttribute[MixerAttributeTypeEnum.MixerAdjust].QuantityText);
                }
                else
                {
                    headerMixer.Add(string.Empty);
                }
            }
            CreateTableFooter(headerMixer);
        }

        /// <summary>
        /// Adds up to two chart images, natural matter then nutrient, each in a one-cell boxed
        /// table. Each sits in a do/while that reruns it while ChangedPage returns true.
        /// </summary>
        private void CreateChart()
        {
            SupplementFormulationnChartDTO supplementFormulationnChartDTO = new SupplementFormulationnChartDTO(SupplementFormulationn, Nutrient, User);
            // One chart DTO at 750 × 450 renders both charts.
            supplementFormulationnChartDTO.SetLayout(750, 450);

            Table table = null;
            // Subtitle flag and ChangedPage argument: 2 until the first chart section is placed,
            // then 1. Only the first included chart gets the charts subtitle.
            var contador = 2;

            if (PutSectionInReport(ReportSectionTypeEnum.Natural_Matter_Chart))
            {
                do
                {
                    if (contador == 2)
                    {
                        CreateSubtitle(Resources.Languages.StringsWords.Grafics.ToUpper());
                    }
                    table = Document.LastSection.AddTable();
                    AddColumn(table, 1);

                    Row row = table.AddRow();
                    // CreateChart returns a file path that ImageSource.FromFile loads into the
                    // single cell of this one-column table.
                    row[0].AddImage(ImageSource.FromFile(supplementFormulationnChartDTO.CreateChart(ChartEnum.NaturalMatterPieChart), 100));

                    // Boxes the whole table, which is one column by one row here.
                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 1);
                } while (ChangedPage(contador));
                // After the natural matter chart, the nutrient chart gets no subtitle and passes 1
                // to ChangedPage.
                contador = 1;
            }

            if (PutSectionInReport(ReportSectionTypeEnum.Nutrient_Chart))
            {
                do
                {
                    // Reached with 2 only when the natural matter chart was excluded, so the
                    // nutrient chart then carries the subtitle.
                    if (contador == 2)
                    {
                        CreateSubtitle(Resources.Languages.StringsWords.Grafics.ToUpper());
                    }
                    table = Document.LastSection.AddTable();
                    AddColumn(table, 1);

                    Row row = table.AddRow();
                    row[0].AddImage(ImageSource.FromFile(supplementFormulationnChartDTO.CreateChart(ChartEnum.NutrientFoodPercent), 100));

                    table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 1);
                } while (ChangedPage(contador));
                contador = 1;
            }
        }

        /// <summary>
        /// Builds a fresh Document and renderer on each call and then emits sections in a fixed
        /// order. It throws ValidationException if no table section is selected and no chart was
        /// included.
        /// </summary>
        public override Document CreateDocument()
        {
            Document = new Document();
            // The renderer wraps the new document. Both are stored on the base class for use by
            // its page helpers.
            DocumentRenderer = new DocumentRenderer(Document);
            Document.Info.Title = SupplementFormulationn.Name;
            Document.Info.Subject = SupplementFormulationn.Name;
            Document.Info.Author = User.Name;
            // CreatePage must precede the builders, which all append to Document.LastSection.
            CreatePage();
            CreateTitle(ReportName);

            if (PutSectionInReport(Domain.Enums.ReportSectionTypeEnum.Info))
            {
                CreateSupplementFormulationn();
            }

            if (PutSectionInReport(Domain.Enums.ReportSectionTypeEnum.Description))
            {
                CreateGeralDescription();
            }

            if (PutSectionInReport(Domain.Enums.ReportSectionTypeEnum.Formulationn))
            {
                // The formulation, mixer and purchase estimate sections each rerun their builder
                // while ChangedPage(3) returns true.
                do
                {
                    CreateSupplementFormulationnData();
                } while (ChangedPage(3));
            }

            if (PutSectionInReport(ReportSectionTypeEnum.Short_Nutrient))
            {
                CreateNutrientData();
            }

            if (PutSectionInReport(ReportSectionTypeEnum.Complete_Nutrient))
            {
                CreateCompleteNutrientData();
            }

            PutSectionInReport(ReportSectionTypeEnum.No_Nutrient);
            
            // The mixer section also requires at least one mixer on the formulation; a null or
            // empty Mixer dictionary skips it.
            if (PutSectionInReport(Domain.Enums.ReportSectionTypeEnum.Mixer) && null != SupplementFormulationn.Mixer && SupplementFormulationn.Mixer.Count > 0)
            {
                do
                {
                    CreateMixer();
                } while (ChangedPage(3));
            }

            if (PutSectionInReport(Domain.Enums.ReportSectionTypeEnum.Input_Purchase_Estimate))
            {
                do
                {
                    EstimatedPurchaseInput();
                } while (ChangedPage(3));
            }

            // Charts are attempted last; CreateChart checks its own section types.
            CreateChart();

            // Empty-report check. PDFContainInfo tests the table section types, and
            // IsPDFContainChart from the base class tests the charts.
            if (!PDFContainInfo() && !IsPDFContainChart())
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotEmptySesion);
            }

            return Document;
        }

        /// <summary>
        /// True when any of eight table-related section types is selected, regardless of whether
        /// that section produced rows.
        /// </summary>
        protected override bool PDFContainInfo()
        {
            if (PutSectionInReport(ReportSectionTypeEnum.Info) || PutSectionInReport(ReportSectionTypeEnum.Description) ||
                    PutSectionInReport(ReportSectionTypeEnum.Economic_Data) || PutSectionInReport(ReportSectionTypeEnum.Input_Purchase_Estimate) ||
                    PutSectionInReport(ReportSectionTypeEnum.Short_Nutrient) || PutSectionInReport(ReportSectionTypeEnum.Complete_Nutrient) ||
                    PutSectionInReport(ReportSectionTypeEnum.Mixer) || PutSectionInReport(ReportSectionTypeEnum.Formulationn))
            {
                return true;
            }

            return false;
        }

        #endregion Metodos
    }
}
