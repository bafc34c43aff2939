/*
 * Builds a MigraDoc document that reports one ration formulation. The constructor runs
 * FormulationnIsOk on the formulation with the nutrient map, stores its inputs, and takes the
 * report time once. CreateDocument then adds the page and title, and afterwards each section in a
 * fixed order, but only when PutSectionInReport allows it. The formulation, mixer and
 * purchase-estimate sections repeat inside a do/while loop for as long as ChangedPage(3) returns
 * true. Charts come last. A ValidationException is thrown when neither text sections nor charts
 * are enabled. All section builders write into the shared Document and read the Food collection,
 * which is not assigned in this class.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Models = TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.DTO
{
    public class RationFormulationnPDFReportDTO : BasePDFReportDTO
    {
        public RationFormulationnPDFReportDTO(Models.RationFormulationn rationFormulationn, IDictionary<string, Models.Nutrient> nutrient, Models.User user)
        {
            // A Ração já chegar formatada ("IsOk")
            RationFormulationn = rationFormulationn;
            // FormulationnIsOk runs here on the given nutrient map, before any property of this
            // object is set, so every later section reads the formulation in its checked state.
            RationFormulationn.FormulationnIsOk(nutrient, FormulationnEnum.Ration);

            User = user;
            Nutrient = nutrient;
            // The time is taken once, at construction, so the "Date" line shows when the report
            // object was created, not when CreateDocument runs.
            DateTime = DateTime.Now;
            FormulationnStatusTypeEnum = RationFormulationn.FormulationnStatusType;

            ReportName = string.Format("{0} {1} {2}", Resources.Languages.StringsWords.Report, Resources.Languages.StringsWords.Of, Resources.Languages.StringsWords.Ration);

            // This runs last in the constructor, after RationFormulationn, User and Nutrient have
            // all been assigned.
            base.GetFoodReport(RationFormulationn);
        }

        #region FIELD

        /// <summary>
        /// Row height in points. The description rows use it, and it is also passed to
        /// CreateObservation for the footnote below the formulation table.
        /// </summary>
        private const int RowHightValue = 11;
     
        /// <summary>
        /// Nutrient values keyed by string. Both nutrient tables read only the Values, and the
        /// chart builder receives the whole map.
        /// </summary>
        public IDictionary<string, Models.Nutrient> Nutrient
        {
            get;
            set;
        }

        public Models.RationFormulationn RationFormulationn
        {
            get;
            set;
        }

        public Models.User User
        {
            get;
            set;
        }

        #endregion

        #region METHOD

        /// <summary>
        /// A new Document and DocumentRenderer are created on every call, so calling this again
        /// starts an empty report instead of adding to the previous one.
        /// </summary>
        public override Document CreateDocument()
        {
            this.Document = new Document();

            this.DocumentRenderer = new DocumentRenderer(this.Document);

            this.Document.Info.Title = RationFormulationn.Name;
            this.Document.Info.Subject = RationFormulationn.Name;
            // User must be non-null here, and again in the info table and the footnote, which read
            // User.FullName.
            this.Document.Info.Author = this.User.Name;

            this.CreatePage();

            this.CreateTitle(ReportName);

            if (PutSectionInReport(ReportSectionTypeEnum.Info))
                this.CreateRationFormulationn();

            if (PutSectionInReport(ReportSectionTypeEnum.Description))
                this.CreateGeralDescription();

            if (PutSectionInReport(ReportSectionTypeEnum.Formulationn))
            {
                // The builder creates its own locals on each pass, so rebuilding the section while
                // ChangedPage(3) is true adds no row or total twice.
                do
                {
                    this.CreateRationFormulationnData();

                } while (this.ChangedPage(3));
            }

            if (PutSectionInReport(ReportSectionTypeEnum.Short_Nutrient))
                this.CreateNutrientData();

            if (PutSectionInReport(ReportSectionTypeEnum.Complete_Nutrient))
                this.CreateCompleteNutrientData();

            PutSectionInReport(ReportSectionTypeEnum.No_Nutrient);

            // The Mixer check is done after PutSectionInReport. A null or empty mixer map skips
            // the section even when it is enabled, and CreateMixer then never indexes a missing
            // map.
            if (PutSectionInReport(ReportSectionTypeEnum.Mixer) && RationFormulationn.Mixer != null && RationFormulationn.Mixer.Count > 0)
            {
                do
                {
                    this.CreateMixer();

                } while (this.ChangedPage(3));
            }

            if (PutSectionInReport(ReportSectionTypeEnum.Input_Purchase_Estimate))
            {
                do
                {
                    this.EstimatedPurchaseInput();

                } while (this.ChangedPage(3));
            }

            // CreateChart has no section check of its own at this level; each chart inside it is
            // gated separately by its own section type.
            this.CreateChart();

            // Alerta que não há nada para ser exibido no PDF caso não tenha nada para ser exibido
            if (!PDFContainInfo() && !IsPDFContainChart())
                throw new ValidationException(Resources.Languages.StringsWords.ValidSection);

            return Document;
        }

        private void CreateRationFormulationn()
        {
            // Farm, Farm.Customer and Farm.Address are dereferenced below, so each must be
            // non-null or this section throws a NullReferenceException.
            this.CreateSubtitle(Resources.Languages.StringsWords.InitInformations.ToUpper());           

            Table infoTable = this.Document.LastSection.AddTable();
            AddColumn(infoTable, 6, 0.35);
            
            // Each entry maps a row index to label→value pairs. Because the inner maps are keyed
            // by label, two equal labels in one row would make Dictionary.Add throw an
            // ArgumentException.
            IDictionary<int, IDictionary<string, string>> mapLine = new Dictionary<int, IDictionary<string, string>>();            

            // Linha 1
            IDictionary<string, string> mapColumn = null;
            mapColumn = new Dictionary<string, string>();
            mapColumn.Add(Resources.Languages.StringsWords.Owner_, this.RationFormulationn.Farm.Customer.Name);
            mapColumn.Add(Resources.Languages.StringsWords.Farm, this.RationFormulationn.Farm.Name);

            mapLine.Add(0, mapColumn);

            // Linha 2
            mapColumn = new Dictionary<string, string>();
            mapColumn.Add(Resources.Languages.StringsWords.FormulatedBy_, this.User.FullName);
            mapColumn.Add(Resources.Languages.StringsWords.Date_, this.DateTime.ToString("dd/MM/yyyy"));

            mapLine.Add(1, mapColumn);
            
            // Linha 3
            mapColumn = new Dictionary<string, string>();
            mapColumn.Add(Resources.Languages.StringsWords.Municipality_, this.RationFormulationn.Farm.Address.City);
            // The label is recased to first letter upper and the rest lower, so a resource like
            // "STATE:" prints as "State:". The resource string must not be empty, because index 0
            // is read.
            mapColumn.Add(Resources.Languages.StringsWords.StateTwoPoints[0].ToString().ToUpper() + Resources.Languages.StringsWords.StateTwoPoints.Substring(1).ToLower(), this.RationFormulationn.Farm.Address.State);

            mapLine.Add(2, mapColumn);
         
            AddInfo(infoTable, mapLine);
        }   

        private void CreateGeralDescription()
        {
            CreateSubtitle(string.Format("{0} {1}", Resources.Languages.StringsWords.Description.ToUpper(), Resources.Languages.StringsWords.General.ToUpper()));
 
            Table infoTable = this.Document.LastSection.AddTable();
            // Five relative column widths that sum to 1.0: label, value, label, value, and a wide
            // observations column.
            base.AddColumn(infoTable, new double[] { 0.15, 0.15, 0.13, 0.07, 0.5 });            

            // Alinhamento das colunas
            IDictionary<int, ParagraphAlignment> mapInfoAlignment = new Dictionary<int, ParagraphAlignment>();
            mapInfoAlignment.Add(0, ParagraphAlignment.Right);
            mapInfoAlignment.Add(1, ParagraphAlignment.Left);
            mapInfoAlignment.Add(2, ParagraphAlignment.Right);
            mapInfoAlignment.Add(3, ParagraphAlignment.Left);
            mapInfoAlignment.Add(4, ParagraphAlignment.Center);

            IDictionary<int, IDictionary<int, string>> mapLine = new Dictionary<int, IDictionary<int, string>>();
            // Fixes every one of the five rows at RowHightValue (11 pt), so the merged
            // observations cell gets a predictable height of four rows.
            IDictionary<int, Unit> mapHeigth = new Dictionary<int, Unit>();

            // Linha 1
            IDictionary<int, string> mapColumn = null;
            mapColumn = new Dictionary<int, string>();
            mapColumn.Add(0, string.Format("{0}:", Resources.Languages.StringsWords.Indication));
            mapColumn.Add(1, this.RationFormulationn.RationCategoryEnum.GetDisplayName());
            mapColumn.Add(2, string.Format("{0} ({1}):", Resources.Languages.StringsWords.InitialWeight, Resources.Languages.StringsWords.KG));
            mapColumn.Add(3, ConvertUtil.ToString(this.RationFormulationn.StartWeight));
            mapColumn.Add(4, Resources.Languages.StringsWords.Observations);

            mapLine.Add(0, mapColumn);
            mapHeigth.Add(0, new Unit(RowHightValue, UnitType.Point));

            // Linha 2
            mapColumn = new Dictionary<int, string>();
            mapColumn.Add(0, string.Format("{0} ({1} {2}):", Resources.Languages.StringsWords.Consume, Resources.Languages.StringsWords.Porcent, Resources.Languages.StringsWords.LiveWeight.ToLower()));
            // Consumption is formatted with 3 decimals and followed by the percent word, so for
            // example 2.5 is shown as the number with three decimals and the percent word after
            // it.
            mapColumn.Add(1, string.Format("{0} {1}", ConvertUtil.ToString(this.RationFormulationn.Consumption, 3), Resources.Languages.StringsWords.Porcent));
            mapColumn.Add(2, string.Format("{0} ({1}):", Resources.Languages.StringsWords.FinalWeight, Resources.Languages.StringsWords.KG));
            mapColumn.Add(3, ConvertUtil.ToString(this.RationFormulationn.EndWeight));
            mapColumn.Add(4, RationFormulationn.Observation);

            mapLine.Add(1, mapColumn);
            mapHeigth.Add(1, new Unit(RowHightValue, UnitType.Point));

            // Linha 3
            mapColumn = new Dictionary<int, string>();
            mapColumn.Add(0, string.Format("{0} ({1}):", Resources.Languages.StringsWords.TotalBatida, Resources.Languages.StringsWords.KG));
            mapColumn.Add(1, ConvertUtil.ToString(this.RationFormulationn.MixTotal));
            mapColumn.Add(2, string.Format("{0}:", Resources.Languages.StringsWords.DaysUse));
            mapColumn.Add(3, ConvertUtil.ToString(this.RationFormulationn.ConfinementDay));

            mapLine.Add(2, mapColumn);
            mapHeigth.Add(2, new Unit(RowHightValue, UnitType.Point));

            // Linha 4
            mapColumn = new Dictionary<int, string>();
            mapColumn.Add(0, string.Format("{0}:", Resources.Languages.StringsWords.SizeDaSacariaKg));
            mapColumn.Add(1, ConvertUtil.ToString(this.RationFormulationn.BagTotal, 3));
            mapColumn.Add(2, string.Format("{0}:", Resources.Languages.StringsWords.CountAnimals));
            mapColumn.Add(3, ConvertUtil.ToString(this.RationFormulationn.AnimalQuantity));

            mapLine.Add(3, mapColumn);
            mapHeigth.Add(3, new Unit(RowHightValue, UnitType.Point));

            // Linha 5
            mapColumn = new Dictionary<int, string>();
            mapColumn.Add(0, string.Format("{0}:", Resources.Languages.StringsWords.Validate));
            // "MMM" prints the month abbreviation of the current culture, unlike the numeric
            // dd/MM/yyyy used for the report date.
            mapColumn.Add(1, RationFormulationn.ExpirationDate.ToString("dd/MMM/yyyy"));

            mapLine.Add(4, mapColumn);
            mapHeigth.Add(4, new Unit(RowHightValue, UnitType.Point));
            
            // The column alignments put labels on the right and values on the left, so each label
            // sits right next to its value; the observations column is centered.
            AddInfo(infoTable, mapLine, mapInfoAlignment, mapHeigth);           
            
            // Merge Cell - Observações            
            infoTable.Rows[1].Cells[4].MergeDown = 3;
            
            // Border Cell - Observações             
            infoTable.SetEdge(0, 0, 4, 5, Edge.Box, BorderStyle.Single, 1);
            // The first SetEdge draws one box around columns 0–3 across all five rows. This one
            // boxes only the "Observations" header cell in column 4, row 0, and the merged text
            // cell below it is left without a box.
            infoTable.SetEdge(4, 0, 1, 1, Edge.Box, BorderStyle.Single, 1);

            // Coluna "Observações"  
            infoTable.Rows[0][4].Format.Font = GetSubtitleFont();

            // Definir negrito para as labels
            infoTable.Rows[0][2].Format.Font = GetLabelFont();
            // Column 2 holds the second label of each row; column 0 labels are not set bold here.
            infoTable.Rows[1][2].Format.Font = GetLabelFont();
            infoTable.Rows[2][2].Format.Font = GetLabelFont();
            infoTable.Rows[3][2].Format.Font = GetLabelFont();
            infoTable.Rows[4][2].Format.Font = GetLabelFont();
        }        

        /// <summary>
        /// Runs again on every repeat of the loop in CreateDocument, so the subtitle, table title
        /// and rows are rebuilt from scratch each time.
        /// </summary>
        private void CreateRationFormulationnData()
        {
            this.CreateSubtitle(string.Format("{0} {1}", Resources.Languages.StringsWords.Formulation.ToUpper(), Resources.Languages.StringsWords.Ration.ToUpper()));

            // Título da página
            ICollection<string> mapTitleTable = new List<string>();
            mapTitleTable.Add(Resources.Languages.StringsWords.Ingredients);
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTonsMN));
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTonsMS));
            mapTitleTable.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Ms, Resources.Languages.StringsWords.Ingredient));
            mapTitleTable.Add(string.Format("{0}({1})", Resources.Languages.StringsWords.Includ, Resources.Languages.StringsWords.Mn));
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Includ, Resources.Languages.StringsWords.Ms));
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Batida[0].ToString().ToUpper() + Resources.Languages.StringsWords.Batida.Substring(1).ToLower(), Resources.Languages.StringsWords.KG));
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.CostBatida, Resources.Languages.StringsWords.Reais));

            // Eight relative widths that sum to 1.0. They match the eight header strings above one
            // for one, and the row columns 0–7 below.
            CreateTableTitle(mapTitleTable, new double[] { 0.25, 0.11, 0.11, 0.1, 0.1, 0.1, 0.1, 0.13 });
            
            // Alinhamento das colunas
            IDictionary<int, ParagraphAlignment> mapInfoAlignment = new Dictionary<int, ParagraphAlignment>();
            mapInfoAlignment.Add(0, ParagraphAlignment.Left);
            mapInfoAlignment.Add(1, ParagraphAlignment.Center);
            mapInfoAlignment.Add(2, ParagraphAlignment.Center);
            mapInfoAlignment.Add(3, ParagraphAlignment.Center);
            mapInfoAlignment.Add(4, ParagraphAlignment.Center);
            mapInfoAlignment.Add(5, ParagraphAlignment.Center);
            mapInfoAlignment.Add(6, ParagraphAlignment.Center);
            mapInfoAlignment.Add(7, ParagraphAlignment.Center);
            
            // Define se terá ou não nota de rodapé
            bool existOptionalFood = false;

            // Linhas 
            IDictionary<int, IDictionary<int, string>> mapLine = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> mapColumn = null;

            double sumCostTotal = 0;

            // The loop walks the full Food list by index because CalcDryMatterValue and
            // CalcMixKgCost take the list and a position. Passing i of a filtered list would point
            // at the wrong food.
            for (int i = 0; i < this.Food.Count; i++)
            {
                Models.Food food = this.Food.ElementAt(i);
                                
                // Only selected foods with a positive ration share get a row. Every food must have
                // a RationPercent entry in FoodAttribute, because the indexer is read before any
                // check.
                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity > 0)
                {
                    mapColumn = new Dictionary<int, string>();

                    // Coluna do tipo de alimento "Edited_Food"
                    if (food.FoodCategory.FoodCategoryTypeEnum == FoodCategoryTypeEnum.Edited_Food || food.FoodCategory.FoodCategoryTypeEnum == default(FoodCategoryTypeEnum))
                    {
                        mapColumn.Add(0, string.Format("{0}*", food.ViewerName));

                        existOptionalFood = true;
                    }
                    else
                        mapColumn.Add(0, food.ViewerName);

                        
                    mapColumn.Add(1, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity, 2));
                    // Column 2 is a cost in the dry-matter unit of the header, worked out by the
                    // formulation, while column 1 is the stored natural-matter cost.
                    mapColumn.Add(2, ConvertUtil.ToString(this.RationFormulationn.CalcDryMatterValue(this.Food, i), 2));
                    mapColumn.Add(3, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity, 3));
                    mapColumn.Add(4, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity, 3));
                    // This is the food's share of the batch dry matter in percent. For example,
                    // 120 kg out of a total SumMixKgDryMatter of 600 kg gives (120 / 600) * 100 =
                    // 20.
                    mapColumn.Add(5, ConvertUtil.ToString((food.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter].Quantity / this.RationFormulationn.SumMixKgDryMatter()) * 100, 3));
                    mapColumn.Add(6, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity, 3));
                    
                    double costTotal = this.RationFormulationn.CalcMixKgCost(this.Food, i);
                    // Only the included rows add to the footer cost total, so it matches the sum
                    // of column 7 as printed, before rounding.
                    sumCostTotal += costTotal;
                    mapColumn.Add(7, ConvertUtil.ToString(costTotal, 2));

                    mapLine.Add(mapLine.Count, mapColumn);
                }
            }

            // The rows go into the section's last table, which is the one created by
            // CreateTableTitle above, so no other table may be added between these two calls.
            AddInfo(this.Document.LastSection.LastTable, mapLine, mapInfoAlignment);

            // Título do pé da página
            mapTitleTable = new List<string>();
            mapTitleTable.Add(Resources.Languages.StringsWords.Ration);
            mapTitleTable.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(this.RationFormulationn.SumNaturalMatterValue(), 2)));
            // This converts the natural-matter cost to a dry-matter basis. For example, with
            // SumNaturalMatterValue 300 and SumDryMatter 60 (percent), it gives 300 * 100 / 60 =
            // 500.
            mapTitleTable.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString((this.RationFormulationn.SumNaturalMatterValue() * 100) / this.RationFormulationn.SumDryMatter(), 2)));
            mapTitleTable.Add(string.Format("{0} %", ConvertUtil.ToString(this.RationFormulationn.SumDryMatter(), 3)));
            // Both inclusion columns show a fixed 100 % footer. The per-food values are not
            // summed.
            mapTitleTable.Add(string.Format("{0} %", ConvertUtil.ToString(100d, 3)));
            mapTitleTable.Add(string.Format("{0} %", ConvertUtil.ToString(100d, 3)));
            mapTitleTable.Add(ConvertUtil.ToString(this.RationFormulationn.MixTotal));
            mapTitleTable.Add(ConvertUtil.ToString(sumCostTotal, 2));

            this.CreateTableFooter(mapTitleTable);           

            // Detalhe de não ter sido informado o valor de MS do alimento ou do MN
            if (existOptionalFood)
            {
                // The footnote text is built from resource fragments plus User.FullName placed
                // into the SubtitleFormulationObservation format, and RowHightValue gives its
                // height.
                this.CreateObservation(string.Format("{0} {1} {2}", Resources.Languages.StringsWords.FormulationObservation, Resources.Languages.StringsWords.TheF, Resources.Languages.StringsWords.Ration.ToLower()),
                    string.Format("*{0} {1} " + Resources.Languages.StringsWords.SubtitleFormulationObservation, Resources.Languages.StringsWords.ThisF, Resources.Languages.StringsWords.Ration.ToLower(), User.FullName), RowHightValue);
            }
        }

        private void CreateNutrientData()
        {
            CreateSubtitle(string.Format("{0} ({1})", Resources.Languages.StringsWords.LevelsNutritions, Resources.Languages.StringsWords.Resumen));

            Table table = this.Document.LastSection.AddTable();

            // Somente Exibe os Nutrientes que tiverem níveis nutricionais, ordena por ViewerOrder e por IsRestriction (que possuir restrição nos dados da tela vai aparecer acima de qualquer outro pela coluna IsRestriction)
            ICollection<Models.Nutrient> nutrientList = this.Nutrient.Values.Where(n => n.IsRestriction || (n.IsReport && n.Result > 0)).OrderBy(n => n.ViewerOrder).OrderByDescending(n => n.IsRestriction).ToList();

            AddColumn(table, 8, 0.75);

            IDictionary<int, IDictionary<string, string>> mapLineTable = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> mapColumnTable = null;
            
            mapColumnTable = new Dictionary<string, string>();
            // Nutrients are cut into groups of Ceiling(count / 4.0) items. For example, 10
            // nutrients give groups of 3, 3, 3 and 1, which are four entries in mapLineTable. An
            // empty list gives no entries at all.
            foreach (Models.Nutrient nutrient in nutrientList)
            {
                // The nutrient name is the key, so two nutrients with the same Name make
                // Dictionary.Add throw an ArgumentException.
                mapColumnTable.Add(nutrient.Name, string.Format("{0}", ConvertUtil.ToString(nutrient.Result, 3)));

                if (mapColumnTable.Count == Math.Ceiling(nutrientList.Count / 4.0))
                {
                    mapLineTable.Add(mapLineTable.Count, mapColumnTable);
                    mapColumnTable = new Dictionary<string, string>();
                }
            }

            // This adds the last, shorter group left over when the count does not divide evenly,
            // as with the single nutrient in the 10-item example.
            if (mapColumnTable.Count > 0)
                mapLineTable.Add(mapLineTable.Count, mapColumnTable);

            AddInfo(table, mapLineTable);
        }

        private void CreateCompleteNutrientData()
        {
            CreateSubtitle(string.Format("{0} ({1})", Resources.Languages.StringsWords.LevelsNutritions, Resources.Languages.StringsWords.Complete));

            Table table = this.Document.LastSection.AddTable();

            // Exibe todos os Nutrientes, ordenados por ViewerOrder e com os que possuem restrição acima dos demais
            ICollection<Models.Nutrient> nutrientList = this.Nutrient.Values.OrderBy(n => n.ViewerOrder).OrderByDescending(n => n.IsRestriction).ToList();

            AddColumn(table, 8, 0.75);

            IDictionary<int, IDictionary<string, string>> mapLineTable = new Dictionary<int, IDictionary<string, string>>();
            IDictionary<string, string> mapColumnTable = new Dictionary<string, string>();

            foreach (Models.Nutrient nutrient in nutrientList)
            {
                mapColumnTable.Add(nutrient.Name, string.Format("{0}", ConvertUtil.ToString(nutrient.Result, 3)));

                // The grouping works as in CreateNutrientData. For example, 17 nutrients give
                // groups of 5, 5, 5 and 2.
                if (mapColumnTable.Count == Math.Ceiling(nutrientList.Count / 4.0))
                {
                    mapLineTable.Add(mapLineTable.Count, mapColumnTable);
                    mapColumnTable = new Dictionary<string, string>();
                }
            }

            if (mapColumnTable.Count > 0)
                mapLineTable.Add(mapLineTable.Count, mapColumnTable);

            AddInfo(table, mapLineTable);
        }

        /// <summary>
        /// Estimativa de insumos consumidos no período de confinamento informado
        /// </summary>
        private void EstimatedPurchaseInput()
        {
            CreateSubtitle(Resources.Languages.StringsWords.Estimate);

            IDictionary<int, IDictionary<int, string>> mapLine = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> mapColumn = null;
            IDictionary<int, ParagraphAlignment> mapAlignment = new Dictionary<int, ParagraphAlignment>();
            
            // Títulos das colunas
            ICollection<string> mapTitleTable = new List<string>();
            mapTitleTable.Add(Resources.Languages.StringsWords.Ingredients);
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.ReaisTon));
            mapTitleTable.Add(Resources.Languages.StringsWords.CMNBoiDay);
            mapTitleTable.Add(string.Format("{0} ({1} {2})", Resources.Languages.StringsWords.Cost, Resources.Languages.StringsWords.Reais, Resources.Languages.StringsWords.DayBoi));
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.TotalConsumption, Resources.Languages.StringsWords.Ton));
            mapTitleTable.Add(string.Format("{0} ({1})", Resources.Languages.StringsWords.TotalCost, Resources.Languages.StringsWords.Reais));

            mapAlignment.Add(0, ParagraphAlignment.Left);
            mapAlignment.Add(1, ParagraphAlignment.Center);
            mapAlignment.Add(2, ParagraphAlignment.Center);
            mapAlignment.Add(3, ParagraphAlignment.Center);
            mapAlignment.Add(4, ParagraphAlignment.Center);
            mapAlignment.Add(5, ParagraphAlignment.Center);

            // Four running totals for the footer, summed only over the included foods.
            double naturalMatterConsumption = 0, ofPerDay = 0, consumptionTotal = 0, estimatedPurchaseCostTotal = 0;

            for (int i = 0; i < Food.Count; i++)
            {
                Models.Food food = Food.ElementAt(i);

                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity > 0)
                {
                    // Each per-food value comes from the formulation, using the full Food list and
                    // the index i, so i must stay an index into Food and not into a filtered list.
                    double naturalMatterConsumptionTemp = this.RationFormulationn.CalcNaturalMatterConsumption(Food, i);
                    double ofPerDayTemp = this.RationFormulationn.CalcOxPerDay(Food, i);
                    double consumptionTotalTemp = this.RationFormulationn.CalcConsumptionTotal(Food, i);
                    double estimatedPurchaseCostTotalTemp = this.RationFormulationn.CalcEstimatedPurchaseCostTotal(Food, i);

                    naturalMatterConsumption += naturalMatterConsumptionTemp;
                    ofPerDay += ofPerDayTemp;
                    consumptionTotal += consumptionTotalTemp;
                    estimatedPurchaseCostTotal += estimatedPurchaseCostTotalTemp;

                    mapColumn = new Dictionary<int, string>();
                    mapColumn.Add(0, food.ViewerName);
                    mapColumn.Add(1, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity, 2));
                    mapColumn.Add(2, ConvertUtil.ToString(naturalMatterConsumptionTemp, 3));
                    mapColumn.Add(3, ConvertUtil.ToString(ofPerDayTemp, 2));
                    mapColumn.Add(4, ConvertUtil.ToString(consumptionTotalTemp, 3));
                    mapColumn.Add(5, ConvertUtil.ToString(estimatedPurchaseCostTotalTemp, 2));

                    mapLine.Add(mapLine.Count, mapColumn);
                }
            }

            // Here the rows are built before the table title is created. AddInfo on the next line
            // writes into the last table, which is the one this call leaves at the end of the
            // section.
            CreateTableTitle(mapTitleTable, new double[] { 0.3, 0.14, 0.14, 0.14, 0.14, 0.14 });
            AddInfo(Document.LastSection.LastTable, mapLine, mapAlignment);
            
            mapTitleTable = new List<string>();
            mapTitleTable.Add("");
            // The cost-per-ton column is not summed, so its footer shows "-".
            mapTitleTable.Add("-");
            mapTitleTable.Add(ConvertUtil.ToString(naturalMatterConsumption, 3));
            mapTitleTable.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(ofPerDay, 2)));
            mapTitleTable.Add(ConvertUtil.ToString(consumptionTotal, 3));
            mapTitleTable.Add(string.Format("{0} {1}", Resources.Languages.StringsWords.Reais, ConvertUtil.ToString(estimatedPurchaseCostTotal, 2)));

            CreateTableFooter(mapTitleTable);
        }

        private void CreateMixer()
        {
            CreateSubtitle(Resources.Languages.StringsWords.Mixers);

            Table tableMixer = this.Document.LastSection.AddTable();
            
            // LINQ OrderBy is stable, so foods are ordered by mixer Order first and by name within
            // each mixer. Foods without a mixer sort with key 4, after mixers 1–3.
            ICollection<Models.Food> foodWhereList = this.Food.Where(f => f.IsSelected && f.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity > 0).OrderBy(f => f.ViewerName).OrderBy(f => f.Mixer != null ? f.Mixer.Order : 4).ToList();

            // Títulos das colunas
            ICollection<string> mapTitleTable = new List<string>();
            mapTitleTable.Add(Resources.Languages.StringsWords.Ingredients);
            mapTitleTable.Add(Resources.Languages.StringsWords.Mixer);
            mapTitleTable.Add(Resources.Languages.StringsWords.IncludMN);
            // One header column for each of mixer keys 1 to 3. A key missing from the map still
            // gets an empty header, so the table always has six columns.
            for (int nM = 1; nM < 4; nM++ )
            {
                if(RationFormulationn.Mixer.ContainsKey(nM))
                    mapTitleTable.Add(string.Format("{0} {1} (Capac. {2} {3})", Resources.Languages.StringsWords.Mixer, nM, RationFormulationn.Mixer[nM].MixerAttribute[MixerAttributeTypeEnum.Capacity].QuantityText, Resources.Languages.StringsWords.KG));
                else
                    mapTitleTable.Add(string.Empty);
            }

            // Six relative widths: ingredient, mixer number, inclusion, and mixers 1–3.
            CreateTableTitle(mapTitleTable, new double[] { 0.3, 0.14, 0.14, 0.14, 0.14, 0.14 });

            // Alinhamento das colunas
            IDictionary<int, ParagraphAlignment> mapInfoAlignment = new Dictionary<int, ParagraphAlignment>();
            mapInfoAlignment.Add(0, ParagraphAlignment.Left);
            mapInfoAlignment.Add(1, ParagraphAlignment.Center);
            mapInfoAlignment.Add(2, ParagraphAlignment.Center);
            mapInfoAlignment.Add(3, ParagraphAlignment.Center);
            mapInfoAlignment.Add(4, ParagraphAlignment.Center);
            mapInfoAlignment.Add(5, ParagraphAlignment.Center);
            
            // Linhas 
            IDictionary<int, IDictionary<int, string>> mapLine = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, string> mapColumn = null;

            for (int i = 0; i < foodWhereList.Count; i++)
            {
                Models.Food food = foodWhereList.ElementAt(i);

                // Every food in foodWhereList already passed this same test in the Where above.
                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity > 0)
                {
                    mapColumn = new Dictionary<int, string>();

                    // Coluna 1 - Nome do alimento
                    mapColumn.Add(0, food.ViewerName);

                    // Coluna 2 - Misturador do alimento
                    mapColumn.Add(1, food.Mixer != null ? food.Mixer.Order.ToString() : "-");

                    // Coluna 3 - Porcentagem da ração do alimento
                    mapColumn.Add(2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity, 3));

                    // Coluna 4 - Porcentagem da ração do alimento no valor do misturador, se não, a quantidade MN do misturador
                    if (food.Mixer != null && food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixerAdjust) && food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity > 0)
                        mapColumn.Add(food.Mixer.Order + 2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity, 3));
                    else if (food.Mixer != null)
                        mapColumn.Add(food.Mixer.Order + 2, ConvertUtil.ToString(food.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity, 3));
                    
                    mapLine.Add(mapLine.Count, mapColumn);
                }
            }

            // Linha Vazia
            for (int j = 0; j < 2; j++)
            {
                mapColumn = new Dictionary<int, string>();
                for (int i = 0; i < mapTitleTable.Count; i++)
                    mapColumn.Add(i, string.Empty);
                mapLine.Add(mapLine.Count, mapColumn);
            }

            // Verifica se hover transferências de Alimentos entre os misturadores
            ICollection<MixerTransferDTO> mixerTransferDTO = Parsers.MixerTransferDTOParser.Parse(RationFormulationn);
            
            // Each transfer row names the source and target mixers. The first transfer shows
            // QuantityInNextMixer in column 4 and the second in column 5. Any later transfer fills
            // only columns 0–3.
            for (int i = 0; i < mixerTransferDTO.Count; i++)
            {
                MixerTransferDTO mixerTransferDTOLocal = mixerTransferDTO.ElementAt(i);

                mapColumn = new Dictionary<int, string>();
                mapColumn.Add(0, string.Format("{0} {1} {2}", mixerTransferDTOLocal.NameFrom, Resources.Languages.StringsWords.At, mixerTransferDTOLocal.NameTo));
                mapColumn.Add(1, "-");
                mapColumn.Add(2, "-");
                mapColumn.Add(3, "-");
                if (i == 0)
                {
                    mapColumn.Add(4, ConvertUtil.ToString(mixerTransferDTOLocal.MixerFrom.MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity, 3));
                    mapColumn.Add(5, "-");
                }
                else if (i == 1)
                {
                    mapColumn.Add(4, "-");
                    mapColumn.Add(5, ConvertUtil.ToString(mixerTransferDTOLocal.MixerFrom.MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity, 3));
                }
                mapLine.Add(mapLine.Count, mapColumn);
            }

            AddInfo(Document.LastSection.LastTable, mapLine, mapInfoAlignment);

            // Footer
            mapTitleTable = new List<string>();
            mapTitleTable.Add(string.Empty);
            mapTitleTable.Add(string.Empty);
            // The inclusion footer is the formulation's SumRationPercent. Each mixer column shows
            // that mixer's MixerAdjust text, or stays empty when the mixer key is missing.
            mapTitleTable.Add(string.Format("{0} %", ConvertUtil.ToString(RationFormulationn.SumRationPercent(), 3)));
            for (int nM = 1; nM < 4; nM++)
            {
                if (RationFormulationn.Mixer.ContainsKey(nM))
                    mapTitleTable.Add(RationFormulationn.Mixer[nM].MixerAttribute[MixerAttributeTypeEnum.MixerAdjust].QuantityText);
                else
                    mapTitleTable.Add(string.Empty);
            }

            CreateTableFooter(mapTitleTable);
        }
        
        private void CreateChart()
        {
            RationFormulationnChartDTO rationFormulationnChartDTO = new RationFormulationnChartDTO(RationFormulationn, Nutrient, User);
            // The chart object is sized once to 750 by 450 and reused for both charts.
            rationFormulationnChartDTO.SetLayout(750, 450);

            Table tableChart = null;            

            // Porcentagem Alimentos
            int alredWriteTitle = 2;
            if (PutSectionInReport(ReportSectionTypeEnum.Natural_Matter_Chart))
            {
                do
                {
                    if (alredWriteTitle == 2)
                        CreateSubtitle(Resources.Languages.StringsWords.Grafics.ToUpper());

                    tableChart = this.Document.LastSection.AddTable();
                    AddColumn(tableChart, 1);
                    // CreateChart returns a file path, which is loaded as an image into the single
                    // cell of a new one-column table.
                    tableChart.AddRow()[0].AddImage(ImageSource.FromFile(rationFormulationnChartDTO.CreateChart(ChartEnum.NaturalMatterPieChart), 100));
                    // The box is drawn around all columns and rows of the chart table, so the one
                    // cell holding the image is framed.
                    tableChart.SetEdge(0, 0, tableChart.Columns.Count, tableChart.Rows.Count, Edge.Box, BorderStyle.Single, 1);
                }
                while (this.ChangedPage(alredWriteTitle));

                alredWriteTitle = 1;
            }

            // % Nutriente por Alimento
            if (PutSectionInReport(ReportSectionTypeEnum.Nutrient_Chart))
            {
                do
                {
                    if (alredWriteTitle == 2)
                        CreateSubtitle(Resources.Languages.StringsWords.Grafics.ToUpper());

                    tableChart = this.Document.LastSection.AddTable();
                    AddColumn(tableChart, 1);
                    tableChart.AddRow()[0].AddImage(ImageSource.FromFile(rationFormulationnChartDTO.CreateChart(ChartEnum.NutrientFoodPercent), 100));
                    tableChart.SetEdge(0, 0, tableChart.Columns.Count, tableChart.Rows.Count, Edge.Box, BorderStyle.Single, 1);
                }
                while (this.ChangedPage(alredWriteTitle));

                alredWriteTitle = 1;
            }
        }

        /// <summary>
        /// Verifica se há algo PDF para ser exibido
        /// </summary>
        protected override bool PDFContainInfo()
        {
            // Returns true as soon as any listed text section is enabled. CreateDocument combines
            // this with IsPDFContainChart to decide whether to throw.
            if (PutSectionInReport(ReportSectionTypeEnum.Info) ||
                  PutSectionInReport(ReportSectionTypeEnum.Description) ||
                  PutSectionInReport(ReportSectionTypeEnum.Economic_Data) ||
                  PutSectionInReport(ReportSectionTypeEnum.Input_Purchase_Estimate) ||
                  PutSectionInReport(ReportSectionTypeEnum.Short_Nutrient) ||
                  PutSectionInReport(ReportSectionTypeEnum.Complete_Nutrient) ||
                  PutSectionInReport(ReportSectionTypeEnum.Mixer) ||
                  PutSectionInReport(ReportSectionTypeEnum.Formulationn))
                return true;
            else
                return false;
        }

        #endregion
    }
}
