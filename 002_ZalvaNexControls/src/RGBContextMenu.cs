/*
 * Context menu that takes the default style keyed by its own type and wraps each generated item in
 * a SplitMenuItem container.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
	public class RGBContextMenu : ContextMenu
	{
		static RGBContextMenu()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RGBContextMenu),
				new FrameworkPropertyMetadata(typeof(RGBContextMenu)));
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new SplitMenuItem();
		}
	}
}
