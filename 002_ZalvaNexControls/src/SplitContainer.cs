/*
 * Hosts two elements in a templated control whose layout is driven by visual states. The
 * SplitState value is sent to the VisualStateManager twice: as a state of the same name, and as a
 * Horizontal or Vertical state chosen by whether that name begins with "Hor". The two elements
 * come from FirstChild and SecondChild, which XAML content fills through the Children collection.
 * States are reapplied when the template is applied, when SplitState changes and when
 * UpdateSplitStateCommand runs; a SplitState change also raises SplitStateChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Lets XAML content go straight into Children, which passes it on to the two child properties.
    /// </summary>
    [ContentProperty("Children")]
    public class SplitContainer: Control
    {
        private ICommand _updateSplitStateCommand;
        /// <summary>
        /// Defaults to HorCenter, so a new control starts in the HorCenter and Horizontal states.
        /// </summary>
        public static readonly DependencyProperty SplitStateProperty =
            DependencyProperty.Register("SplitState", typeof(SplitState), typeof(SplitContainer),
            new PropertyMetadata(SplitState.HorCenter, OnSplitStateChanged));

        public static readonly DependencyProperty FirstChildProperty =
            DependencyProperty.Register("FirstChild", typeof(UIElement), typeof(SplitContainer),
            new PropertyMetadata(null, OnFirstChildChanged));

        public static readonly DependencyProperty SecondChildProperty =
            DependencyProperty.Register("SecondChild", typeof(UIElement), typeof(SplitContainer),
            new PropertyMetadata(null, OnSecondChildChanged));

        /// <summary>
        /// All four scroll bar visibility properties default to Disabled.
        /// </summary>
        public static readonly DependencyProperty FirstVScrollBarVisibilityProperty =
            DependencyProperty.Register("FirstVScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SplitContainer),
            new PropertyMetadata(ScrollBarVisibility.Disabled));

        public static readonly DependencyProperty FirstHScrollBarVisibilityProperty =
            DependencyProperty.Register("FirstHScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SplitContainer),
            new PropertyMetadata(ScrollBarVisibility.Disabled));

        public static readonly DependencyProperty SecondVScrollBarVisibilityProperty =
           DependencyProperty.Register("SecondVScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SplitContainer),
           new PropertyMetadata(ScrollBarVisibility.Disabled));

        public static readonly DependencyProperty SecondHScrollBarVisibilityProperty =
            DependencyProperty.Register("SecondHScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SplitContainer),
            new PropertyMetadata(ScrollBarVisibility.Disabled));

        /// <summary>
        /// Defaults: one star for VerSplitPostion and 200 pixels for HorSplitPostion.
        /// </summary>
        public static readonly DependencyProperty VerSplitPostionProperty =
            DependencyProperty.Register("VerSplitPostion", typeof(GridLength), typeof(SplitContainer),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        public static readonly DependencyProperty HorSplitPostionProperty =
            DependencyProperty.Register("HorSplitPostion", typeof(GridLength), typeof(SplitContainer),
            new PropertyMetadata(new GridLength(200, GridUnitType.Pixel)));

        static SplitContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitContainer),
                new FrameworkPropertyMetadata(typeof(SplitContainer)));
        }

        /// <summary>
        /// The container itself takes no keyboard focus and is skipped in tab order.
        /// </summary>
        public SplitContainer()
        {
            IsTabStop = false;
            this.Focusable = false;
        }

        #region Property Change Event

        /// <summary>
        /// Passes the change to the protected virtual instance method, so subclasses can extend the
        /// response.
        /// </summary>
        private static void OnSplitStateChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            (s as SplitContainer).OnSplitStateChanged(e);
        }

        private static void OnFirstChildChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSecondChildChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region CLR Accessor Properties

        /// <summary>
        /// Gets or sets current split state of the child
        /// @default:SplitState.HorCenter
        /// </summary>
        public SplitState SplitState
        {
            get { return (SplitState)GetValue(SplitStateProperty); }
            set { SetValue(SplitStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the left child
        /// </summary>
        public UIElement FirstChild
        {
            get { return GetValue(FirstChildProperty) as UIElement; }
            set { SetValue(FirstChildProperty, value); }
        }

        /// <summary>
        /// Gets or sets the right child
        /// </summary>
        public UIElement SecondChild
        {
            get { return GetValue(SecondChildProperty) as UIElement; }
            set { SetValue(SecondChildProperty, value); }
        }

        public ScrollBarVisibility FirstVScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(FirstVScrollBarVisibilityProperty); }
            set { SetValue(FirstVScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility FirstHScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(FirstHScrollBarVisibilityProperty); }
            set { SetValue(FirstHScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility SecondVScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(SecondVScrollBarVisibilityProperty); }
            set { SetValue(SecondVScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility SecondHScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(SecondHScrollBarVisibilityProperty); }
            set { SetValue(SecondHScrollBarVisibilityProperty, value); }
        }

        public GridLength VerSplitPostion
        {
            get { return (GridLength)GetValue(VerSplitPostionProperty); }
            set { SetValue(VerSplitPostionProperty, value); }
        }

        public GridLength HorSplitPostion
        {
            get { return (GridLength)GetValue(HorSplitPostionProperty); }
            set { SetValue(HorSplitPostionProperty, value); }
        }
        /// <summary>
        /// XAML content: the first element becomes FirstChild, the second SecondChild.
        /// </summary>
        public Collection<UIElement> Children
        {
            get
            {
                // Created on first access and then kept for the life of the control.
                if (_children == null) _children = new SplitChildren(this);
                return _children;
            }
        }
        private SplitChildren _children;

        private class SplitChildren : Collection<UIElement>
        {
            private readonly SplitContainer _owner;
            public SplitChildren(SplitContainer owner) { _owner = owner; }
            /// <summary>
            /// After every insertion the first two items are read again, so FirstChild is always
            /// item 0 and SecondChild is item 1 or null. Adding A gives First A and Second null;
            /// adding B then sets Second to B; inserting C at index 0 afterwards makes First C and
            /// Second A. Items past the second affect neither property.
            /// </summary>
            protected override void InsertItem(int index, UIElement item)
            {
                base.InsertItem(index, item);
                _owner.FirstChild = this[0];
                _owner.SecondChild = Count > 1 ? this[1] : null;
            }
        }
        #endregion

        #region Commands

        public ICommand UpdateSplitStateCommand
        {
            get
            {
                if (_updateSplitStateCommand==null)
                {
                    // Created once and cached, so bindings get the same instance on every read.
                    _updateSplitStateCommand = new ActionCommand(UpdateSplitState, null);
                }
                return _updateSplitStateCommand;
            }
        }
        #endregion

        #region Others

        public event EventHandler SplitStateChanged;

        /// <summary>
        /// Applies the states once the template is built, so the new template matches the current
        /// SplitState.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateStates();
        }

        protected virtual void OnSplitStateChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateStates();
            if (SplitStateChanged != null)
            {
                SplitStateChanged(this,new EventArgs());
            }
        }

        /// <summary>
        /// Update the visual states of the control
        /// </summary>
        private void UpdateStates()
        {
            // Transitions are off, so the template jumps straight to the new state. For HorCenter
            // the two calls select "HorCenter" and "Horizontal"; a value not starting with "Hor"
            // selects "Vertical".
            VisualStateManager.GoToState(this, SplitState.ToString(), false);
            VisualStateManager.GoToState(this,
                SplitState.ToString().StartsWith("Hor") ? Orientation.Horizontal.ToString() :
                Orientation.Vertical.ToString(), false);
        }

        private void UpdateSplitState(object parameter)
        {
            // A null parameter is ignored. Otherwise its string form must name a SplitState
            // member, case-sensitively, or be numeric; anything else is ignored.
            if (parameter == null)
            {
                return;
            }
            SplitState splitState;
            if (Enum.TryParse<SplitState>(parameter.ToString(),out splitState))
            {
                SplitState = splitState;
                // Setting an equal value triggers no property change callback, so the states are
                // reapplied here explicitly; when the value did change, this second call targets
                // the same states again.
                UpdateStates();
            }
        }
        #endregion
    }
}
