namespace GoldTrade.Common
{
    /// <summary>
    /// Bus command codes run from 100001 upward and must stay unique; 100008 is not assigned in
    /// this class.
    /// </summary>
    public class CommandBusDefine
    {
        /// <summary>
        /// 客户端加载完基本信息完波
        /// </summary>
        public const int cdbTradeBasicInfoClick = 100001;

        /// <summary>
        /// 客户端选择了行情列表中的合约以后
        /// </summary>
        public const int cdbQtnIndexClick = 100002;

        /// <summary>
        /// 网关状态切换波
        /// </summary>
        public const int cdbGateWayStatusChange = 100003;

        /// <summary>
        /// 系统状态改变波
        /// </summary>
        public const int cdbSysStatusChange = 100004;

        /// <summary>
        /// 客户被强制退出波
        /// </summary>
        public const int cdbCustForceOut = 100005;
        /// <summary>
        /// 网关推送消息波
        /// </summary>
        public const int cdbGataWayPushMessage = 100006;
        /// <summary>
        /// 行情号指数变化
        /// </summary>
        public const int cdbQtnIndexChange = 100007;
        /// <summary>
        /// 行情网关登录
        /// </summary>
        public const int cdbQtnGateWayLogined = 100009;


    }
}
