/*
 * Switches a whole page's controls on or off. A depth-first walk of the WPF logical tree collects
 * every Control below the root into one list, then each one gets the same IsEnabled value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TELRAVIK.Update.Presentation.Util
{
    public static class PageUtil
    {
        /// <summary>
        /// Enables or disables every Control in the logical tree of the content.
        /// </summary>
        public static void SetButtonEnable(bool value, object content)
        {
            var controls = new List<Control>();
            // Content that is not a DependencyObject becomes null, so nothing changes. The root
            // itself is never collected.
            GetLogicalChildCollection(content as DependencyObject, controls);
            foreach (Control item in controls)
            {
                item.IsEnabled = value;
            }
        }

        private static void GetLogicalChildCollection(DependencyObject parent, List<Control> logicalCollection)
        {
            if (parent == null)
                return;
            IEnumerable children = LogicalTreeHelper.GetChildren(parent);
            foreach (object child in children)
            {
                if (child is Control)
                    logicalCollection.Add(child as Control);
                // Controls are walked into as well, so nested controls are reached. Plain-text
                // children are skipped.
                if (child is DependencyObject)
                    GetLogicalChildCollection(child as DependencyObject, logicalCollection);
            }
        }
    }
}
