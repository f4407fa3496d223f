/*
 * Shows a one-line message bar with an optional detail text, a message type and a button set, all
 * reflected as visual states. ShowMessage stores the texts and options, then opens the bar in a
 * plain or modal state. For the Ok and None types in the plain state, a DispatcherTimer closes the
 * bar after AutoCloseDuration. Hovering stops that timer, and leaving restarts it. ResponseCommand
 * switches between simple and detail views, or, for a button result, closes the bar and raises
 * CommandExecuted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalvaNex.Controls
{
    public class MesTipBar : Control
    {
        /// <summary>
        /// Created on the first auto-closing open and reused for later messages.
        /// </summary>
        DispatcherTimer _timer;

        static MesTipBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MesTipBar), new FrameworkPropertyMetadata(typeof(MesTipBar)));
        }

        private OpenState _openState = OpenState.Closed;

        public MesTipBar()
        {
            // The field already starts as Closed, so this assignment changes nothing and triggers
            // no state update.
            OpenState = OpenState.Closed;
            IsTabStop = false;
            Focusable = false;

        }

        public event EventHandler Opened;
        public event EventHandler Closed;

        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        public RGBMesType MesType
        {
            get
            {
                return _mesType;
            }
            private set
            {
                _mesType = value;
                UpdateStates();
            }
        }

        public RGBMesButtons MesButtons
        {
            get
            {
                return _mesButtons;
            }
            private set
            {
                _mesButtons = value;
                UpdateStates();
            }
        }

        public OpenState OpenState
        {
            get
            {
                return _openState;
            }
            private set
            {
                // Skips UpdateStates when the state does not change. MesType and MesButtons have
                // no such check.
                if (_openState == value)
                    return;
                _openState = value;
                UpdateStates();
            }
        }
        #region dp

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(MesTipBar), new PropertyMetadata(Visibility.Visible));
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        private static readonly DependencyPropertyKey DetailButtonVisibilityKey =
            DependencyProperty.RegisterReadOnly("DetailButtonVisibility", typeof(Visibility), typeof(MesTipBar), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty DetailButtonVisibilityProperty =
            DetailButtonVisibilityKey.DependencyProperty;
        public Visibility DetailButtonVisibility
        {
            get { return (Visibility)GetValue(DetailButtonVisibilityProperty); }
            private set { SetValue(DetailButtonVisibilityKey, value); }
        }

        public static readonly DependencyProperty AutoCloseDurationProperty =
            DependencyProperty.Register("AutoCloseDuration", typeof(TimeSpan), typeof(MesTipBar), new PropertyMetadata(TimeSpan.FromSeconds(1.0)));
        public TimeSpan AutoCloseDuration
        {
            get { return (TimeSpan)GetValue(AutoCloseDurationProperty); }
            set { SetValue(AutoCloseDurationProperty, value); }
        }

        private static readonly DependencyPropertyKey MessageKey =
            DependencyProperty.RegisterReadOnly("Message", typeof(string), typeof(MesTipBar), new PropertyMetadata(""));
        public static readonly DependencyProperty MessageProperty =
            MessageKey.DependencyProperty;
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            private set { SetValue(MessageKey, value); }
        }

        private static readonly DependencyPropertyKey DetailMessageKey =
            DependencyProperty.RegisterReadOnly("DetailMessage", typeof(string), typeof(MesTipBar), new PropertyMetadata(""));
        public static readonly DependencyProperty DetailMessageProperty =
            DetailMessageKey.DependencyProperty;
        public string DetailMessage
        {
            get { return (string)GetValue(DetailMessageProperty); }
            private set { SetValue(DetailMessageKey, value); }
        }
        #endregion
        #region fields
        private RGBMesType _mesType;
        private RGBMesButtons _mesButtons;
        private ICommand _responseCommand;


        #endregion

        #region public method
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateStates(false);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Pausing on hover keeps an auto-closing message open while the user reads it.
            if (_timer != null)
                _timer.Stop();
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Restarts only for the auto-closing types and only in the plain Open state, so a bar
            // switched to its detail view stays open.
            if (MesType == RGBMesType.Ok || MesType == RGBMesType.None)
            {
                if (OpenState == OpenState.Open && _timer != null)
                    _timer.Start();
            }
        }

        public virtual void ShowMessage(
            string mes,
            string detailMes = "",
            RGBMesType mesType = RGBMesType.None,
            RGBMesButtons mesButtonOptions = RGBMesButtons.Ok,
            bool isMode = false)
        {
            Message = mes;
            DetailMessage = detailMes;
            // A whitespace-only detail text counts as absent and keeps the detail button
            // collapsed.
            DetailButtonVisibility = string.IsNullOrWhiteSpace(DetailMessage) ? Visibility.Collapsed : Visibility.Visible;
            // Each of these setters runs UpdateStates, so the type and button states are in place
            // before open changes the open state.
            MesType = mesType;
            MesButtons = mesButtonOptions;
            open(isMode);
        }

        public void CloseMessage()
        {
            close();
        }
        public ICommand ResponseCommand
        {
            get
            {
                if (_responseCommand == null)
                    _responseCommand = new ActionCommand(ExeCommand);
                return _responseCommand;
            }
        }

        private void ExeCommand(object para)
        {
            if (para == null) return;
            if (para.ToString() == "Detail")
            {
                // Only Open maps to DetailOpen. Any other state, including Closed, becomes
                // DetailOpenMode. "Simple" likewise returns DetailOpen to Open and anything else
                // to OpenMode.
                OpenState = OpenState == OpenState.Open ? OpenState.DetailOpen : OpenState.DetailOpenMode;
            }
            else if (para.ToString() == "Simple")
            {
                OpenState = OpenState == OpenState.DetailOpen ? OpenState.Open : OpenState.OpenMode;
            }
            else
            {
                RGBMesResult result;
                // Any other parameter must parse as an RGBMesResult name for the case-sensitive
                // TryParse. Unparsable text is ignored, and the bar stays open.
                if (para != null && Enum.TryParse(para.ToString(), out result))
                {
                    // The bar closes before subscribers hear the result, so a handler that calls
                    // ShowMessage opens a fresh message.
                    close();
                    if (this.CommandExecuted != null)
                        CommandExecuted(this, new CommandExecutedEventArgs(result));
                }
            }
        }
        #endregion
        #region protected method
        private void open(bool isMode)
        {
            // Enables input on the bar while it is shown. close disables it again so the hidden
            // bar does not catch clicks.
            IsHitTestVisible = true;
            OpenState = isMode ? OpenState.OpenMode : OpenState.Open;
            if (Opened != null)
                Opened(this, new EventArgs());

            // Stopping first means a new message starts a full countdown. In modal mode, or for
            // other types, the timer stays stopped.
            if (_timer != null)
                _timer.Stop();

            if (MesType == RGBMesType.Ok || MesType==RGBMesType.None)
            {
                if (!isMode)
                {
                    if (_timer == null)
                    {
                        _timer = new System.Windows.Threading.DispatcherTimer();
                        _timer.Interval = AutoCloseDuration;
                        _timer.Tick += _timer_Tick;
                    }
                    _timer.Start();
                }
            }
        }
        /// <summary>
        /// Closing once and stopping makes each Start fire at most once.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            close();
            _timer.Stop();
        }
        private void close()
        {
            IsHitTestVisible = false;
            OpenState = OpenState.Closed;
            if (this.Closed != null)
                this.Closed(this, new EventArgs());
        }
        /// <summary>
        /// Sets four independent state groups: open or modal, simple or detail, type and buttons.
        /// The last two build state names from enum names, so a type Ok needs a template state
        /// named MesTypeOk.
        /// </summary>
        protected void UpdateStates(bool useTransAction = true)
        {
            if (OpenState == OpenState.Closed)
                VisualStateManager.GoToState(this, "Closed", useTransAction);
            else if (OpenState == OpenState.Open || OpenState == OpenState.DetailOpen)
                VisualStateManager.GoToState(this, "Open", useTransAction);
            else
                VisualStateManager.GoToState(this, "OpenMode", useTransAction);

            if (OpenState == OpenState.DetailOpen || OpenState == OpenState.DetailOpenMode)
                VisualStateManager.GoToState(this, "DetailMes", useTransAction);
            else
                VisualStateManager.GoToState(this, "SimpleMes", useTransAction);

            VisualStateManager.GoToState(this, "MesType" + MesType.ToString(), useTransAction);

            VisualStateManager.GoToState(this, "MesButton" + MesButtons.ToString(), useTransAction);
        }


        #endregion

    }
}
