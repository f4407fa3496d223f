/*
 * A TextEditor whose template supplies a PART_ExtendButton. OnApplyTemplate hooks that button's
 * Click and re-raises it as ExtendButtonClick, with the editor as sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Text box with an extend ("...") button beside it.
    /// </summary>
    [TemplatePart(Name = "PART_ExtendButton", Type = typeof(ButtonBase))]
    public class ButtonEditor : TextEditor
    {
        static ButtonEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonEditor), new FrameworkPropertyMetadata(typeof(ButtonEditor)));
        }

        public event RoutedEventHandler ExtendButtonClick;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase button = GetTemplateChild("PART_ExtendButton") as ButtonBase;
            // If a custom template omits the part, ExtendButtonClick never fires.
            if (button != null)
            {
                // Each time a template is applied, a handler is added to the new template's button
                // instance.
                button.Click += (s, e) =>
                {
                    if (ExtendButtonClick != null)
                        ExtendButtonClick(this, e);
                };
            }
        }
    }
}
