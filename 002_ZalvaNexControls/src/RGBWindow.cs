/*
 * A custom-chrome WPF window whose default style is looked up by its own type. It exposes title,
 * icon, border and state-button appearance as dependency properties that a template can bind to.
 * It keeps a read-only ActualContentMargin equal to the sum of WindowBorderThickness,
 * BorderThickness and Padding, and recomputes it whenever one of those three changes. A single
 * WindowCommand maps string parameters to minimize, normal, maximize or close. When
 * RememberWindowState is set, the state and bounds are read from a per-type settings file when the
 * template is first applied, and written back when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shell;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// 自定义窗口外观
    /// </summary>
    public class RGBWindow : Window
    {

        /// <summary>
        /// Registered read-only, so its default is taken once from SystemParameters.IsGlassEnabled
        /// when the type initializes; nothing in this class sets it afterward.
        /// </summary>
        internal static readonly DependencyPropertyKey IsGlassEnabledKey = DependencyProperty.RegisterReadOnly("IsGlassEnabled", typeof(bool), typeof(RGBWindow), new PropertyMetadata(SystemParameters.IsGlassEnabled));
        public static readonly DependencyProperty IsGlassEnabledProperty = IsGlassEnabledKey.DependencyProperty;

        /// <summary>
        /// The value can only be replaced through this key, which OnPropertyChanged uses; the
        /// default stands until one of the summed thicknesses changes.
        /// </summary>
        internal static readonly DependencyPropertyKey ActualContentMarginKey = DependencyProperty.RegisterReadOnly("ActualContentMargin", typeof(Thickness), typeof(RGBWindow), new PropertyMetadata(new Thickness(9, 9 + 20, 9, 9)));
        public static readonly DependencyProperty ActualContentMarginProperty = ActualContentMarginKey.DependencyProperty;


        /// <summary>
        /// 标题图标是否可见
        /// </summary>
        public static readonly DependencyProperty IsIconVisibleProperty = DependencyProperty.Register("IsIconVisible", typeof(bool), typeof(RGBWindow), new UIPropertyMetadata(false));

        /// <summary>
        /// 标题是否可见
        /// </summary>
        public static readonly DependencyProperty IsTitleVisibleProperty = DependencyProperty.Register("IsTitleVisible", typeof(bool), typeof(RGBWindow), new UIPropertyMetadata(true));


        /// <summary>
        /// 标题文字颜色
        /// </summary>
        public static readonly DependencyProperty TitleBrushProperty = DependencyProperty.Register("TitleBrush", typeof(Brush), typeof(RGBWindow), new PropertyMetadata(Brushes.Black));
                
        /// <summary>
        /// 最小化、还原、关闭按钮是否可见
        /// </summary>
        public static readonly DependencyProperty StateButtonVisibilityProperty = DependencyProperty.Register("StateButtonVisibility", typeof(Visibility), typeof(RGBWindow), new PropertyMetadata(Visibility.Visible));
        
        /// <summary>
        /// 窗口边框外侧颜色
        /// </summary>
        public static readonly DependencyProperty WindowOutBorderBrushProperty = DependencyProperty.Register("WindowOutBorderBrush", typeof(Brush), typeof(RGBWindow), new PropertyMetadata(new SolidColorBrush(StyleService.GetColor("#ffbbbcc3"))));
        
        /// <summary>
        /// 窗口边框颜色
        /// </summary>
        public static readonly DependencyProperty WindowBorderBrushProperty = DependencyProperty.Register("WindowBorderBrush", typeof(Brush), typeof(RGBWindow), new PropertyMetadata(new SolidColorBrush(StyleService.GetColor("#fff0f0f0"))));
        
        /// <summary>
        /// 窗口边框大小
        /// </summary>
        public static readonly DependencyProperty WindowBorderThicknessProperty = DependencyProperty.Register("WindowBorderThickness", typeof(Thickness), typeof(RGBWindow), new PropertyMetadata(new Thickness(8, 28, 8, 8)));



        static RGBWindow()
        {
            // Makes WPF look up the theme style keyed by RGBWindow rather than Window's, which is
            // how the custom chrome template gets applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBWindow), new FrameworkPropertyMetadata(typeof(RGBWindow)));
        }


        public RGBWindow()
        {
            // One command per instance; template buttons can bind to WindowCommand and pass a
            // CommandParameter string that ExeCommand interprets.
            this.WindowCommand = new ActionCommand(ExeCommand);
        }

        public ICommand WindowCommand { get; private set; }
        public bool IsGlassEnabled
        {
            get { return (bool)GetValue(IsGlassEnabledProperty); }
        }
        public Thickness ActualContentMargin
        {
            get { return (Thickness)GetValue(ActualContentMarginProperty); }
        }
        public bool IsIconVisible
        {
            get { return (bool)GetValue(IsIconVisibleProperty); }
            set { SetValue(IsIconVisibleProperty, value); }
        }
        public bool IsTitleVisible
        {
            get { return (bool)GetValue(IsTitleVisibleProperty); }
            set { SetValue(IsTitleVisibleProperty, value); }
        }        
        public Brush TitleBrush
        {
            get { return (Brush)GetValue(TitleBrushProperty); }
            set { SetValue(TitleBrushProperty, value); }
        }
        public Visibility StateButtonVisibility
        {
            get { return (Visibility)GetValue(StateButtonVisibilityProperty); }
            set { SetValue(StateButtonVisibilityProperty, value); }
        }
        public Thickness WindowBorderThickness
        {
            get { return (Thickness)GetValue(WindowBorderThicknessProperty); }
            set { SetValue(WindowBorderThicknessProperty, value); }
        }
        public Brush WindowBorderBrush
        {
            get { return (Brush)GetValue(WindowBorderBrushProperty); }
            set { SetValue(WindowBorderBrushProperty, value); }
        }
        public Brush WindowOutBorderBrush
        {
            get { return (Brush)GetValue(WindowOutBorderBrushProperty); }
            set { SetValue(WindowOutBorderBrushProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only these three properties feed the margin, so changes to any other property leave
            // it untouched. Example: WindowBorderThickness (8,28,8,8), BorderThickness 1 on each
            // side and Padding 0 give (9,29,9,9).
            if (e.Property == WindowBorderThicknessProperty ||
            e.Property == Control.BorderThicknessProperty ||
            e.Property == Control.PaddingProperty)
            {
                Thickness actualContentMargin = new Thickness(
                this.WindowBorderThickness.Left + this.BorderThickness.Left + this.Padding.Left,
                this.WindowBorderThickness.Top + this.BorderThickness.Top + this.Padding.Top,
                this.WindowBorderThickness.Right + this.BorderThickness.Right + this.Padding.Right,
                this.WindowBorderThickness.Bottom + this.BorderThickness.Bottom + this.Padding.Bottom);
                // Written through the key because the public ActualContentMargin property has no
                // setter.
                SetValue(ActualContentMarginKey, actualContentMargin);
            }
        }

        public override void OnApplyTemplate()
        {
            // Saved state is loaded before the base template logic runs; _isLoadWinState keeps a
            // later re-applied template from loading it again.
            LoadWindowState();
            base.OnApplyTemplate();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // Content in the chrome's caption area would otherwise be treated as caption, so
            // marking it hit-test visible lets it receive mouse input; content that is not an
            // IInputElement, such as a plain string, is skipped.
            if (newContent is IInputElement)
            {
                WindowChrome.SetIsHitTestVisibleInChrome((IInputElement)newContent, true);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // State is captured before base.OnClosed runs, while Top, Left, Width and Height still
            // hold the final bounds.
            SaveWindowState();
            base.OnClosed(e);
        }

        private void ExeCommand(object p)
        {
            // A null parameter does nothing. Lowercasing makes the match case-insensitive, so
            // "Maximized" and "CLOSE" both work, and unrecognized strings are ignored.
            if (p == null) return;
            string p2 = p.ToString().ToLower();
            if (p2 == "minimized")
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            else if (p2 == "normal")
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else if (p2 == "maximized")
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else if (p2 == "close")
            {
                this.Close();
            }
        }

        #region remember window state
        /// <summary>
        /// Created lazily by whichever of LoadWindowState or SaveWindowState runs first, then
        /// reused by the other.
        /// </summary>
        private SettingManager _stateSettingManager;
        private bool _isLoadWinState;
        /// <summary>
        /// Shared by every RGBWindow. The file path appends "WindowStates\" directly to this value,
        /// so an assigned folder needs its trailing separator.
        /// </summary>
        private static string _configRootFolder = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        /// <summary>
        /// 配置文件存放目录
        /// </summary>
        public static string ConfigRootFolder
        {
            get { return _configRootFolder; }
            set { _configRootFolder = value; }
        }

        /// <summary>
        /// 是否记住窗口状态
        /// </summary>
        public bool RememberWindowState { get; set; }
        
        private void LoadWindowState()
        {
            if (this._isLoadWinState) return;
            if (this.RememberWindowState)
            {
                this._isLoadWinState = true;
                if (this._stateSettingManager == null)
                {
                    // The runtime type's full name keys the file, so each subclass keeps its own
                    // state, for example "WindowStates\ZalvaNex.Controls.RGBWindow" under the root.
                    this._stateSettingManager = new SettingManager(RGBWindow.ConfigRootFolder + @"WindowStates\" + this.GetType().ToString(), false);
                }
                // An empty or whitespace value means nothing has been saved yet, so the window
                // keeps its XAML-defined state and bounds.
                string value = this._stateSettingManager.GetAttributeValue<string>("WindowState", "");
                if (string.IsNullOrWhiteSpace(value)) return;
                System.Windows.WindowState ws = (System.Windows.WindowState)Enum.Parse(typeof(System.Windows.WindowState), value);
                // A stored Minimized state is opened as Normal so the window never starts
                // minimized.
                if (ws == System.Windows.WindowState.Minimized) ws = System.Windows.WindowState.Normal;
                WindowState = ws;
                // Bounds are restored only for a non-maximized window, and a stored 0 is treated
                // as "not saved". For example, a saved Left of 0 leaves Left at its current value.
                if (WindowState != System.Windows.WindowState.Maximized)
                {
                    double top = this._stateSettingManager.GetAttributeValue<double>("Top", 0d);
                    if (top != 0d) this.Top = top;

                    double left = this._stateSettingManager.GetAttributeValue<double>("Left", 0d);
                    if (left != 0d) this.Left = left;

                    double width = this._stateSettingManager.GetAttributeValue<double>("Width", 0d);
                    if (width != 0d) this.Width = width;

                    double height = this._stateSettingManager.GetAttributeValue<double>("Height", 0d);
                    if (height != 0d) this.Height = height;
                }
            }
        }
        private void SaveWindowState()
        {
            if (this.RememberWindowState)
            {
                // A minimized window saves nothing, so the file keeps whatever the last
                // non-minimized close wrote.
                if (WindowState == System.Windows.WindowState.Minimized) return;
                if (this._stateSettingManager == null)
                {
                    this._stateSettingManager = new SettingManager(RGBWindow.ConfigRootFolder + @"WindowStates\" + this.GetType().ToString(), false);
                }
                // All values are stored as strings; LoadWindowState reads Top, Left, Width and
                // Height back with GetAttributeValue<double>.
                this._stateSettingManager.SetAttributeValue("WindowState", this.WindowState.ToString());
                this._stateSettingManager.SetAttributeValue("Top", this.Top.ToString());
                this._stateSettingManager.SetAttributeValue("Left", this.Left.ToString());
                this._stateSettingManager.SetAttributeValue("Width", this.Width.ToString());
                this._stateSettingManager.SetAttributeValue("Height", this.Height.ToString());
                this._stateSettingManager.Save();
            }
        }
        #endregion
    }
}
