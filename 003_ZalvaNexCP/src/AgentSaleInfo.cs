/*
 * Holds one agent sale record: the creator's nickname and user name, the service sold, its
 * purchase cost and sale price, the agent level and the creation time.
 */
using System;

namespace ZalvaNex.CP
{
    /// <summary>
    /// Every member is a plain auto-property with no checks, so null strings and any decimal or
    /// level value are accepted as given.
    /// </summary>
    public class AgentSaleInfo
    {
        /// <summary>实例ID</summary>
        public string ID { get; set; }

        /// <summary>(创建人).昵称</summary>
        public string AgentName { get; set; }

        /// <summary>(创建人).UserName</summary>
        public string UserName { get; set; }

        /// <summary>服务名称</summary>
        public string ServiceName { get; set; }

        /// <summary>价格（采购成本）</summary>
        public decimal Cost { get; set; }

        /// <summary>价格（销售）</summary>
        public decimal SalePrice { get; set; }

        /// <summary>服务商级别，1 / 2 / 3 会员 ， 4 / 5 服务商</summary>
        public int AgentLevel { get; set; }

        /// <summary>创建时间</summary>
        public DateTime CreateTime { get; set; }

        /// <summary>备注</summary>
        public string Remarks { get; set; }
    }
}
