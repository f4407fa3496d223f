/*
 * Generates arrangements of distinct values within each group, each unit owning one slot of a
 * shared byte array and linked to its neighbours through Prev and Next. All units of a group share
 * one mark array of candidate values, in which a taken value is replaced by byte.MaxValue.
 * InitData fills the first arrangement. GoNextData returns a unit's value to the pool, takes the
 * next free larger value, refills later units with the smallest free values, and carries to Prev
 * when nothing larger is free.
 */
namespace ZalvaNex.CP.App
{
    public class GroupDataUnit_DistrinctPermutation
    {
        byte[] _data;

        /// <summary>
        /// 本单元内部独特数据项标记
        /// </summary>
        byte[] _dataMark;

        int _index;
        NumberDuring _dataDuring;

        /// <summary>
        /// 判断当前单元是否为组首数据源单元
        /// </summary>
        bool _isGroupFirst;

        /// <summary>
        /// 初始化GroupDataUnit_DistrinctPermutation类实例
        /// </summary>
        /// <param name="data">最终生成数据的数组</param>
        /// <param name="index">此数据单元所负责生成的项在数组中的索引位置</param>
        /// <param name="dataDuring">项数值的取值范围</param>
        public GroupDataUnit_DistrinctPermutation(byte[] data, int index, NumberDuring dataDuring, bool isGroupFirst)
        {
            this._data = data;
            this._index = index;
            this._dataDuring = dataDuring;
            this._isGroupFirst = isGroupFirst;
        }

        public GroupDataUnit_DistrinctPermutation Prev { get; set; }

        public GroupDataUnit_DistrinctPermutation Next { get; set; }

        /// <summary>
        /// 对数据执行初始化动作
        /// 对源头数字作最开始的初始化动作
        /// </summary>
        public void InitData()
        {
            // Prev is set up first, so groups are initialised from the head forward. Calling this
            // on a unit sets up every group whose first unit is this one or an earlier one.
            if (Prev != null)
            {
                Prev.InitData();
            }
            if (_isGroupFirst)
            {
                // Entry i holds MinValue + i, so a range of 1..5 gives the array {1,2,3,4,5}.
                _dataMark = new byte[_dataDuring.MaxValue - _dataDuring.MinValue + 1];
                for (int i = 0; i < _dataMark.Length; i++)
                {
                    _dataMark[i] = (byte)(_dataDuring.MinValue + i);
                }

                _data[_index] = _dataDuring.MinValue;
                _dataMark[0] = byte.MaxValue;//最小的数字用掉了
                if (Next != null)
                {
                    Next.InitData(_dataMark);
                }
            }
        }

        /// <summary>
        ///  对数据执行初始化动作
        /// </summary>
        private void InitData(byte[] dataMark)
        {
            if (!_isGroupFirst)
            {
                _dataMark = dataMark;
                // Each following unit takes one above its predecessor and marks that value taken.
                // With range 1..5 and three units, data becomes {1,2,3} and the marks become
                // {255,255,255,4,5}. The offset into the mark array uses this unit's own MinValue.
                _data[_index] = (byte)(_data[_index - 1] + 1);
                _dataMark[_data[_index] - _dataDuring.MinValue] = byte.MaxValue;
                if (Next != null)
                {
                    Next.InitData(dataMark);
                }
            }
        }

        /// <summary>
        /// 执行数据改变动作
        /// </summary>
        public bool GoNextData()
        {
            //数据处理完成，第一步是把当前数据恢复进标记数组中
            byte value = _data[_index];
            // The current value is released first, so later units can reuse it after a carry.
            _dataMark[value - _dataDuring.MinValue] = value;

            //从上一次选择位置的下一个值开始
            for (int i = (value - _dataDuring.MinValue + 1); i < _dataMark.Length; i++)
            {
                // For example, over 1..4 with three units at {1,2,4}: the last unit frees 4 and
                // finds nothing above it, so the carry goes to the middle unit. That unit frees 2
                // and takes 3, and the last unit then takes the lowest free value, 2, giving
                // {1,3,2}.
                if (_dataMark[i] != byte.MaxValue)
                {
                    _data[_index] = _dataMark[i];//得到新的值
                    _dataMark[i] = byte.MaxValue;//将此数字从标识中排除
                    if (Next == null) //如果是最后一个单元
                    {
                        return true;
                    }
                    else
                    {
                        return Next.GoNextData_B();
                    }
                }
            }

            //对于没有下一个的情况，判定是否还存在上一级
            if (Prev == null)
            {
                return false;
            }
            else
            {
                return Prev.GoNextData();
            }
        }

        private bool GoNextData_B()
        {
            if (_isGroupFirst)
            {
                // A group's first unit restarts at its minimum and marks entry 0 as taken.
                _data[_index] = _dataDuring.MinValue;
                _dataMark[0] = byte.MaxValue;
                if (Next == null) //如果是最后一个单元
                {
                    return true;
                }
                else
                {
                    return Next.GoNextData_B();
                }
            }
            else
            {
                // Any other unit takes the smallest free value in the pool. It returns false when
                // every entry is taken.
                for (int i = 0; i < _dataMark.Length; i++)
                {
                    if (_dataMark[i] != byte.MaxValue)
                    {
                        _data[_index] = _dataMark[i];
                        _dataMark[i] = byte.MaxValue;
                        if (Next == null) //如果是最后一个单元
                        {
                            return true;
                        }
                        else
                        {
                            return Next.GoNextData_B();
                        }
                    }
                }
            }
            return false;
        }
    }//end class-GroupDataUnit_DistrinctPermutation
}//end namespace-ZalvaNex.CP.App
