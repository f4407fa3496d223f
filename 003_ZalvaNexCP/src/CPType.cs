namespace ZalvaNex.CP
{
    //彩票类型
    public enum CPType
    {
        /// <summary>
        /// Each lottery type carries an explicit number, so values must not be renumbered or
        /// reused; a name with no matching member breaks any code that reads the number as CPType.
        /// </summary>
        cqssc = 1,              //重庆时时彩
        jxssc = 2,              //江西时时彩
        hljssc = 3,             //黑龙江时时彩
        tjssc = 4,              //天津时时彩
        /// <summary>
        /// Members without a trailing comment keep their number all the same, so new types are
        /// added after the highest value, 33.
        /// </summary>
        hnssc = 5,
        fjssc = 6,              //福建时时彩
        xjssc = 7,              //新疆时时彩
        ssq = 8,                //双色球
        cjdlt = 9,              //超级大乐透
        fc3d = 10,              //福彩3D
        pls = 11,               //排列三
        ssl = 12,               //时时乐
        plw = 13,               //排列五
        qxc = 14,               //七星彩
        qlc = 15,               //七乐彩
        tc22x5 = 16,            //2元赛车
        /// <summary>
        /// Several members share the same comment text; the member name, not the comment, tells
        /// them apart.
        /// </summary>
        sd11x5 = 17,            //十一运夺金
        jx11x5 = 18,            //十一运夺金
        gd11x5 = 19,            //广东十一运夺金
        cq11x5 = 20,            //重庆十一运夺金
        sdqyh = 21,             //验德群英会
        hnjlc = 22,             //湖南经济彩
        js11x5 = 23,            //十一运夺金
        gdklsf = 24,            //广东快乐十分
        gxklsf = 25,            //广西快乐十分
        tjklsf = 26,            //天津快乐十分
        pks = 27,               //PC蛋蛋
        jsks = 28,              //江苏骰宝
        ah11x5 = 29,            //十一运夺金
        hbks = 30,               //河北快三
        jlks = 31,              //吉林快三
        kl8 = 32,
        cqklsf = 33,             //重庆快乐10分
    }
}
