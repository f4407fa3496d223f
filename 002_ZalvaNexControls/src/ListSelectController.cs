/*
 * Drives a 1-based pager over ItemCount items that keeps CurrentItem between 1 and ItemCount, or
 * at 0 when there are no items. Out-of-range values are not rejected. The property-changed
 * callbacks assign the corrected value back, and that assignment runs the callback again. Only a
 * value already in range updates the ItemStates visual state and raises ItemChanged. Navigation
 * comes in through Command as a string parameter and only moves CurrentItem, leaving clamping to
 * the callbacks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// UpdateStates picks exactly one of these five states, so a template should define all of
    /// them.
    /// </summary>
    [TemplateVisualState(Name = "NoneItem", GroupName = "ItemStates")]
    [TemplateVisualState(Name = "OneItem", GroupName = "ItemStates")]
    [TemplateVisualState(Name = "FirstItem", GroupName = "ItemStates")]
    [TemplateVisualState(Name = "LastItem", GroupName = "ItemStates")]
    [TemplateVisualState(Name = "NormalItem", GroupName = "ItemStates")]
    public class ListSelectController : Control
    {
        static ListSelectController()
        {
            // Makes the control pick up the theme style keyed by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ListSelectController), new FrameworkPropertyMetadata(typeof(ListSelectController)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Applies the current state at once, without animation, once the template parts exist.
            UpdateStates(false);
        }

        /// <summary>
        /// The checks run in order, so the earliest match wins: with one item, OneItem is shown
        /// even though CurrentItem is 1. With two items and CurrentItem 1, FirstItem is shown
        /// rather than LastItem.
        /// </summary>
        private void UpdateStates(bool useTransitions)
        {
            if (ItemCount == 0)
            {
                VisualStateManager.GoToState(this, "NoneItem", useTransitions);
            }
            else if (ItemCount == 1)
            {
                VisualStateManager.GoToState(this, "OneItem", useTransitions);
            }
            else if (CurrentItem == 1)
            {
                VisualStateManager.GoToState(this, "FirstItem", useTransitions);
            }
            else if (ItemCount == CurrentItem)
            {
                VisualStateManager.GoToState(this, "LastItem", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "NormalItem", useTransitions);
            }
        }

        private void GotoFirst()
        {
            CurrentItem = 1;
        }

        private void GotoLast()
        {
            CurrentItem = ItemCount;
        }

        private void GotoNext()
        {
            // These steps add or subtract without bounds checks. Going past either end is
            // corrected by OnCurrentItemChanged, so Next on the last item stays on the last item.
            CurrentItem++;
        }

        private void GotoPrev()
        {
            CurrentItem--;
        }

        private void GotoNextPage()
        {
            // With PageSize 50, ItemCount 60 and CurrentItem 30, this sets 80, and the callback
            // then clamps it to 60.
            CurrentItem += PageSize;
        }

        private void GotoPrevPage()
        {
            CurrentItem -= PageSize;
        }

        public static readonly DependencyProperty ItemCountProperty =
            DependencyProperty.Register("ItemCount", typeof(int), typeof(ListSelectController), new PropertyMetadata(0, OnItemCountChanged));
        /// <summary>
        /// A negative count throws. Going from zero to a positive count pulls CurrentItem up to 1.
        /// Shrinking below CurrentItem pulls it down: at 10 of 10, setting ItemCount to 3 sets
        /// CurrentItem to 3. The nested CurrentItem change then updates the states itself, so only
        /// the untouched case calls UpdateStates here.
        /// </summary>
        private static void OnItemCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ListSelectController controller = sender as ListSelectController;
            if (controller == null) return;
            if ((int)e.NewValue < 0)
                throw new Exception("项的数目不能小于0");
            else if ((int)e.NewValue > 0 && controller.CurrentItem < 1)
                controller.CurrentItem = 1;
            else if (controller.CurrentItem > controller.ItemCount)
                controller.CurrentItem = controller.ItemCount;
            else
                controller.UpdateStates(true);
        }
        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }

        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("CurrentItem", typeof(int), typeof(ListSelectController), new PropertyMetadata(0, OnCurrentItemChanged));
        /// <summary>
        /// A corrected value is written back, and the nested callback does the state update and
        /// event. For example, Next at 10 of 10 sets 11, this sets 10, and ItemChanged then reports
        /// new 10 with old 11.
        /// </summary>
        private static void OnCurrentItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ListSelectController controller = sender as ListSelectController;
            if (controller == null) return;
            int value = (int)e.NewValue;
            // With no items, any nonzero value is forced back to 0. A value of 0 falls through to
            // the in-range branch and shows NoneItem.
            if (controller.ItemCount == 0 && value != 0)
                controller.CurrentItem = 0;
            else
            {
                if (value < 1 && controller.ItemCount != 0)
                    controller.CurrentItem = 1;
                else if (value > controller.ItemCount)
                    controller.CurrentItem = controller.ItemCount;
                else
                {
                    controller.UpdateStates(true);
                    // The event fires only from the pass where the value is in range, with the new
                    // value before the old one.
                    if (controller.ItemChanged != null)
                        controller.ItemChanged(controller, new RGBValueChangedEventArgs(e.NewValue, e.OldValue));
                }
            }
        }
        public int CurrentItem
        {
            get { return (int)GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        public static DependencyProperty PageSizeProperty =
            DependencyProperty.Register("PageSize", typeof(int), typeof(ListSelectController), new PropertyMetadata(50));
        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public static DependencyProperty DiableEditItemProperty =
            DependencyProperty.Register("DiableEditItem", typeof(bool), typeof(ListSelectController), new PropertyMetadata(false));
        public bool DiableEditItem
        {
            get { return (bool)GetValue(DiableEditItemProperty); }
            set { SetValue(DiableEditItemProperty, value); }
        }

        private ICommand _command;
        /// <summary>
        /// Created on first read, so every binding gets the same command instance.
        /// </summary>
        public ICommand Command
        {
            get
            {
                if (_command == null)
                    _command = new ActionCommand(ExeCommand);
                return _command;
            }
        }

        private void ExeCommand(object para)
        {
            if (para == null) return;
            // Matching is case-insensitive. Any text other than the six names is ignored.
            switch (para.ToString().ToLower())
            {
                case "first":
                    GotoFirst();
                    break;
                case "last":
                    GotoLast();
                    break;
                case "prev":
                    GotoPrev();
                    break;
                case "next":
                    GotoNext();
                    break;
                case "prevpage":
                    GotoPrevPage();
                    break;
                case "nextpage":
                    GotoNextPage();
                    break;
            }
        }

        public event EventHandler<RGBValueChangedEventArgs> ItemChanged;

    }
}
