/*
 * Lets callers ask a list page to rebind its data grid.
 */
namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IListPage
    {
        void BindDataGrid();
    }
}
