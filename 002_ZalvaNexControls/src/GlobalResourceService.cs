using System.Windows;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Binds element properties to application resources by key, so a theme change updates them.
    /// </summary>
    public static class GlobalResourceService
    {
        public static void BindGlobalResource(this FrameworkElement element, DependencyProperty property, string key)
        {
            element.SetResourceReference(property, key);
        }

        public static void SetStyleKey(this FrameworkElement element, string key)
        {
            element.SetResourceReference(FrameworkElement.StyleProperty, key);
        }
    }
}
