using System;
using System.Collections.Generic;

namespace ZalvaNex.CP
{
    /// <summary>
    /// 结果类 - 用户资金明细
    /// </summary>
    public class ResultUserFundChangeInfos : ResultBase
    {
        /// <summary>
        /// 数据
        /// </summary>
        public List<UserFundChangeInfo> Data { get; set; }
        /// <summary>
        /// 总记录数
        /// </summary>
        public int ItemCount { get; set; }
        /// <summary>
        /// 盈亏
        /// </summary>
        public float Profit { get; set; }
    }

    /// <summary>
    /// 结果类 - 代理
    /// </summary>
    public class ResultAgentInfos : ResultBase
    {
        /// <summary>
        /// 数据
        /// </summary>
        public List<AgentInfo> Data { get; set; }
        /// <summary>
        /// 总记录数
        /// </summary>
        public int ItemCount { get; set; }
    }

    /// <summary>
    /// 结果类 - 服务详情
    /// </summary>
    public class ResultServiceSaleDetailInfo: ResultBase
    {
        /// <summary>
        /// 数据
        /// </summary>
        public ServiceSaleInfo Data { get; set; }
        /// <summary>
        /// 登录历史
        /// </summary>
        public List<UserLoginInfo> LoginHistory { get; set; }
        /// <summary>
        /// 总记录数
        /// </summary>
        public int ItemCount { get; set; }
    }

    /// <summary>
    /// 用户资金变动信息
    /// </summary>
    public class UserFundChangeInfo
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 资金变动金额
        /// </summary>
        public float Fund { get; set; }
        /// <summary>
        /// 剩余金额
        /// </summary>
        public float RemainFund { get; set; }
        /// <summary>
        /// 事件ID
        /// </summary>
        public int EventID { get; set; }
        /// <summary>
        /// 事件
        /// </summary>
        public string Event { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 代理信息
    /// </summary>
    public class AgentInfo:UserInfo
    {
        /// <summary>
        /// 抽水
        /// </summary>
        public float DisCount { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 代理类型
        /// </summary>
        public string AgentType { get; set; }
        /// <summary>
        /// 服务等级
        /// </summary>
        public string ServiceRank { get; set; }
        /// <summary>
        /// 官网
        /// </summary>
        public string Website { get; set; }

        /// <summary>
        /// 父账户用户名
        /// </summary>
        public string PAgentName { get; set; }

        /// <summary>
        /// 代理等级
        /// </summary>
        public int AgentLevel { get; set; }
    }

    /// <summary>
    /// 代理扩展信息
    /// </summary>
    public class AgentExtendInfo : AgentInfo
    {
        /// <summary>
        /// 最近一次登录时间
        /// </summary>
        public DateTime? LatestLoginTime { get; set; }
        /// <summary>
        /// 最近一次登录的IP
        /// </summary>
        public string LatestLoginIP { get; set; }
        /// <summary>
        /// 最近一次登录的服务器
        /// </summary>
        public string LatestLoginAppServer { get; set; }
        /// <summary>
        /// 服务到期时间
        /// </summary>
        public DateTime? ServiceExpiration { get; set; }
    }


    /// <summary>
    /// 用户登录信息对象
    /// </summary>
    public class UserLoginInfo
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 服务器ID
        /// </summary>
        public int ServiceID { get; set; }
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime LoginTime { get; set; }
        /// <summary>
        /// 登录IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 应用服务器
        /// </summary>
        public string AppServer { get; set; }
    }
}
