using System;

namespace ZalvaNex.CP
{
    /// <summary>
    /// 平台服务信息
    /// </summary>
    public class PlatformServiceInfo
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 代理价格
        /// </summary>
        public decimal AgentPrice { get; set; }

        /// <summary>
        /// 代理提成
        /// </summary>
        public decimal PAgentCost { get; set; }

        /// <summary>
        /// 代理提成
        /// </summary>
        public decimal PPAgentCost { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// The service name is returned so list controls and string formatting show the name
        /// instead of the type name; it can be null when ServiceName is not set.
        /// </summary>
        public override string ToString()
        {
            // A null ServiceName gives a null string here, so callers that concatenate or measure
            // it must allow for null.
            return ServiceName;
        }
    }

    /// <summary>
    /// 服务购买信息
    /// </summary>
    public class ServiceOrder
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
        /// 服务ID
        /// </summary>
        public int ServiceID { get; set; }

        /// <summary>
        /// 付款
        /// </summary>
        public decimal Cost { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public DateTime SubscribeTime { get; set; }

        /// <summary>
        /// 服务到期时间
        /// </summary>
        public DateTime? Expiration { get; set; }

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
        /// 自动续费服务号
        /// </summary>
        public string SubscriptionID { get; set; }
    }

    /// <summary>
    /// 服务销售统计信息
    /// </summary>
    public class ServiceSaleInfo
    {
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 代理
        /// </summary>
        public string AgentName { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// 成本
        /// </summary>
        public decimal Cost { get; set; }

        /// <summary>
        /// 销售价格
        /// </summary>
        public decimal SalePrice { get; set; }

        /// <summary>
        /// 代理等级
        /// </summary>
        public int AgentLevel { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public DateTime SubscribeTime { get; set; }

        /// <summary>
        /// 服务到期时间
        /// </summary>
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}
