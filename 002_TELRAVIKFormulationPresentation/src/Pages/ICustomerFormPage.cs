/*
 * Customer form actions: load or duplicate by id, set the add or update subtitle, and clear.
 */
namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface ICustomerFormPage
    {
        void GetCustomer(int id);
        void DuplicateCustomer(int id);
        void SetSubTitleAdd();
        void SetSubTitleUpdate();
        void ClearCustomer();
    }
}
