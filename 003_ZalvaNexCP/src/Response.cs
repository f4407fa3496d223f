/*
 * Result wrappers: ResultBase holds a status code and a message, and each subclass adds a payload.
 */
namespace ZalvaNex.CP
{
	public class ResultBase
	{
		public ResultBase()
		{
			// Until a caller sets them, Result is -1 and Remarks holds a system-error message.
			Result = -1;
            Remarks = "系统错误";
		}
		public int Result { get; set; }                 //0失败 1成功
		public string Remarks { get; set; }
	}

	/// <summary>
	/// 普通结果
	/// </summary>
	public class ResultObject : ResultBase
	{
		public object DataObject { get; set; }
	}

    /// <summary>
    /// 用户完整信息响应
    /// </summary>
    public class ResultUserExtendInfo : ResultBase
    {
        public UserExtendInfo Data { get; set; }
    }
}
