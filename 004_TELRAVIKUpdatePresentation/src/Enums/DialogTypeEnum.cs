/*
 * Five dialog kinds: success, error, confirming warning, warning and progress bar.
 */
namespace TELRAVIK.Update.Presentation.Enums
{
    public enum DialogTypeEnum {

        Success,
        Error,
        ConfirmWarning,
        Warning,
        ProgressBar

    }
}
