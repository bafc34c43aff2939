using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELRAVIK.Formulation.Presentation.Util {
    public static class PageUtil {
        /// <summary>
        /// Collects every logical descendant of type T, parent before children. The starting object
        /// is not included, and children that are not DependencyObjects are skipped.
        /// </summary>
        public static List<T> GetLogicalChildCollection<T>(this DependencyObject parent) where T : DependencyObject {
            List<T> logicalCollection = new List<T>();
            GetLogicalChildCollection(parent as DependencyObject, logicalCollection);
            return logicalCollection;
        }

        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject {
            IEnumerable children = LogicalTreeHelper.GetChildren(parent);
            foreach (object child in children) {
                if (child is DependencyObject) {
                    DependencyObject depChild = child as DependencyObject;
                    if (child is T) {
                        logicalCollection.Add(child as T);
                    }

                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree returning the first match, or null. Only visuals
        /// already generated are searched, so templates must be applied.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;

                else {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// A child of the right type whose Tag differs is not searched further. A Tag that is not a
        /// string is skipped silently.
        /// </summary>
        public static childItem FindVisualChildByTag<childItem>(DependencyObject obj, string tag)
                                         where childItem : DependencyObject {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem) {
                    try {
                        if ((string)(child as FrameworkElement).Tag == tag) {
                            return (childItem)child;
                        }
                    }
                    catch {
                    }
                }

                else {
                    childItem childOfChild = FindVisualChildByTag<childItem>(child, tag);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Affects every Control in the logical tree, not only buttons. The content must be a
        /// FrameworkElement.
        /// </summary>
        public static void SetButtonEnable(bool value, object content) {
            foreach (Control item in GetLogicalChildCollection<Control>((FrameworkElement)content)) {
                item.IsEnabled = value;
            }
        }

        public static T FindParent<T>(DependencyObject child) where T : DependencyObject {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null) {
                return parent;
            }
            else {
                //use recursion to proceed with next level
                return FindParent<T>(parentObject);
            }
        }

        public static void MoveToNextUIElement(KeyEventArgs e, FocusNavigationDirection direction = FocusNavigationDirection.Next) {
            // Creating a FocusNavigationDirection object and setting it to a
            // local field that contains the direction selected.
            TraversalRequest request = new TraversalRequest(direction);

            // Gets the element with keyboard focus.
            UIElement focusedElement = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (focusedElement != null && focusedElement.MoveFocus(request)) {
                // Mark Handled true if focus isn't auto moved to the next
                // control by the system, that is if the focus hasn't moved yet.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resizes the DataGrid that it fills the available width and also collapses if not necessary.
        /// </summary>
        public static void SmartResizeDataGrid(DataGrid dataGrid) {

            // Let every column size itself to its content first.
            foreach (DataGridColumn column in dataGrid.Columns) {
                // Auto lets each column take its content width, so ActualWidth below is the ideal
                // width.
                column.Width = DataGridLength.Auto;
            }

            // Forces a layout pass so ActualWidth holds the widths just set.
            dataGrid.UpdateLayout();


            // Sum the current widths of all columns.
            double totalRequiredSpace = 0;
            foreach (DataGridColumn column in dataGrid.Columns) {
                totalRequiredSpace += column.ActualWidth;
            }

            // Find out how much space is available for the cells to use.
            double availableSpace = dataGrid.ActualWidth;

            // Find out if scroll bar is visible we need to change avaliable width by the width of scroll bar which depends on theme.
            var scrollViewer = FindVisualChild<ScrollViewer>(dataGrid);
            if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible) {
                availableSpace -= SystemParameters.VerticalScrollBarWidth;
            }

            // The scaling ratio.  A value smaller than 1 means that the standard column width will be smaller than the ideal width.
            double ratio = availableSpace / totalRequiredSpace;

            // Apply the new widths to the columns.
            foreach (DataGridColumn column in dataGrid.Columns) {
                // For example, 600 available over 800 required gives 0.75, so a 200-wide column
                // becomes 150.
                column.Width = column.ActualWidth * ratio;
            }

            // Gets rid of horizontal scrollbar if any exists.
            dataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            dataGrid.UpdateLayout();
        }

        /// <summary>
        /// The logical collection already includes nested controls. The first Control with this
        /// Name, in depth-first order, is returned; otherwise null.
        /// </summary>
        public static System.Windows.Controls.Control GetControl(object content, string name) {
            foreach (Control item in GetLogicalChildCollection<Control>((FrameworkElement)content)) {
                if (item.Name.Equals(name))
                    return item;
                GetControl(item, name);
            }
            return null;
        }

        /// <summary>
        /// Matches the exact type only; subclasses do not match.
        /// </summary>
        public static System.Windows.Controls.Control GetTypeControl(object content, Type type) {
            foreach (Control item in GetLogicalChildCollection<Control>((FrameworkElement)content)) {
                if (item.GetType().Equals(type))
                    return item;
                GetTypeControl(item, type);
            }
            return null;
        }
    }
}
