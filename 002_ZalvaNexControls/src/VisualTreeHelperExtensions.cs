using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZalvaNex.Controls
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// The active window of the application, or its main window when none is active.
        /// </summary>
        public static Window GetCurrentWindow()
        {
            if (Application.Current == null) return null;
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current.MainWindow;
        }

        /// <summary>
        /// Makes the current window the owner, so the window centres on it. Returns false when
        /// there is no other shown window to own it.
        /// </summary>
        public static bool SetOwnerWithCurrentWindow(this Window window)
        {
            Window owner = GetCurrentWindow();
            if (owner == null || owner == window || !owner.IsVisible) return false;
            window.Owner = owner;
            return true;
        }

        /// <summary>
        /// The element itself or its nearest ancestor of the given type, or null.
        /// </summary>
        public static DependencyObject FindFirstParentByType(this DependencyObject element, Type type)
        {
            while (element != null && !type.IsInstanceOfType(element))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element;
        }
    }
}
