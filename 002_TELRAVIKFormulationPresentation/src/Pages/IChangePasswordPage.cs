namespace TELRAVIK.Formulation.Presentation.Pages
{
    /// <summary>
    /// Change password page contract.
    /// </summary>
    public interface IChangePasswordPage
    {
    }
}
