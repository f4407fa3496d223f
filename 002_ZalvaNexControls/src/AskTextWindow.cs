/*
 * Builds a modal text prompt in code: an optional wrapped prompt line, a TextEditor filled with
 * the default text, and OK and Cancel buttons. Show creates the window, chooses an owner, blocks
 * in ShowDialog and then reads _result. Only Confirm sets _result, and only after the validator
 * accepts the text. Cancel, Escape or closing the window leave _result null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// 文本输入框
    /// </summary>
    public class AskTextWindow : RGBWindow
    {
        private readonly TextEditor _editor = new TextEditor() { Margin = new Thickness(0, 5, 0, 10) };
        private readonly Func<string, bool> _validator;
        private string _result;

        private AskTextWindow(string title, string prompt, string defaultText, Func<string, bool> validator)
        {
            Title = title;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _validator = validator;
            // A null default becomes empty text, so the editor never starts with null.
            _editor.Text = defaultText ?? "";

            Button ok = new Button() { Content = "确定", MinWidth = 75, Margin = new Thickness(5, 0, 5, 0), IsDefault = true };
            // IsCancel closes the dialog on Escape or click without going through Confirm, so
            // _result stays null.
            Button cancel = new Button() { Content = "取消", MinWidth = 75, Margin = new Thickness(5, 0, 5, 0), IsCancel = true };
            ok.Click += (s, e) => Confirm();
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel root = new StackPanel() { Margin = new Thickness(10) };
            if (!string.IsNullOrEmpty(prompt))
                root.Children.Add(new TextBlock() { Text = prompt, TextWrapping = TextWrapping.Wrap });
            root.Children.Add(_editor);
            root.Children.Add(buttons);
            Content = root;
            // Focusing and selecting on Loaded means the first keystroke replaces the default
            // text.
            Loaded += (s, e) => { _editor.Focus(); _editor.SelectAll(); };
        }

        /// <summary>
        /// Asks for a text. Returns the text entered, or null when cancelled; a validator that
        /// rejects the text keeps the window open.
        /// </summary>
        public static string Show(string title, string prompt, string defaultText = "", Func<string, bool> validator = null, Window owner = null)
        {
            AskTextWindow win = new AskTextWindow(title, prompt, defaultText, validator);
            // An owner that is given but hidden is ignored. Without any visible owner the window
            // has nothing to centre on, so it falls back to screen centre.
            if (owner != null && owner.IsVisible) win.Owner = owner;
            else if (!win.SetOwnerWithCurrentWindow()) win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ShowDialog();
            return win._result;
        }

        private void Confirm()
        {
            // A rejected text is selected again and the window stays open; no message is shown
            // here, so any feedback is up to the validator.
            if (_validator != null && !_validator(_editor.Text))
            {
                _editor.Focus();
                _editor.SelectAll();
                return;
            }
            _result = _editor.Text;
            Close();
        }
    }
}
