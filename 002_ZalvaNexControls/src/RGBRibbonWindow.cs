/*
 * Extends the Fluent ribbon window with title and state-button flags, a DWM toggle and per-state
 * border bookkeeping. Whenever the window state or resize thickness changes, the actual resize and
 * glass thicknesses are recomputed for normal versus maximized, and the caption height is derived
 * from their difference. The actual glass thickness is what the window reports as its glass
 * extension. When RememberWindowState is set, the window restores its state, position and size
 * from a per-type settings location when its template is applied, and writes them back on close.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    public class RGBRibbonWindow : Fluent.RibbonWindow
    {
        public static readonly DependencyProperty IsTitleVisibleProperty;
        public static readonly DependencyProperty StateButtonVisibilityProperty;
        /// <summary>
        /// Read-only properties are written only through these private keys, from the Update
        /// methods below.
        /// </summary>
        private static readonly DependencyPropertyKey ActualGlassBorderThicknessKey;
        public static readonly DependencyProperty ActualGlassBorderThicknessProperty;
        private static readonly DependencyPropertyKey ActualResizeBorderThicknessKey;
        public static readonly DependencyProperty ActualResizeBorderThicknessProperty;

        public static readonly DependencyProperty DisableDwmProperty;
        /// <summary>
        /// Shared by every instance; starts as the application base directory and prefixes each
        /// settings path.
        /// </summary>
        private static string _configRootFolder;


        static RGBRibbonWindow() {
            IsTitleVisibleProperty = DependencyProperty.Register("IsTitleVisible", typeof(bool), typeof(RGBRibbonWindow), new UIPropertyMetadata(true));
            StateButtonVisibilityProperty = DependencyProperty.Register("StateButtonVisibility", typeof(Visibility), typeof(RGBRibbonWindow), new PropertyMetadata(Visibility.Visible));
            // Default glass 8,28,8,8 against resize 8 gives a caption height of 20 until the first
            // update runs.
            ActualGlassBorderThicknessKey = DependencyProperty.RegisterReadOnly("ActualGlassBorderThickness", typeof(Thickness), typeof(RGBRibbonWindow), new UIPropertyMetadata(new Thickness(8d, 28d, 8d, 8d)));
            ActualGlassBorderThicknessProperty = RGBRibbonWindow.ActualGlassBorderThicknessKey.DependencyProperty;
            ActualResizeBorderThicknessKey = DependencyProperty.RegisterReadOnly("ActualResizeBorderThickness", typeof(Thickness), typeof(RGBRibbonWindow), new UIPropertyMetadata(new Thickness(8d)));
            ActualResizeBorderThicknessProperty = RGBRibbonWindow.ActualResizeBorderThicknessKey.DependencyProperty;

            RGBRibbonWindow.DisableDwmProperty = DependencyProperty.Register("DisableDwm", typeof(bool), typeof(RGBRibbonWindow), new PropertyMetadata(false, OnDisableDwmChanged));

            _configRootFolder =  AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            // Setting DefaultStyleKey to this type makes WPF look for a theme style keyed by
            // RGBRibbonWindow rather than the base window's.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(RGBRibbonWindow), new FrameworkPropertyMetadata(null));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBRibbonWindow), new FrameworkPropertyMetadata(typeof(RGBRibbonWindow)));
            // The inherited resize thickness gets a default of 9 here and a callback that keeps
            // the derived values in step.
            RGBRibbonWindow.ResizeBorderThicknessProperty.OverrideMetadata(typeof(RGBRibbonWindow), new FrameworkPropertyMetadata(new Thickness(9.0), OnResizeBorderThicknessChanged));    
        }

        private static void OnResizeBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RGBRibbonWindow window = d as RGBRibbonWindow;

            // Order matters: the caption height reads ActualResizeBorderThickness.Top, so that
            // value must be recomputed first.
            window.UpdateActualResizeBorderThickness();
            window.UpdateCaptionHeight();
        }

        /// <summary>
        /// Both handlers are attached per instance; StateChanged requests a frame update, and
        /// FrameStateUpdating refreshes the derived thicknesses.
        /// </summary>
        public RGBRibbonWindow() {

            this.StateChanged += RGBRibbonWindow_StateChanged;
            this.FrameStateUpdating += RGBRibbonWindow_FrameStateUpdating;
        }    

        #region Dependency properties
        public bool IsTitleVisible {
            get { return (bool)GetValue(IsTitleVisibleProperty); }
            set { SetValue(IsTitleVisibleProperty, value); }
        }

        public Visibility StateButtonVisibility {
            get { return (Visibility)GetValue(StateButtonVisibilityProperty); }
            set { SetValue(StateButtonVisibilityProperty, value); }
        }

        public Thickness ActualGlassBorderThickness {
            get { return (Thickness)GetValue(ActualGlassBorderThicknessProperty); }
            private set { SetValue(ActualGlassBorderThicknessKey, value); }
        }

        public Thickness ActualResizeBorderThickness {
            get { return (Thickness)GetValue(ActualResizeBorderThicknessProperty); }
            private set { SetValue(ActualResizeBorderThicknessKey, value); }
        }    

        public bool DisableDwm
        {
            get { return (bool)GetValue(DisableDwmProperty); }
            set { this.SetValue(RGBRibbonWindow.DisableDwmProperty, value); }
        }

        private static void OnDisableDwmChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RGBRibbonWindow win = sender as RGBRibbonWindow;
            if (win == null) return;

            // Before load the new value is only stored; once loaded, the window is hidden, its
            // frame state is updated with true, and it is shown again.
            if (win.IsLoaded)
            {
                win.Hide();
                win.UpdateFrameState(true);
                win.Show();
            }
        }
        #endregion

        #region Event Handlers

        void RGBRibbonWindow_StateChanged(object sender, EventArgs e)
        {
            this.UpdateFrameState(false);
        }

        void RGBRibbonWindow_FrameStateUpdating(object sender, EventArgs e)
        {
            // With SizeToContent active, measure is invalidated so layout is measured again.
            if (this.SizeToContent != System.Windows.SizeToContent.Manual) this.InvalidateMeasure();
            // Both actual thicknesses are set before the caption height, which is computed from
            // them.
            this.UpdateActualResizeBorderThickness();
            this.UpdateActualGlassBorderThickness();
            this.UpdateCaptionHeight();

        }

        protected override Thickness GetExtendGlassThickness()
        {
            // Hands the base class the state-adjusted thickness instead of the raw
            // GlassBorderThickness.
            return this.ActualGlassBorderThickness;
        }

        protected override void OnClosed(EventArgs e)
        {

            SaveWindowState();
            base.OnClosed(e);
        }



        #endregion

        #region Overrides

        public override void OnApplyTemplate() {
            // Restores saved state before the base template logic runs; the load flag keeps later
            // template applications from restoring again.
            LoadWindowState();
            base.OnApplyTemplate();
        }              

        private void UpdateCaptionHeight()
        {
            // Example: glass top 28 and resize top 8 give 20; when maximized, glass top 28 becomes
            // 36 and resize becomes 0, giving 36.
            this.CaptionHeight = this.ActualGlassBorderThickness.Top - this.ActualResizeBorderThickness.Top;
        }

        private void UpdateActualResizeBorderThickness(WindowState? state = null)
        {
            // Minimized matches neither branch, so the previous value is kept.
            if (state == null) state = this.WindowState;

            if (state == WindowState.Maximized && state != null)
            {
                this.ActualResizeBorderThickness = new Thickness(0.0);
            }
            else if (state == WindowState.Normal && state != null)
            {
                this.ActualResizeBorderThickness = this.ResizeBorderThickness;
            }
        }

        private void UpdateActualGlassBorderThickness(WindowState? state = null)
        {
            if (state == null) state = this.WindowState;

            if (state == WindowState.Maximized && state != null)
            {
                // Maximized windows get 8 extra on the top glass edge; the other sides keep
                // GlassBorderThickness.
                this.ActualGlassBorderThickness = new Thickness(this.GlassBorderThickness.Left, this.GlassBorderThickness.Top + 8.0, this.GlassBorderThickness.Right, this.GlassBorderThickness.Bottom);
            }
            else if (state == WindowState.Normal && state != null)
            {
                this.ActualGlassBorderThickness = this.GlassBorderThickness;
            }
        }
        #endregion

        /// <summary>
        /// Changing this affects every window whose settings manager has not been created yet;
        /// paths are built by plain concatenation, so the value needs its own trailing separator.
        /// </summary>
        public static string ConfigRootFolder
        {
            get {
                return _configRootFolder;
            }
            set
            {
                _configRootFolder = value;
            }
        }

        /// <summary>
        /// Must be set before the template is applied for loading to happen, and is checked again
        /// at close.
        /// </summary>
        public bool RememberWindowState
        {
            get;
            set;
        }

        private SettingManager _stateSettingManager;
        /// <summary>
        /// Set only when a load is attempted with RememberWindowState on, so state is restored at
        /// most once per instance.
        /// </summary>
        private bool _isLoadWinState = false;

        void LoadWindowState() {
            if (_isLoadWinState)
                return;
            
            if (RememberWindowState)
            {
                _isLoadWinState = true;
                if (_stateSettingManager == null)
                    _stateSettingManager = new SettingManager(ConfigRootFolder + @"WindowStates\" + this.GetType().ToString(), false);

                string state = _stateSettingManager.GetAttributeValue<string>("WindowState", "");
                // No saved state means the window keeps its own defaults.
                if (string.IsNullOrWhiteSpace(state))
                    return;
                // Enum.Parse throws ArgumentException if the stored text is not a WindowState
                // name; a saved Minimized is then opened as Normal.
                WindowState stateEnum = (WindowState)Enum.Parse(typeof(WindowState), state);
                if (stateEnum == WindowState.Minimized) stateEnum = WindowState.Normal;
                this.WindowState = stateEnum;
                // Position and size apply only to non-maximized windows; a stored 0 counts as
                // missing, so a window saved at Left 0 keeps its default Left.
                if (this.WindowState != WindowState.Maximized)
                {
                    double top = _stateSettingManager.GetAttributeValue<double>("Top", 0);
                    if (top != 0)
                        this.Top = top;
                    double left = _stateSettingManager.GetAttributeValue<double>("Left", 0);
                    if (left != 0)
                        this.Left = left;
                    double width = _stateSettingManager.GetAttributeValue<double>("Width", 0);
                    if (width != 0)
                        this.Width = width;
                    double height = _stateSettingManager.GetAttributeValue<double>("Height", 0);
                    if (height != 0)
                        this.Height = height;
                }
         
            }          
        }

        void SaveWindowState() {
            if (RememberWindowState)
            {
                // Closing while minimized leaves the previously saved state untouched.
                if (this.WindowState == WindowState.Minimized) return;
                if (_stateSettingManager == null)
                    _stateSettingManager = new SettingManager(ConfigRootFolder + @"WindowStates\" + this.GetType().ToString(), false);

                    // Values are written as ToString text, which LoadWindowState reads back
                    // through GetAttributeValue.
                    _stateSettingManager.SetAttributeValue("WindowState", this.WindowState.ToString());
                    _stateSettingManager.SetAttributeValue("Top", this.Top.ToString());
                    _stateSettingManager.SetAttributeValue("Left", this.Left.ToString());
                    _stateSettingManager.SetAttributeValue("Width", this.Width.ToString());
                    _stateSettingManager.SetAttributeValue("Height", this.Height.ToString());
                    _stateSettingManager.Save();
           
            }
        }
    }
}
