/*
 * Holds four text values for showing a plan result and raises a change notification through the
 * base class only when a setter receives text that differs from the stored value.
 */
using ZalvaNex;

namespace ZalvaNex.CP.App
{
	public class PlanResultView : NotifyPropertyChangedBase
	{
		public string TermDuration
		{
			get
			{
				return _termDuration;
			}
			set
			{
				// String equality compares contents, so assigning equal text raises no
				// notification.
				if (_termDuration == value)
				{
					return;
				}
				_termDuration = value;
				// The name passed must match the property name exactly, or listeners will not
				// react.
				base.RaisePropertyChanged("TermDuration");
			}
		}

		public string EndTerm
		{
			get
			{
				return _endTerm;
			}
			set
			{
				if (_endTerm == value)
				{
					return;
				}
				_endTerm = value;
				base.RaisePropertyChanged("EndTerm");
			}
		}

		public string Result
		{
			get
			{
				return _result;
			}
			set
			{
				if (_result == value)
				{
					return;
				}
				_result = value;
				base.RaisePropertyChanged("Result");
			}
		}

		public string Data
		{
			get
			{
				return _data;
			}
			set
			{
				if (_data == value)
				{
					return;
				}
				_data = value;
				base.RaisePropertyChanged("Data");
			}
		}

		/// <summary>
		/// The getters return empty strings, not null, until a setter assigns something else.
		/// </summary>
		private string _termDuration = "";

		private string _endTerm = "";

		private string _result = "";

		private string _data = "";
	}
}
