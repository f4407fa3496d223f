/*
 * Event data pairing a new and an old value as objects; NumberEditor and RGBMainTabControl fill it
 * for their change events.
 */
using System;

namespace ZalvaNex.Controls
{
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object newValue, object oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public object NewValue { get; private set; }

        public object OldValue { get; private set; }
    }
}
