/*
 * Keeps the real password in a private string while the box shows only mask characters. Typed
 * characters are spliced into that string at the selection, and other edits are replayed onto it.
 * Each update goes through the Password setter, which redraws the masks and raises
 * PasswordChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalvaNex.Controls {
    public class PasswordEditor : TextEditor {

        /// <summary>
        /// Points the default style key at this type, so a theme style for PasswordEditor is used
        /// instead of the base editor's.
        /// </summary>
        static PasswordEditor() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordEditor), new FrameworkPropertyMetadata(typeof(PasswordEditor)));
        }

        public PasswordEditor() {
            if(Password == null) {
                Password = "";
            }
        }
        public event EventHandler<RGBValueChangedEventArgs> PasswordChanged;
        private char _passwordChar = '●';
        private string _password = "";
        /// <summary>
        /// True only while the Password setter writes mask text, so OnTextChanged ignores that
        /// change.
        /// </summary>
        private bool _passwordToText = false;
        protected override void OnTextChanged(TextChangedEventArgs e) {
            if(_passwordToText) {
                return;
            }
            string value = _password;
            // Each change is replayed at its offset: removed characters leave the password and
            // added ones are copied from Text.
            foreach(TextChange change in e.Changes) {
                value = value.Remove(change.Offset, change.RemovedLength);
                value = value.Insert(change.Offset, Text.Substring(change.Offset, change.AddedLength));
            }
            Password = value;
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            // IME composition is blocked with a two-second tooltip.
            if(e.Key == Key.ImeProcessed) {
                MessageToolTip.Show("请切换至英文输入模式", 2000, null);
                e.Handled = true;

            }
            base.OnPreviewKeyDown(e);
        }
        protected override void OnTextInput(TextCompositionEventArgs e) {
            // Input with no character from '!' to '~', such as a lone space, is swallowed without
            // changing the password.
            if(e.Text != null && e.Text.Length > 0 && !System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"((?=[!-~]+))")) {
                e.Handled = true;
                base.OnTextInput(e);
                return;
            }
            int selectStart = SelectionStart;
            int selectLength = SelectionLength;
            string value = _password;
            if(selectLength > 0) {
                value = value.Remove(selectStart, selectLength);
            }
            value = value.Insert(SelectionStart, e.Text);
            Password = value;
            // Restores the caret after the mask rewrite, e.g. password "ab" with caret at 1
            // becomes "axb" on typing "x", with caret at 2.
            SelectionStart = selectStart + e.Text.Length;
            e.Handled = true;
            base.OnTextInput(e);
        }


        public char PasswordChar {
            get {
                return _passwordChar;
            }
            set {
                if(_passwordChar == value) {
                    return;
                }
                _passwordChar = value;
                Text = new string(value, Text.Length);
            }
        }
        public string Password {
            get {
                return _password;
            }
            set {
                string old = _password;
                _password = value;
                _passwordToText = true;
                Text = new string(_passwordChar, value.Length);
                _passwordToText = false;
                if(PasswordChanged != null) {
                    PasswordChanged(this, new RGBValueChangedEventArgs(_password, old));
                }

            }
        }




    }
}
