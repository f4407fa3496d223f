using System;

namespace ZalvaNex.CP
{
    /// <summary>
    /// ATM取现请求信息
    /// </summary>
    public class ATMApplyInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 取现金额
        /// </summary>
        public decimal Fund { get; set; }

        /// <summary>
        /// 取现银行卡
        /// </summary>
        public BankCardInfo BankCard { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 处理管理员
        /// </summary>
        public string AdminName { get; set; }

        /// <summary>
        /// 拨款备注
        /// </summary>
        public string DealRemarks { get; set; }

        /// <summary>
        /// 拨款时间
        /// </summary>
        public DateTime? DealTime { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int State { get; set; }
    }

    /// <summary>
    /// 银行卡信息
    /// </summary>
    public class BankCardInfo
    {
        /// <summary>
        /// 银行卡账号
        /// </summary>
        public string CardID { get; set; }

        /// <summary>
        /// 银行类型
        /// </summary>
        public int BankType { get; set; }
    }
}
