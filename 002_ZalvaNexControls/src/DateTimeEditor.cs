/*
 * A DatePicker whose SelectedDataTime reads and writes the same value as SelectedDate.
 */
using System;
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    public class DateTimeEditor : DatePicker
    {
        /// <summary>
        /// 选中的日期
        /// </summary>
        public DateTime? SelectedDataTime
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }
    }
}
