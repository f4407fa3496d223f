namespace ZalvaNex
{
    /// <summary>
    /// 操作结果：状态码、数据与说明
    /// </summary>
    public class ObjectResult
    {
        public ObjectResult()
        {
        }

        public ObjectResult(int result, object data = null, string remarks = null)
        {
            this.Result = result;
            this.Data = data;
            this.Remarks = remarks;
        }

        /// <summary>
        /// The meaning is set by the producer; plan checks use int.MaxValue for a hit and 0 for a
        /// miss.
        /// </summary>
        public int Result { get; set; }

        public object Data { get; set; }

        public string Remarks { get; set; }
    }
}
