// Stand-in for Fluent.Ribbon's RibbonWindow: a Window whose glass, resize border and caption height are applied through WPF's WindowChrome.
using System;
using System.Windows;
using System.Windows.Shell;

namespace Fluent
{
    public class RibbonWindow : Window
    {
        public static readonly DependencyProperty GlassBorderThicknessProperty = DependencyProperty.Register("GlassBorderThickness", typeof(Thickness), typeof(RibbonWindow), new FrameworkPropertyMetadata(new Thickness(8d, 28d, 8d, 8d)));
        public static readonly DependencyProperty ResizeBorderThicknessProperty = DependencyProperty.Register("ResizeBorderThickness", typeof(Thickness), typeof(RibbonWindow), new FrameworkPropertyMetadata(new Thickness(8d)));
        public static readonly DependencyProperty CaptionHeightProperty = DependencyProperty.Register("CaptionHeight", typeof(double), typeof(RibbonWindow), new FrameworkPropertyMetadata(20d));

        public event EventHandler FrameStateUpdating;

        public Thickness GlassBorderThickness
        {
            get { return (Thickness)GetValue(GlassBorderThicknessProperty); }
            set { SetValue(GlassBorderThicknessProperty, value); }
        }

        public Thickness ResizeBorderThickness
        {
            get { return (Thickness)GetValue(ResizeBorderThicknessProperty); }
            set { SetValue(ResizeBorderThicknessProperty, value); }
        }

        public double CaptionHeight
        {
            get { return (double)GetValue(CaptionHeightProperty); }
            set { SetValue(CaptionHeightProperty, value); }
        }

        protected virtual Thickness GetExtendGlassThickness()
        {
            return GlassBorderThickness;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            UpdateFrameState(true);
        }

        /// <summary>Raises FrameStateUpdating, then applies the frame; force rebuilds the chrome instead of updating it.</summary>
        public void UpdateFrameState(bool force)
        {
            FrameStateUpdating?.Invoke(this, EventArgs.Empty);
            WindowChrome chrome = force ? null : WindowChrome.GetWindowChrome(this);
            if (chrome == null) WindowChrome.SetWindowChrome(this, chrome = new WindowChrome());
            chrome.GlassFrameThickness = GetExtendGlassThickness();
            chrome.ResizeBorderThickness = ResizeBorderThickness;
            chrome.CaptionHeight = CaptionHeight;
        }
    }
}
