using System;

namespace ZalvaNex
{
    /// <summary>
    /// 通用事件参数，一个集合作为单个参数传入时位于 Param[0]
    /// </summary>
    public class RGBEventArgs : EventArgs
    {
        /// <summary>
        /// A single object[] argument becomes Param itself. Any other collection, such as a List,
        /// ends up at Param[0].
        /// </summary>
        public RGBEventArgs(params object[] param)
        {
            this.Param = param;
        }

        public object[] Param { get; private set; }
    }

    /// <summary>
    /// 值变更事件参数
    /// </summary>
    public class RGBValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as given, with no copy made.
        /// </summary>
        public RGBValueChangedEventArgs(object newValue, object oldValue)
        {
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }

        public object NewValue { get; private set; }

        public object OldValue { get; private set; }
    }
}
