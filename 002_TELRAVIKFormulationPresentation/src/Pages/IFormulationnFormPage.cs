/*
 * Form page for one formulation. It loads the formulation by id and FormulationnEnum kind and
 * receives selected foods and blend foods as two string-keyed dictionaries. It moves FoodDTO items
 * into and out of blends through their WPF elements, deletes or clears blends, and shows dry
 * matter and natural matter totals.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFormulationnFormPage
    {
        void SetFormulationn(int id, FormulationnEnum formulationnEnum);

        void SetFoodSelected(IDictionary<string, Food> dicFood, IDictionary<string, Food> dicFoodBlend);

        void SetFoodToBlend(FrameworkElement frameworkElement, FoodDTO foodDTO);

        void RemoveOfBlend(FrameworkElement frameworkElement, FoodDTO foodDTO);

        void DeleteBlend(Blend blend);
        void ClearBlend();
        void BindTotals(double dryMatterTotal, double naturalMatterTotal);
        /// <summary>
        /// ValidMin and ValidMax each have two overloads, one with a FoodAttributeTypeEnum and one
        /// without; both take the TextBox and a column name string.
        /// </summary>
        void ValidMin(TextBox textBox, string col, FoodAttributeTypeEnum foodAttributeType);
        void ValidMax(TextBox textBox, string col, FoodAttributeTypeEnum foodAttributeType);
        void ValidMin(TextBox textBox, string col);
        void ValidMax(TextBox textBox, string col);
    }
}
