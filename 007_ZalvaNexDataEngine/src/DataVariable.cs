/*
 * Named slot holding the DataVector that evaluation currently reads. The name is required, while
 * Data is reassigned per row and may be null.
 */
using System;

namespace ZalvaNex.DataEngine
{
    public class DataVariable
    {
        public DataVariable(string name)
        {
            this.Name = name;
            if (string.IsNullOrEmpty(Name)) throw new NullReferenceException("name不可为空字符串或者null");
        }
        public string Name { get; private set; }
        public DataVector Data { get; set; }
        public override string ToString()
        {
            if (Data != null) return Name + "：" + Data.ToString();
            return Name;
        }
    }
}
