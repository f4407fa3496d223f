/*
 * Menu bar that takes the default style keyed by its own type and wraps each generated item in a
 * SplitMenuItem.
 */
using System.Windows;
using System.Windows.Controls;


namespace ZalvaNex.Controls
{
	public class RGBMenu : Menu
	{
		static RGBMenu()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RGBMenu),
				new FrameworkPropertyMetadata(typeof(RGBMenu)));
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new SplitMenuItem();
		}
	}
}
