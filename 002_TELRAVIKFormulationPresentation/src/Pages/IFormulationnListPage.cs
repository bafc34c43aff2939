/*
 * List page contract: it toggles the consolidated and delete-formulations buttons and takes the
 * selected diet ids and, for each FormulationnEnum kind, the formulation ids chosen for deletion.
 */
using TELRAVIK.Domain.Enums;
using System.Collections.Generic;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFormulationnListPage
    {
        void SetBtnConsolidatedVisibility(bool visible);
        void SetDietsIds(ICollection<int> idDietSelected);
        void SetBtnDeleteFormulationsVisibility(bool visible);
        void SetFormulationsSelected(IDictionary<FormulationnEnum, List<int>> formulationsSelectedToDelete);
    }
}
