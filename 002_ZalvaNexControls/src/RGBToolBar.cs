/*
 * Toolbar whose template may hold a settings button; OnApplyTemplate finds it by name and forwards
 * its clicks as the AskSetting event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
	public class RGBToolBar : ToolBar
	{
		/// <summary>
		/// Defaults to Collapsed.
		/// </summary>
		public static readonly DependencyProperty SettingButtonVisibilityProperty =
			DependencyProperty.Register(
				"SettingButtonVisibility",
				typeof(Visibility),
				typeof(RGBToolBar),
				new PropertyMetadata(Visibility.Collapsed));

		private Button _settingButton;

		public event EventHandler AskSetting;

		public Visibility SettingButtonVisibility
		{
			get
			{
				return (Visibility)GetValue(SettingButtonVisibilityProperty);
			}
			set
			{
				SetValue(SettingButtonVisibilityProperty, value);
			}
		}

		static RGBToolBar()
		{
			
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RGBToolBar),
				new FrameworkPropertyMetadata(typeof(RGBToolBar)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A template can be applied more than once, so the handler is detached from the
			// previous button before the reference is replaced.
			if (_settingButton != null)
			{
				_settingButton.Click -= _settingButton_Click;
			}

			// Null when the template has no Button named PART_SettingButton, and then AskSetting
			// is never raised.
			_settingButton = Template.FindName("PART_SettingButton", this) as Button;

			if (_settingButton != null)
			{
				_settingButton.Click += _settingButton_Click;
			}
		}

		private void _settingButton_Click(object sender, RoutedEventArgs e)
		{
			if (AskSetting != null)
			{
				AskSetting(this, new EventArgs());
			}
		}
	}
}
