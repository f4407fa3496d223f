// Stand-in for Hardcodet's WPF NotifyIcon (TaskbarIcon): a tray icon over WinForms' NotifyIcon with tooltip, WPF context menu, double-click event and balloon tips.
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon { None, Info, Warning, Error }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));
        private readonly Forms.NotifyIcon _notifyIcon = new Forms.NotifyIcon();

        public TaskbarIcon()
        {
            _notifyIcon.MouseDoubleClick += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left) RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent, this));
            };
            _notifyIcon.MouseUp += (s, e) =>
            {
                if (e.Button != Forms.MouseButtons.Right || ContextMenu == null) return;
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
            };
        }

        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        /// <summary>The tray shows the icon while one is set.</summary>
        public Icon Icon
        {
            get { return _notifyIcon.Icon; }
            set
            {
                _notifyIcon.Icon = value;
                _notifyIcon.Visible = value != null;
            }
        }

        /// <summary>The tray keeps at most 127 characters of the tooltip.</summary>
        public string ToolTipText
        {
            get { return _notifyIcon.Text; }
            set { _notifyIcon.Text = value != null && value.Length > 127 ? value.Substring(0, 127) : value; }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            _notifyIcon.ShowBalloonTip(10000, title, message, (Forms.ToolTipIcon)symbol);
        }

        public void Dispose()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }
    }
}
