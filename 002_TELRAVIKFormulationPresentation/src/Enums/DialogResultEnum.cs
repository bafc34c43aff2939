/*
 * Values a dialog can return: Default, Ok, Yes or No.
 */
namespace TELRAVIK.Formulation.Presentation.Enums
{

    public enum DialogResultEnum {
        Default,
        Ok,
        Yes,
        No
    }
}
