/*
 * Extends RGBTabControl with a start-menu content slot and three events. StartMenuContent and
 * IsStartMenuContentOpened are stored for the template, and changes to the opened state raise
 * StartMenuContentOpeneChanged. Selection changes are re-raised as SelectedItemChanged with the
 * new and previous tab. CloseItem, called by RGBMainTabItem close buttons, removes a tab through
 * the typed Items list, which mirrors the removal into the base items.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Main window tab shell with a start menu laid over the pages while it is open.
    /// </summary>
    public class RGBMainTabControl : RGBTabControl
    {
        static RGBMainTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBMainTabControl), new FrameworkPropertyMetadata(typeof(RGBMainTabControl)));
        }

        public event EventHandler<ValueChangedEventArgs> SelectedItemChanged;
        public event EventHandler StartMenuContentOpeneChanged;
        /// <summary>
        /// Param[0] is the closed item.
        /// </summary>
        public event EventHandler<RGBEventArgs> ItemClosed;

        public static readonly DependencyProperty StartMenuContentProperty =
            DependencyProperty.Register("StartMenuContent", typeof(object), typeof(RGBMainTabControl), new PropertyMetadata(null));
        /// <summary>
        /// 开始菜单内容
        /// </summary>
        public object StartMenuContent
        {
            get { return GetValue(StartMenuContentProperty); }
            set { SetValue(StartMenuContentProperty, value); }
        }

        public static readonly DependencyProperty IsStartMenuContentOpenedProperty =
            DependencyProperty.Register("IsStartMenuContentOpened", typeof(bool), typeof(RGBMainTabControl), new PropertyMetadata(true, OnIsStartMenuContentOpenedChanged));
        /// <summary>
        /// 开始菜单是否打开
        /// </summary>
        public bool IsStartMenuContentOpened
        {
            get { return (bool)GetValue(IsStartMenuContentOpenedProperty); }
            set { SetValue(IsStartMenuContentOpenedProperty, value); }
        }

        private static void OnIsStartMenuContentOpenedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RGBMainTabControl control = (RGBMainTabControl)sender;
            if (control.StartMenuContentOpeneChanged != null)
                control.StartMenuContentOpeneChanged(control, EventArgs.Empty);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, new ValueChangedEventArgs(SelectedItem, e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null));
        }

        /// <summary>
        /// Removes the item and raises ItemClosed with it.
        /// </summary>
        public void CloseItem(RGBTabItem item)
        {
            // Items is the typed collection, and its CollectionChanged handler removes the tab
            // from the base items. An item that is not present raises no ItemClosed, so a second
            // close click does nothing.
            if (!Items.Remove(item)) return;
            if (ItemClosed != null)
                ItemClosed(this, new RGBEventArgs(item));
        }
    }
}
