/*
 * Serves as one position of an odometer-style counter over a shared byte array. Units are chained
 * through Prev and Next, each owns one index, and each steps its value through its range, carrying
 * into Prev when it wraps.
 */
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 缩水类
    /// </summary>
    public class GroupDataUnit_RepeatPermutation
    {
        private byte[] _data;

        private int _index;

        private NumberDuring _dataDuring;

        /// <summary>
        /// 是否为分组的开头
        /// </summary>
        private bool _isGroupFirst;

        public GroupDataUnit_RepeatPermutation(byte[] data, int index, NumberDuring dataDuring, bool isGroupFirst)
        {
            _data = data;
            _index = index;
            _dataDuring = dataDuring;
            _isGroupFirst = isGroupFirst;
        }

        public GroupDataUnit_RepeatPermutation Prev { set; get; }
        public GroupDataUnit_RepeatPermutation Next { set; get; }

        /// <summary>
        /// Called on the last unit, this sets every position back to its MinValue by walking
        /// through Prev.
        /// </summary>
        public void InitData()
        {
            _data[_index] = _dataDuring.MinValue;
            if (Prev != null) Prev.InitData();
        }

        /// <summary>
        /// Increments this position, or resets it to MinValue and carries into Prev; at MaxValue
        /// the first unit returns false instead. Two positions over 0..1 step 00, 01, 10, 11 and
        /// then stop.
        /// </summary>
        public bool GoNextData()
        {
            if (_data[_index] < _dataDuring.MaxValue)
            {
                _data[_index]++;
                return true;
            }
            else
            {
                if (Prev == null) return false;
                _data[_index] = _dataDuring.MinValue;
                return Prev.GoNextData();
            }
        }


    }
}
