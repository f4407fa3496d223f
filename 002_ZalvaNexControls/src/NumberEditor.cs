/*
 * A TextBox that keeps a double Value dependency property and its Text in step in both directions.
 * Value is coerced into MinValue..MaxValue, with NaN passing through. Each change rewrites Text,
 * unless the change came from typing, and then raises ValueChanged. Typed characters are filtered,
 * parsed in OnTextChanged, and replaced by Value's text on focus loss. Template up and down
 * buttons step by one. The shared _isSyncing flag breaks the loop between Text and Value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Numeric up/down editor. Value is kept between MinValue and MaxValue; empty text gives NaN
    /// when AllowNullInput is set.
    /// </summary>
    [TemplatePart(Name = "PART_UpButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DownButton", Type = typeof(ButtonBase))]
    public class NumberEditor : TextBox
    {
        static NumberEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberEditor), new FrameworkPropertyMetadata(typeof(NumberEditor)));
        }

        /// <summary>
        /// True while one side is writing the other. OnTextChanged returns early and OnValueChanged
        /// skips UpdateText. Example: typing "1." parses to 1; without the flag, Text would be
        /// rewritten to "1" and the dot would be lost mid-typing.
        /// </summary>
        private bool _isSyncing;
        /// <summary>
        /// The bounds are plain fields, not dependency properties, so they cannot be bound; their
        /// setters re-run coercion instead.
        /// </summary>
        private double _minValue = double.MinValue;
        private double _maxValue = double.MaxValue;
        private string _mask;

        public NumberEditor()
        {
            // Puts "0" in the box at once, since Value's default of 0 raises no change callback.
            UpdateText();
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(NumberEditor),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValueInRange));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty UpDownButtonVisibilityProperty =
            DependencyProperty.Register("UpDownButtonVisibility", typeof(Visibility), typeof(NumberEditor), new PropertyMetadata(Visibility.Visible));
        public Visibility UpDownButtonVisibility
        {
            get { return (Visibility)GetValue(UpDownButtonVisibilityProperty); }
            set { SetValue(UpDownButtonVisibilityProperty, value); }
        }

        public double MinValue
        {
            get { return _minValue; }
            // Re-coerces the current value. Example: Value 50, then MaxValue = 10 makes Value 10
            // and raises ValueChanged.
            set { _minValue = value; CoerceValue(ValueProperty); }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; CoerceValue(ValueProperty); }
        }

        /// <summary>
        /// 是否允许为空（空值为NaN）
        /// </summary>
        public bool AllowNullInput { get; set; }

        /// <summary>
        /// One '#' per digit allowed: "#####" takes at most five characters.
        /// </summary>
        public string Mask
        {
            get { return _mask; }
            // Null gives MaxLength 0, which TextBox treats as no length limit.
            set { _mask = value; MaxLength = value == null ? 0 : value.Length; }
        }

        private static object CoerceValueInRange(DependencyObject sender, object value)
        {
            NumberEditor editor = (NumberEditor)sender;
            double v = (double)value;
            // NaN skips clamping, so the empty state survives any bounds.
            if (double.IsNaN(v)) return v;
            // Example with Min 0 and Max 100: 150 gives Min(100,150)=100, then Max(0,100)=100. If
            // Min is greater than Max, Min wins.
            return Math.Max(editor.MinValue, Math.Min(editor.MaxValue, v));
        }

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NumberEditor editor = (NumberEditor)sender;
            // Values set from code rewrite the box; values parsed from typing leave the typed text
            // as it is.
            if (!editor._isSyncing) editor.UpdateText();
            if (editor.ValueChanged != null)
                editor.ValueChanged(editor, new ValueChangedEventArgs(e.NewValue, e.OldValue));
        }

        private void UpdateText()
        {
            _isSyncing = true;
            // Uses the current culture, as TryParse in OnTextChanged does.
            Text = double.IsNaN(Value) ? "" : Value.ToString();
            _isSyncing = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase up = GetTemplateChild("PART_UpButton") as ButtonBase;
            if (up != null) up.Click += (s, e) => Step(1);
            ButtonBase down = GetTemplateChild("PART_DownButton") as ButtonBase;
            if (down != null) down.Click += (s, e) => Step(-1);
        }

        private void Step(int delta)
        {
            if (IsReadOnly) return;
            // An empty (NaN) value steps from 0, so Up gives 1. The result is still coerced, so at
            // MaxValue Up changes nothing.
            Value = (double.IsNaN(Value) ? 0 : Value) + delta;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_isSyncing) return;
            double v;
            // The flag is set before writing Value, so OnValueChanged does not overwrite the text
            // being typed.
            _isSyncing = true;
            // Text that is not a number leaves Value unchanged; leaving the box shows Value again.
            if (string.IsNullOrWhiteSpace(Text))
            {
                // Without AllowNullInput, blank text keeps the old Value, and focus loss puts its
                // text back.
                if (AllowNullInput) Value = double.NaN;
            }
            else if (double.TryParse(Text, out v))
            {
                // Coercion may clamp here while the box still shows the typed text. With Max 100,
                // typing 150 sets Value to 100 but shows 150 until focus leaves.
                Value = v;
            }
            _isSyncing = false;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // The check is per character only. Strings such as "1.2.3" or "--" can still be typed;
            // they just fail TryParse.
            if (e.Text.Any(c => !char.IsDigit(c) && c != '-' && c != '.'))
                e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // Rewrites Text from Value, dropping any unparsed or clamped input.
            UpdateText();
        }
    }
}
