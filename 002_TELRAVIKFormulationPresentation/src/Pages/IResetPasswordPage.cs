namespace TELRAVIK.Formulation.Presentation.Pages
{
    /// <summary>
    /// Reset password page contract.
    /// </summary>
    public interface IResetPasswordPage
    {
    }
}
