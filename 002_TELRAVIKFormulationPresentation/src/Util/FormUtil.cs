using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Formulation.Presentation.Util {
    public static class FormUtil {
        /// <summary>
        /// Dispatcher.Invoke allows calling this from background threads. Passing null removes the
        /// override.
        /// </summary>
        public static void SetCursor(Cursor cursor) {
            Application.Current.Dispatcher.Invoke(() => {
                Mouse.OverrideCursor = cursor;
            });
        }

        /// <summary>
        /// Removes the override, giving back the normal cursor.
        /// </summary>
        public static void SetCursor() {
            SetCursor(null);
        }
    }
}
