/*
 * Provides attached properties that any element can carry: a string-to-string language resource
 * table and an error flag, for styles or triggers to read. It also reports the machine's WPF
 * rendering tier. Two helpers parse colour strings into Color values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ZalvaNex.Controls
{
	public static class StyleService
	{
		/// <summary>
		/// Registered without metadata, so the default value is null until a dictionary is set.
		/// </summary>
		public static readonly DependencyProperty LanguageResourcesProperty =
			DependencyProperty.RegisterAttached("LanguageResources", typeof(Dictionary<string,string>), typeof(StyleService), null);

		/// <summary>
		/// 是否出错
		/// </summary>
		public static readonly DependencyProperty HasErrorProperty =
			DependencyProperty.RegisterAttached("HasError", typeof(bool), typeof(StyleService),
				new PropertyMetadata(false));

		/// <summary>
		/// 客户端支持的显示能力(wpf依赖了directx)
		/// </summary>
		public static int MachineRenderCapability
		{
			// RenderCapability.Tier keeps the tier in its high word; shifting by 16 yields 0, 1 or
			// 2.
			get { return RenderCapability.Tier >> 16; }
		}

		/// <summary>
		/// 获取当前控件根据语言资源
		/// </summary>
		public static Dictionary<string,string> GetLanguageResources(DependencyObject obj)
		{
			return (Dictionary<string,string>)obj.GetValue(LanguageResourcesProperty);
		}

		/// <summary>
		/// 设置当前控件根据语言资源
		/// </summary>
		public static void SetLanguageResources(DependencyObject obj, Dictionary<string,string> value)
		{
			obj.SetValue(LanguageResourcesProperty, value);
		}

		/// <summary>
		/// 获取是否出错
		/// </summary>
		public static bool GetHasError(DependencyObject obj)
		{
			return (bool)obj.GetValue(HasErrorProperty);
		}

		/// <summary>
		/// 设置是否出错
		/// </summary>
		public static void SetHasError(DependencyObject obj, bool value)
		{
			obj.SetValue(HasErrorProperty, value);
		}

		/// ARGB 从#FFFFFFFF这样的字符串转Color
		public static Color GetColor(string rgbString)
		{
			Color clr = new Color();
			// Removes every '#', so "#FF0000" and "FF0000" parse alike. A null string throws here.
			rgbString = rgbString.Replace("#", "");
			// Eight hex digits are read as AARRGGBB, so "80FF0000" gives A=128, R=255, G=0, B=0.
			if (rgbString.Length == 8)
			{
				 clr.A = Convert.ToByte(rgbString.Substring(0, 2), 16);
				 clr.R = Convert.ToByte(rgbString.Substring(2, 2), 16);
				 clr.G = Convert.ToByte(rgbString.Substring(4, 2), 16);
				 clr.B = Convert.ToByte(rgbString.Substring(6, 2), 16);
			}
			else if (rgbString.Length == 6)
			{
				// Six digits are treated as fully opaque RRGGBB.
				clr.A = 255;
				clr.R = Convert.ToByte(rgbString.Substring(0, 2), 16);
				clr.G = Convert.ToByte(rgbString.Substring(2, 2), 16);
				clr.B = Convert.ToByte(rgbString.Substring(4, 2), 16);
			}

			// Any other length returns the default Color, all channels 0, which is fully
			// transparent. Non-hex digits make Convert.ToByte throw.
			return clr;
		}

		//从string RGB，得到Color 
		public static Color GetColorFromRGB(string rgbString)
		{
			Color clr = new Color();
			// Empty parts are dropped, so "255,,0,0" still yields three values. Fewer than three
			// values makes the indexing below throw.
			string[] strArr=rgbString.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
            // Alpha is always opaque; a fourth value, if present, is ignored.
            clr.A = 255;
            // Each part is parsed as decimal, so "255, 128, 0" works, but a value above 255 throws
            // OverflowException.
            clr.R = Convert.ToByte(strArr[0]);
            clr.G = Convert.ToByte(strArr[1]);
            clr.B = Convert.ToByte(strArr[2]);
			return clr;
		}
	}
}
