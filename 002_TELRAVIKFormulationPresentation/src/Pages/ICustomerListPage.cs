namespace TELRAVIK.Formulation.Presentation.Pages
{
    /// <summary>
    /// Customer list page contract.
    /// </summary>
    public interface ICustomerListPage
    {
    }
}
