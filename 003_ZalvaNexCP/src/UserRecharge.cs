using System;

namespace ZalvaNex.CP
{
    /// <summary>
    /// 充值信息
    /// </summary>
    public class UserRechargeInfo
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 管理员
        /// </summary>
        public string AdminName { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal Cost { get; set; }

        /// <summary>
        /// 充值时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 充值来源
        /// </summary>
        public string SourceID { get; set; }

        /// <summary>
        /// 充值方式
        /// </summary>
        public string Source { get; set; }
    }

    /// <summary>
    /// 充值订单信息
    /// </summary>
    public class UserRechargeOrder
    {
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 付款
        /// </summary>
        public decimal Cost { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// 财付通交易号
        /// </summary>
        public string TenPayOrderID { get; set; }

        /// <summary>
        /// 对应的充值账单ID
        /// </summary>
        public string RechargeID { get; set; }
    }
}
