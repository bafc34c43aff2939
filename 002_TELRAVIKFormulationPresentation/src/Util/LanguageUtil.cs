/*
 * Keeps the current UI culture and its strings as static state. Initialization picks the user's
 * last culture if it is among the supported ones, otherwise pt-BR, and sets the thread's UI
 * culture. UpdateResource copies every string of that culture into a fresh ResourceDictionary
 * merged into the application resources. The language toggle switches between the first and second
 * supported cultures and rebuilds that dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;
using Resources.Languages;

namespace TELRAVIK.Formulation.Presentation.Util {
    public static class LanguageUtil {

        public static Dictionary<string, int> Cultures;
        internal static CultureInfo Culture;
        private static readonly ResourceManager resourceManager = StringsWords.ResourceManager;
        internal static ResourceSet CurrentLanguageResource;
        internal static ResourceDictionary ResourceDictionary = new ResourceDictionary();

        public static void InitializeResourceDictionary(Domain.Models.Language language, string cultureName) {
            Cultures = language.CulturesNames;
            // A saved culture name that is not in the supported set falls back to pt-BR.
            if (!Cultures.ContainsKey(cultureName)) {
                Culture = CultureInfo.CreateSpecificCulture("pt-BR");
                Thread.CurrentThread.CurrentUICulture = Culture;
            }
            else {
                Culture = CultureInfo.CreateSpecificCulture(cultureName);
                Thread.CurrentThread.CurrentUICulture = Culture;
            }

            UpdateResource();
        }

        private static void UpdateResource() {
            // With tryParents true, a parent culture's resource set is returned when none exists
            // for the specific culture.
            CurrentLanguageResource = resourceManager.GetResourceSet(Culture, true, true);
            var dict = CurrentLanguageResource.Cast<System.Collections.DictionaryEntry>().ToList().ToDictionary(x => x.Key, x => x.Value);
            // A new instance each time, so the old merged dictionary can be removed and replaced.
            // The application resources hold it too, for the DynamicResource texts outside a
            // page's tree (context menus, grid column headers).
            Application.Current.Resources.MergedDictionaries.Remove(ResourceDictionary);
            ResourceDictionary = new ResourceDictionary();
            foreach (var word in dict) {
                ResourceDictionary.Add(word.Key, word.Value);
            }
            Application.Current.Resources.MergedDictionaries.Add(ResourceDictionary);

        }

        /// <summary>
        /// Order matters: the culture is set before UpdateResource reads its strings, and the
        /// page's dictionary receives the new instance only after its old entries are cleared.
        /// </summary>
        public static void UpdateLanguageResource(object sender, ResourceDictionary LanguageResource) {
            SetCulture((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked);
            LanguageResource.MergedDictionaries.Clear();
            UpdateResource();
            LanguageResource.MergedDictionaries.Add(ResourceDictionary);
        }

        private static void SetCulture(bool? culture) {
            // An unchecked toggle selects the first entry of Cultures, a checked one the second.
            if (!culture.Value) {
                Culture = CultureInfo.CreateSpecificCulture(Cultures.ElementAt(0).Key);
            }
            else {
                Culture = CultureInfo.CreateSpecificCulture(Cultures.ElementAt(1).Key);
            }
            Thread.CurrentThread.CurrentUICulture = Culture;
        }

        public static bool GetFlag() {
            bool flag = false;
            // True only when the current culture is es-ES.
            if (Culture.Name == "es-ES")
                flag = true;
            return flag;
        }
    }
}
