namespace TELRAVIK.Update.Presentation.Pages
{
    /// <summary>
    /// Update page contract: the page MainWindow shows at start.
    /// </summary>
    public interface IUpdatePage
    {
    }
}
