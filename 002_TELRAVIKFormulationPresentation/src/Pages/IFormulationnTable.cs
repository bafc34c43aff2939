/*
 * Table contract for one formulation. It loads and returns the formulation by id, holds the
 * selected foods, runs Optimize, saves, and exports a BasePDFReportDTO. It also keeps totals,
 * tooltips, reduced cost, nutrient values and saved or removed blends in step with the table.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using TELRAVIK.Formulation.Presentation.Util;
using System.Collections.Generic;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFormulationnTable
    {
        Formulationn SetFormulationn(int id);
        /// <summary>
        /// MainWindow and EventUtil come in through a method rather than a constructor, so an
        /// implementation only has them after this call.
        /// </summary>
        void SetDependencies(MainWindow mainWindow, EventUtil eventUtil);
        void SetFoodSelected(ICollection<Food> foodSelected);
        ICollection<Food> GetFoodList();
        void Clear();
        void Optimize();
        void PaintTotalRow();
        /// <summary>
        /// isValidate defaults to true, so a plain Save() call validates.
        /// </summary>
        void Save(bool isValidate = true);
        void ShowAllNutrients(bool value);
        void UpdateFoodNutrient(Food food);
        void ShowRestriction();
        BasePDFReportDTO ExportReport();
        IDictionary<string, Nutrient> GetNutrientFormulationn();
        void BlendSaved(Blend blend);
        void BlendRemoved(Blend blend);

        void DataGridTextBox_KeyDown(object sender, KeyEventArgs e);

        void UpdateFoodList();

        void UpdateToolTip();

        void UpdateReducedCost();
    }
}
