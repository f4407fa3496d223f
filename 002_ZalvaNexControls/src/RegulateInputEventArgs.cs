/*
 * Carries an old and a new text value for an input event; both properties stay writable after
 * construction.
 */
using System;
using System.Windows;

namespace ZalvaNex.Controls {
    public class RegulateInputEventArgs : EventArgs {
        public RegulateInputEventArgs(string oldText, string newText) {
            OldText = oldText;
            NewText = newText;
        }

        public string OldText {
            get; set;
        }

        public string NewText {
            get; set;
        }


    }
}
