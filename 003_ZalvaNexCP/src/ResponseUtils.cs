/*
 * Typed response classes that each extend ResultBase, so every one has Result and Remarks plus a
 * Data payload. Data is a single record in some classes and a List in others. Most list responses
 * also carry ItemCount, and two of them add a float Profit.
 */
using System.Collections.Generic;

namespace ZalvaNex.CP
{
    /// <summary>
    /// 服务购买信息响应
    /// </summary>
    public class ResultPlatformServiceInfo : ResultBase
    {
        public PlatformServiceInfo Data { get; set; }
    }

    /// <summary>
    /// 服务列表响应
    /// </summary>
    public class ResultPlatformServiceInfos : ResultBase
    {
        public List<PlatformServiceInfo> Data { get; set; }
    }

    /// <summary>
    /// 服务销售记录响应
    /// </summary>
    public class ResultServiceSaleInfos : ResultBase
    {
        public List<ServiceSaleInfo> Data { get; set; }
        /// <summary>
        /// ItemCount is its own property and is not worked out from Data.Count, so nothing here
        /// keeps the two in step.
        /// </summary>
        public int ItemCount { get; set; }
        public float Profit { get; set; }
    }

    /// <summary>
    /// 充值信息响应
    /// </summary>
    public class ResultUserRechargeInfos : ResultBase
    {
        public List<UserRechargeInfo> Data { get; set; }
        public int ItemCount { get; set; }
        public float Profit { get; set; }
    }

    /// <summary>
    /// 请求取现明细响应
    /// </summary>
    public class ResultATMApplyInfos : ResultBase
    {
        public List<ATMApplyInfo> Data { get; set; }
        public int ItemCount { get; set; }
    }

    /// <summary>
    /// 用户列表响应
    /// </summary>
    public class ResultUserInfos : ResultBase
    {
        public List<UserInfo> Data { get; set; }
        public int ItemCount { get; set; }
    }

    /// <summary>
    /// 银行卡信息响应
    /// </summary>
    public class ResultBankCardInfo : ResultBase
    {
        /// <summary>
        /// Data is a single BankCardInfo, with a card number and an int bank type, not a list.
        /// </summary>
        public BankCardInfo Data { get; set; }
    }
}
