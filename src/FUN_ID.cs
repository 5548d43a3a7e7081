namespace GoldTrade.Common
{
    /// <summary>
    /// 网关推送功能号
    /// </summary>
    public enum FUN_ID
    {
        /// <summary>
        /// Compared against field 3 of each push row in GateWayCom.OnReadPushData.
        /// </summary>
        FID_HeartBeat_Test = 20800,     //心跳测试
        FID_QuoteSnap_Push = 20801,     //行情快照推送
        FID_MarketStatus_Push = 20802,  //市场状态推送
        FID_AnNounce_Push = 20803,      //公告推送
        FID_SysMsg_Push = 20804,        //系统消息推送
        FID_ForceExit_Push = 20805,     //强制退出推送
        FID_Server_StatusPush = 20806,  //服务器状态推送
    }

    /// <summary>
    /// 服务器状态
    /// </summary>
    public enum SERVER_STATUS
    {
        SERVER_STATUS_STOPSVR = 0,      //服务器停止
    }
}
