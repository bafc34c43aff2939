/*
 * Lets callers show the user food form; ShowDialog is its only member.
 */
using TELRAVIK.Domain.Services;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IUserFoodFormPage
    {
        void ShowDialog();
    }
}
