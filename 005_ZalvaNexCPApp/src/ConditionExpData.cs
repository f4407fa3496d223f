namespace ZalvaNex.CP.App {
    /// <summary>
    /// 指示一个自定义条件表达式的计算结果数据
    /// </summary>
    public struct ConditionExpData {
        /// <summary>
        /// 构造一个自定义条件表达式的计算结果，着应避免传回空引用
        /// </summary>
        /// <param name="result">计算结果的状态码</param>
        /// <param name="data">计算结果的数据</param>
        /// <param name="remarks">若发送错误，则为错误的原因</param>
        public ConditionExpData(int result = 0, string data = null, string remarks = null)
            : this() {
            // Every argument is optional, so new ConditionExpData() and this constructor with no
            // arguments give the same value: Result 0 with Data and Remarks null.
            this.Result = result;
            this.Data = data;
            this.Remarks = remarks;
        }

        /// <summary>
        /// 计算结果的状态码
        /// </summary>
        public int Result { get; private set; }
        /// <summary>
        /// 若发送错误，则为错误的原因
        /// </summary>
        public string Remarks { get; private set; }
        /// <summary>
        /// 计算结果的数据
        /// </summary>
        public string Data { get; private set; }
    }
}
