/*
 * Lets callers reset the login page through its single Clear method.
 */
namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface ILoginPage
    {
        void Clear();
    }
}
