/*
 * Tree view contract: it records the clicked farm id and edits, deletes, duplicates or handles a
 * click on a formulation, identified by id and FormulationnEnum kind.
 */
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFormulationnTreeView
    {
        void SetFarmIdClicked(int id);
        void EditFomulationn(int id, FormulationnEnum formulationnEnum);
        void DeleteFomulationn(int id, FormulationnEnum formulationnEnum);
        void DuplicateFomulationn(int id, FormulationnEnum v);
        void FormulationnClick(int id, FormulationnEnum formulationnEnum);
    }
}
