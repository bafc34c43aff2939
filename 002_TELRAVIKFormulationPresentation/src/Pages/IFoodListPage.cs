namespace TELRAVIK.Formulation.Presentation.Pages
{
    /// <summary>
    /// Food library list page contract.
    /// </summary>
    public interface IFoodListPage
    {
    }
}
