/*
 * A ContentControl that only stores IsIndicating and Title as dependency properties. The theme
 * template keyed to ProgressIndicator, registered in the static constructor, decides how the
 * overlay and caption look.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Busy overlay with a caption, laid over its content while IsIndicating is true.
    /// </summary>
    public class ProgressIndicator : ContentControl
    {
        static ProgressIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressIndicator), new FrameworkPropertyMetadata(typeof(ProgressIndicator)));
        }

        /// <summary>
        /// Defaults to false, so content shows without the overlay until this is set.
        /// </summary>
        public static readonly DependencyProperty IsIndicatingProperty =
            DependencyProperty.Register("IsIndicating", typeof(bool), typeof(ProgressIndicator), new PropertyMetadata(false));
        public bool IsIndicating
        {
            get { return (bool)GetValue(IsIndicatingProperty); }
            set { SetValue(IsIndicatingProperty, value); }
        }

        /// <summary>
        /// The caption is empty by default.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ProgressIndicator), new PropertyMetadata(""));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
