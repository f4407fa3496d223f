using System;

namespace ZalvaNex.CP
{
    /// <summary>
    /// 平台用户信息
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户密码
        /// </summary>
        public string UserPwd { get; set; }

        /// <summary>
        /// 用户支付密码
        /// </summary>
        public string UserPayPwd { get; set; }

        /// <summary>
        /// 账户余额
        /// </summary>
        public decimal Fund { get; set; }

        /// <summary>
        /// 冻结金额
        /// </summary>
        public decimal FrozenFund { get; set; }

        /// <summary>
        /// 状态（0：禁止 1：可用 2：试用 3：代理商）
        /// </summary>
        public DataState State { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime RegisterTime { get; set; }

        /// <summary>
        /// QQ
        /// </summary>
        public string QQ { get; set; }

        /// <summary>
        /// 电话号码
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string Email { get; set; }
    }

    /// <summary>
    /// 用户专属信息
    /// </summary>
    public class UserExtendInfo : UserInfo
    {
        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime? LatestLoginTime { get; set; }
        /// <summary>
        /// 最后登录IP
        /// </summary>
        public string LatestLoginIP { get; set; }
        /// <summary>
        /// 接入服务器名称
        /// </summary>
        public string LatestLoginAppServer { get; set; }
        /// <summary>
        /// 服务到期时间
        /// </summary>
        public DateTime? ServiceExpiration { get; set; }
    }
}
