/*
 * Formulation info page: Save returns an int and takes a flag for showing a message; it also sets
 * the farm, clears, edits, deletes or duplicates by id, and hides or shows the form.
 */
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFormulationnInfoPage
    {
        int Save(bool showMessage);
        void SetFarm(Farm farm);
        void ClearForm();
        void EditFormulationn(int id);

        void DeleteFormulationn(int id);

        void Hide();
        void DuplicateFormulationn(int id);
        void ShowForm();
    }
}
