/*
 * Shows a short-lived tooltip-styled message, centred over a given element or else the current
 * window, and closes it after a delay; it also defines event arguments that pair a cancel flag
 * with an item.
 */
using ZalvaNex.Controls;
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.Controls
{
    public class MessageToolTip : ToolTip
    {
        /// <summary>
        /// Makes the control look up its default style by its own type instead of ToolTip's.
        /// </summary>
        static MessageToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageToolTip),
                new FrameworkPropertyMetadata(typeof(MessageToolTip)));
        }

        public static void Show(object message, int showDuration = 2000, UIElement showTarget = null)
        {
            MessageToolTip tip = new MessageToolTip();
            tip.Content = message;

            Popup popup = new Popup();
            tip.Placement = PlacementMode.Center;
            if (showTarget != null)
            {
                tip.PlacementTarget = showTarget;
            }
            else
            {
                var window = ZalvaNex.Controls.VisualTreeHelperExtensions.GetCurrentWindow();
                if (window != null)
                {
                    tip.PlacementTarget = window as UIElement;
                }
            }

            tip.StaysOpen = true;
            tip.IsOpen = true;

            // The interval is in milliseconds and AutoReset false makes the timer fire once;
            // Elapsed runs on a thread-pool thread, so closing is passed to the tooltip's
            // dispatcher.
            Timer timer = new Timer(showDuration);
            timer.AutoReset = false;
            timer.Elapsed += (s, e) =>
                {
                    timer.Stop();
                    tip.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            tip.IsOpen = false;
                        }));
                };
            timer.Start();
        }
    }

    public class ItemCancelEventArgs : CancelEventArgs
    {
        public ItemCancelEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }
}
