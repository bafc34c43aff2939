/*
 * Food selection dialog contract: it receives the current Food list with the IFormulationnFormPage
 * it belongs to and the Formulationn with its FormulationnEnum kind, and can rebind its grid and
 * show itself.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFoodSelectPage
    {
        void ShowDialog();
        void BindDataGrid();
        void SetFoodSelected(ICollection<Food> foodList, IFormulationnFormPage formulationnFormPage);
        void SetFormulationn(FormulationnEnum _formulationnEnum, Formulationn formulationn);
    }
}
