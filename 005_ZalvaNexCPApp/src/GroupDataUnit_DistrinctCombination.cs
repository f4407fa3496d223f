/*
 * Generates strictly increasing values along a chain of units, each unit owning one slot of a
 * shared byte array and linked to its neighbours through Prev and Next. The first unit of each
 * group restarts at its own minimum instead of following its predecessor. InitData fills the first
 * candidate. Each GoNextData call then produces the next candidate, carrying leftward like an
 * odometer, and returns false once the head can rise no further.
 */
namespace ZalvaNex.CP.App
{
    public class GroupDataUnit_DistrinctCombination
    {
        byte[] _data;
        int _index;
        NumberDuring _dataDuring;

        /// <summary>
        /// 判断当前单元是否为组首数据源单元
        /// </summary>
        bool _isGroupFirst;
        public GroupDataUnit_DistrinctCombination(byte[] data, int index, NumberDuring dataDuring, bool isGroupFirst)
        {
            this._data = data;
            this._index = index;
            this._dataDuring = dataDuring;
            this._isGroupFirst = isGroupFirst;
        }

        public GroupDataUnit_DistrinctCombination Prev { get; set; }

        public GroupDataUnit_DistrinctCombination Next { get; set; }

        public void InitData()
        {
            // From any unit, InitData walks back to the head, and the head fills every slot
            // forward through GoNextData_B.
            if (Prev != null)
            {
                Prev.InitData();
            }
            else
            {
                GoNextData_B();
            }
        }

        public bool GoNextData()
        {
            if (_data[_index] < _dataDuring.MaxValue)
            {
                _data[_index]++;
                if (Next == null)
                {
                    return true;
                }
                else
                {
                    // After this slot steps up, every later slot restarts one above its
                    // predecessor; if they no longer fit below MaxValue, the carry passes on.
                    return Next.GoNextData_B() || (Prev != null && Prev.GoNextData());
                }
            }
            else
            {
                // A unit already at its maximum passes the carry to Prev. When the head is at its
                // maximum, the enumeration ends.
                if (Prev == null)
                {
                    return false;
                }
                else
                {
                    return Prev.GoNextData();
                }
            }
        }

        private bool GoNextData_B()
        {
            if (_isGroupFirst)
            {
                _data[_index] = _dataDuring.MinValue;
            }
            else
            {
                // The predecessor's value is read from slot _index - 1. With a maximum of 4, a
                // predecessor of 4 leaves no room and the method returns false, while a
                // predecessor of 2 gives 3.
                if (_data[_index - 1] >= _dataDuring.MaxValue) return false;
                _data[_index] = (byte)(_data[_index - 1] + 1);
            }

            if (Next == null) //如果是最后一个单元
            {
                return true;
            }
            else
            {
                return Next.GoNextData_B();
            }
        }
    }//end class-GroupDataUnit_DistrinctCombination
}//end namespace-ZalvaNex.CP.App
