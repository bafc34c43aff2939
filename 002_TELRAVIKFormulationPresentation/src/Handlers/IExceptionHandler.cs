namespace TELRAVIK.Formulation.Presentation.Handlers
{
    /// <summary>
    /// Shows an exception to the user.
    /// </summary>
    public interface IExceptionHandler
    {
        void ShowDialog();
    }
}
