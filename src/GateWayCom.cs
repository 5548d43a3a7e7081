/*
 * Wraps a native gateway client library through P/Invoke and keeps the client's whole session
 * state in public static fields: connection ids, credentials, connection status and the request
 * counter. Init fills an init-parameter struct with two callback delegates, turns it into bytes
 * for the native init, starts the library and reads the machine's MAC and IP. GateWayLogin builds
 * a pipe-delimited login command from the static fields and opens a connection. SendToServer turns
 * a one-column DataTable into a request and follows multi-packet replies until done. The native
 * side calls OnStatusChange and OnReadPushData, which update shared lists in Global and dispatch
 * command-bus messages, and Final closes the three connections and stops the library.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
using Kingstar.Core;

namespace GoldTrade.Common
{
    /// <summary>
    /// Holds no instance state; every caller and every native callback reads and writes the same
    /// static fields, so a value such as custno or g_qqbh changed in one place is seen by the next
    /// login command or request header built anywhere.
    /// </summary>
    public static class GateWayCom
    {
        /// <summary>
        /// 登录类型
        /// </summary>
        private enum LOGIN_TYPE
        {
            /// <summary>
            /// The numeric value of the chosen member is written into the login command by
            /// gen_LoginCmd, and QTN_LOGIN (2) is the only value that selects the shorter command
            /// format without certification and operator fields.
            /// </summary>
            TEST_LOGIN = 0,
            TRADE_LOGIN,
            QTN_LOGIN,
        }

        /// <summary>
        /// 服务器类型
        /// </summary>
        private enum SERVER_TYPE
        {
            /// <summary>
            /// SendToServer and GetSpxPackHead only test for TRADE_SERVER (0); any other number,
            /// QTN_SERVER included, selects the quote connection and the quote credentials.
            /// </summary>
            TRADE_SERVER = 0,
            QTN_SERVER,
        }

        /// <summary>
        /// 连接状态
        /// </summary>
        private enum KSI_CONNECTION_STATUS
        {
            /// <summary>
            /// Status codes as the native library reports them to OnStatusChange; in this code only
            /// CS_LOGINED is compared, to re-register quote subscriptions after the quote
            /// connection logs in again.
            /// </summary>
            CS_UNINITIALIZED = 0,/* 未初始化 */
            CS_STOPPED = 1,/* 未启动 */
            CS_DISCONNECTED = 2,/* 连接已断开 */
            CS_CONNECTED = 3,/* 已连接,未登录 */
            CS_EXCHANGEKEY = 4,/* 加密交换成功，可以登录 */
            CS_LOGINED = 5,/* 已登录 */
            CS_RECONNECTING = 6,/* 正在重连 */
        } 

        /// <summary>
        /// Signature the native library calls when a connection's status changes; an instance is
        /// placed in the init struct and marshalled as a function pointer.
        /// </summary>
        public delegate void TOnStatusChange_M(Int32 ConnectionID, Int32 OldStatus, Int32 NewStatus) ;

        /// <summary>
        /// Signature for pushed data: the native side passes a pointer to its buffer and a byte
        /// count, and OnReadPushData copies that many bytes into a managed string before parsing.
        /// </summary>
        public delegate void TOnReadPushData_M(Int32 ConnectionID,
                 [MarshalAs(UnmanagedType.SysInt)]//对应的就是IntPtr类型
                IntPtr pBuf, Int32 iLength);


        /// <summary>
        /// Only Init fills this, from the native MAC query; it appears twice in every login command
        /// and as the first field after "R" in every request header, so before Init those places
        /// are formatted empty.
        /// </summary>
        public static string mac;
        /// <summary>
        /// Only Init fills this, from the native IP query; it is used in the login command and in
        /// no request header.
        /// </summary>
        public static string ip;

        /// <summary>
        /// 服务器信息
        /// </summary>
        public static tagServerEntry _tagSerInfo;

        /// <summary>
        /// 证件类型字典
        /// </summary>
        public static MyDictionary m_certTypeDict = new MyDictionary();

        //公共变量
        /// <summary>
        /// 交易客户号
        /// </summary>
        public static string custno = "";

        /// <summary>
        /// 操作员
        /// </summary>
        public static string corpOper = "";

        /// <summary>
        /// 密码
        /// </summary>
        public static string password = "";

        /// <summary>
        /// 客户姓名
        /// </summary>
        public static string custName = "";

        /// <summary>
        /// 交易日期
        /// </summary>
        public static string tradeDate = "";

        public static string preLogInDate = "";

        public static string preLogInTime = "";

        public static string preLogInIP = "";

        public static string loginInfo = "";

        /// <summary>
        /// Quote account number; used instead of custno in the quote login command and in headers
        /// for any request not sent to the trade server.
        /// </summary>
        public static string qtnCustNo = "";

        /// <summary>
        /// Quote password; used like qtnCustNo, and MaskSecret hides it when it sits between pipes
        /// in a logged request.
        /// </summary>
        public static string qtnPassword = "";

        /// <summary>
        /// Sent in both login command formats and masked in logged requests alongside password and
        /// qtnPassword.
        /// </summary>
        public static string sCommuPassword = "";
        /// <summary>
        /// 用户名/邮箱/手机号
        /// </summary>
        public static string sCertificationType = "";
        /// <summary>
        /// 证书
        /// </summary>
        public static string sCertification = "";

        /// <summary>
        /// 帐户类型
        /// </summary>
        public static string sAccountType = "";

        /// <summary>
        /// 准入标志
        /// </summary>
        public static string sAccessFlag = "";
        
        /// <summary>
        /// Connection ids 0, 1 and 2 are handed to every native call as ConnectionID;
        /// OnStatusChange tells connections apart by comparing against these fields, and Final
        /// closes all three.
        /// </summary>
        public static int g_TradeCon = 0;

        /// <summary>
        /// Id of the quote connection; a status change to CS_LOGINED on this id triggers quote push
        /// re-registration.
        /// </summary>
        public static int g_QtnCon = 1;

        /// <summary>
        /// Id of the test connection; SendToServer routes every request here while _bUseTestCon is
        /// true, whatever server type was asked for.
        /// </summary>
        public static int g_TestCon = 2;

        /// <summary>
        /// 自定义包头
        /// </summary>
        public static int g_qqbh = 1;

        /// <summary>
        /// 交易网关连接状态
        /// </summary>
        public static int g_TradeConStatus = 0;

        /// <summary>
        /// 行情网关连接状态
        /// </summary>
        public static int g_QtnConStatus = 0;

        /// <summary>
        /// Set by Init to true only when the native init call returns 0.
        /// </summary>
        public static bool bInit = false;

        public static bool bLogin = false;

        public static int _cmLogInCount = 0;


        /// <summary>
        /// 前置开户标志
        /// </summary>
        public static string _cmOpenFlag = "0";

        /// <summary>
        /// 使用测试网关
        /// </summary>
        public static bool _bUseTestCon = false;

        public static string _seat_no = "";

        public static string _trade_code = "";

        public static string _cust_flag = "";
        
        /// <summary>
        /// 营业部代码
        /// </summary>
        public static string YYBDM = "";

        /// <summary>
        /// 委托方式
        /// </summary>
        public static string ENTRUST_TYPE = "WSWT";

        /// <summary>
        /// 客户端最新版本
        /// </summary>
        public static string latestVersion = "V1.0";

        /// <summary>
        /// 行情查询区间(天数)
        /// </summary>
        public static int _qryRegion = 30;

        public static string _subFPFlag = "0";
        /// <summary>
        /// 新股认购标志
        /// </summary>
        public static string frznCommiFlag = "";

        /// <summary>
        /// 连接状态回调
        /// </summary>
        public static TOnStatusChange_M StatusChange = new TOnStatusChange_M(OnStatusChange);

        /// <summary>
        /// 推送数据回调
        /// </summary>
        public static TOnReadPushData_M RecvPushData = new TOnReadPushData_M(OnReadPushData);

        /// <summary>
        /// SendToServer holds this for the whole multi-packet exchange, so follow-up requests from
        /// one call are not interleaved with another call's requests and the g_qqbh increments in
        /// GetSpxPackHead happen one at a time.
        /// </summary>
        private static readonly object sendLock = new object();

        /// <summary>
        /// IP is marshalled inline as a fixed 20-byte ANSI array followed by the int port, which
        /// makes each entry 24 bytes when copied into a tagServerEntry buffer.
        /// </summary>
        public struct tagServerInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string IP;
            public int Port;
        }

        /// <summary>
        /// Pack = 1 removes padding, so StructToBytes yields the exact byte image handed to
        /// KSI_Open_M and KSI_TestServer_M: 4 + 3 × 24 + 4 + 24 + 100 + 100 = 304 bytes. Field
        /// order and sizes must stay in step with what the native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct tagServerEntry
        {
            public int nServerIndex;
            public tagServerInfo Server1;
            public tagServerInfo Server2;
            public tagServerInfo Server3;
            public int ProxyType;
            public tagServerInfo Proxy;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string ProxyUser;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string ProxyPass;
        }

        /// <summary>
        /// Init fills this, sets nSize to its own marshalled size and passes the bytes to
        /// KSI_InitSystem_M; the two delegate fields and two IntPtr fields are pointer-sized, so
        /// the total differs between 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct tag_KSI_INI_PARA_M
        {
            public int nSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string szAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string szAppVersion;
            public int nDebugLevel;
            public int dwTimeOut;
            public int nPingInterval;
            public int nPingTimeOut;
            public int nPingFailure;
            public int bEnablePushData;
            public int nPushDataQueueSize;
            public int nDataQueueSize;
            public int bSingleLineMode;
            /// <summary>
            /// Init assigns the static StatusChange and RecvPushData instances here; because static
            /// fields keep those delegates reachable for the life of the program, the function
            /// pointers the native side keeps and calls later stay valid.
            /// </summary>
            public TOnStatusChange_M pOnStatusChange;
            public TOnReadPushData_M pOnReadPushData;
            public IntPtr pWriteLog;
            public IntPtr pWriteBinLog;
            public int bIsGate;
            public int nConnectionCount;
        }

        #region DllImport
        /// <summary>
        /// Raw native entry points; buffers passed as byte arrays are filled by the native side
        /// with zero-terminated text, and the managed overloads further down wrap most of them to
        /// return decoded strings and log traffic.
        /// </summary>
        [DllImport("KSInterMG.dll")]

        public static extern Int32 KSI_InitSystem_M([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] p);

        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_Start_M();

        /// <summary>
        /// ret_row receives the reply to the login command; the managed overload supplies a
        /// 256-byte buffer and the same fixed timeout constant as the other wrappers.
        /// </summary>
        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_Open_M(Int32 ConnectionID,
                                               byte[] pServerEntry,
                                               Int32 EncryptMethod,
                                               [MarshalAs(UnmanagedType.LPStr)] string CA_Key,
                                               Int32 CA_KeySize,
                                               [MarshalAs(UnmanagedType.LPStr)] string    p,
                                               [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
                                                     byte[] ret_row,
                                                  IntPtr hEvent1,
                                                  UInt32 dwTimeOut);

        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_ChangeLoginCmd_M(Int32 ConnectionID, [MarshalAs(UnmanagedType.LPStr)] string    LoginCmd);

        /// <summary>
        /// Sends one request on an open connection and fills ret_row with the reply; the managed
        /// overload supplies a 512-byte buffer.
        /// </summary>
        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_SendToServer_M(Int32 ConnectionID, Int32 nFunctionNo,
                   [MarshalAs(UnmanagedType.LPStr)] string    p,
                   [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
                   byte[] ret_row,
                   IntPtr hEvent1,
                   UInt32 dwTimeOut);

        /// <summary>
        /// buferLen is the length reported to the native side, which may be smaller than the array
        /// actually passed by the managed overload.
        /// </summary>
        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_ReceivePushData_M(Int32 ConnectionID,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
                byte[] ret_row,
             Int32 buferLen,
             IntPtr hEvent1 ,
             UInt32 dwTimeOut);

        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_Close_M(Int32 ConnectionID);

        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_Stop_M();

        /// <summary>
        /// Fills the buffer with the text for an error code returned by the other calls; every
        /// failure path in this class uses it with a 1024-byte buffer.
        /// </summary>
        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_GetErrorMessage_M(Int32 ErrorID,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
                 byte[] ErrorMsgBuffer,
              Int32 iMsgBufferSize);


        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_GetMacAddress_M(
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
                 byte [] macAddress);

        [DllImport("KSInterMG.dll")]
        public static extern Int32 KSI_GetIPAddress_M([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
                 byte[] ipAddress);

        [DllImport("KSInterMG.dll")]
        public static extern Int32  KSI_GetConnectionStatus_M(int ConnectionID);

        /// <summary>
        /// GateWayTest calls this with a 5000 timeout value and the 304-byte image of a
        /// tagServerEntry.
        /// </summary>
        [DllImport("KSInterMG.dll")]
        public static extern Int32  KSI_TestServer_M(Int32 ConnectionID,byte[] pServerEntry,UInt32 dwTimeOut);

        #endregion

        /// <summary>
        /// Marshals any blittable-by-layout struct into a new byte array: it allocates an unmanaged
        /// block of Marshal.SizeOf bytes, marshals the struct into it, copies the block out and
        /// frees it. The false argument tells StructureToPtr the fresh block holds nothing to
        /// release first.
        /// </summary>
        public static byte[] StructToBytes(object structObj)
        {
            //得到结构体的大小

            int size = Marshal.SizeOf(structObj);
            //创建byte数组
            byte[] bytes = new byte[size];

            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间
            Marshal.StructureToPtr(structObj, structPtr, false);
            //从内存空间拷贝到byte数组
            Marshal.Copy(structPtr, bytes, 0, size);

            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            //返回byte数组
            return bytes;
        }  

        //指针转换为string
        private static string ByteToString(byte[] values)
        {
            // Decodes the bytes before the first zero as GB2312; for example {0x41, 0x42, 0, …}
            // gives "AB" and a buffer starting with 0 gives "". A buffer with no zero byte
            // anywhere returns null, which every wrapper then hands back to its caller.
            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i] == 0)
                {
                    return Encoding.GetEncoding("GB2312").GetString(values, 0, i);
                }
            }
            return null;
        }

        //日志中隐藏密码
        private static string MaskSecret(string text)
        {
            // Null or empty text is returned unchanged so the Replace calls below never run on it.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            string[] secrets = { password, qtnPassword, sCommuPassword };
            foreach (string secret in secrets)
            {
                if (!string.IsNullOrEmpty(secret))
                {
                    // Only a secret framed by pipes on both sides is masked, matching how
                    // gen_LoginCmd and GetSpxPackHead place passwords: with password "abc",
                    // "R|x|abc|y|" becomes "R|x|******|y|". Empty secrets are skipped because
                    // masking "||" would hide every empty field.
                    text = text.Replace("|" + secret + "|", "|******|");
                }
            }
            return text;
        }

        //发送请求
        public static Int32 KSI_Open_M(
                                    int ConnectionID,
                                    byte[] pServerEntry,
                                    int EncryptMethod,
                                    string CA_Key,
                                    int CA_KeySize,
                                    string p,
                                    out string ret_row
            )
        {
            // Calls the raw overload with no CA event, decodes the reply up to its first zero byte
            // and logs the masked request and the decoded reply; the native return code is passed
            // through unchanged.
            byte[] buf = new byte[256];
            Int32 nRet = KSI_Open_M(
                                    ConnectionID,
                                    pServerEntry,
                                    EncryptMethod,
                                    CA_Key,
                                    CA_KeySize,
                                    p,
                                    buf,
                                    IntPtr.Zero, /* hEvent1 - 暂不支持 */
                                    0xfffffffe /*dwTimeOut*/);


            // ret_row is set before logging, so the caller still gets the reply even when logging
            // throws and the exception is rethrown below.
            ret_row = ByteToString(buf);
            //记日志
            try 
            {
                LoggingService.Info("发送请求:" + MaskSecret(p));
                LoggingService.Info("收到应答:" + ret_row);
            }
            catch (System.Exception x)
            {
                throw x;
            }
            return nRet;
        }

        /// <summary>
        /// Same pattern as the KSI_Open_M wrapper, with a 512-byte reply buffer: the native return
        /// code is returned as is, ret_row holds the text before the first zero byte, and the
        /// masked request and the reply are logged.
        /// </summary>
        public static Int32 KSI_SendToServer_M(
                                    int ConnectionID, 
                                    int nFunctionNo,
                                    string p,
                                    out string ret_row
             )
        {
            byte[] buf = new byte[512];
            Int32 nRet = KSI_SendToServer_M(ConnectionID, 
                                    nFunctionNo,
                                    p,
                                    buf,
                                    IntPtr.Zero, /* hEvent1 - 暂不支持 */
                                    0xfffffffe /*dwTimeOut*/);
            ret_row = ByteToString(buf);
            //记日志
            try
            {
                LoggingService.Info("发送请求:" + MaskSecret(p));
                LoggingService.Info("收到应答:" + ret_row);
            }
            catch (System.Exception x)
            {
                throw x;
            }
            return nRet;
        }

        public static Int32 KSI_ReceivePushData_M(
                                 Int32 ConnectionID,
                                out string ret_row,
                                Int32 bufLen
                )
        {
            // The array is at least 8192 bytes while the native side is told bufLen; with bufLen
            // 100 the array is 8192 bytes long and the native call is given 100. Nothing is logged
            // here.
            byte[] buf = new byte[Math.Max(bufLen, 8192)];
            Int32 nRet = KSI_ReceivePushData_M(
                                    ConnectionID,
                                    buf,
                                    bufLen,
                                    IntPtr.Zero, /* hEvent1 - 暂不支持 */
                                    0xfffffffe /*dwTimeOut*/);
            ret_row = ByteToString(buf);
            return nRet;
        }

        /// <summary>
        /// Allocates exactly iMsgBufferSize bytes; a message filling the whole buffer without a
        /// zero byte decodes to null. The decoded message is logged every time.
        /// </summary>
        public static Int32 KSI_GetErrorMessage_M(
                                                 Int32 ErrorID,
                                                 out string ErrorMsgBuffer,
                                                 Int32 iMsgBufferSize
                )
        {
            byte[] buf = new byte[iMsgBufferSize];

            Int32 nRet = KSI_GetErrorMessage_M(ErrorID, buf, iMsgBufferSize);
            ErrorMsgBuffer = ByteToString(buf);
            LoggingService.Info("收到应答:" + ErrorMsgBuffer);
            return nRet;
        }

        /// <summary>
        /// Uses a 256-byte buffer; Init stores the result in the static mac field.
        /// </summary>
        public static Int32 KSI_GetMacAddress_M(out string macAddress)
        {
            byte[] buf = new byte[256];
            Int32 nRet = KSI_GetMacAddress_M(buf);
            macAddress =  ByteToString(buf);
            return nRet;
        }

        /// <summary>
        /// Uses a 256-byte buffer; Init stores the result in the static ip field.
        /// </summary>
        public static Int32 KSI_GetIPAddress_M(out string ipAddress)
        {
            byte[] buf = new byte[256];
            Int32 nRet = KSI_GetIPAddress_M(buf);
            ipAddress = ByteToString(buf);
            return nRet;
        }

        //推送状态改变
        public static void OnStatusChange(int ConnectionID, int OldStatus, int NewStatus)
        {
            // The two checks are independent and compare against the current values of g_TradeCon
            // and g_QtnCon; a change on the test connection or any other id is not recorded
            // anywhere.
            if (ConnectionID == g_TradeCon)
            {
                g_TradeConStatus = NewStatus;
            }
            // After the quote connection reaches CS_LOGINED (5), for example on reconnect, the
            // market subscriptions are sent again through RegQtnPush.
            if (ConnectionID == g_QtnCon)
            {
                g_QtnConStatus = NewStatus;
                if (NewStatus == (int)KSI_CONNECTION_STATUS.CS_LOGINED)
                {
                    //断线重连,登录成功,重罝行情推送
                    try
                    {
                        // Registration runs only once the command bus is up, and any exception is
                        // caught here so nothing propagates back into the native caller.
                        if (CommandBusService.Initialized)
                        {
                            RegQtnPush();
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                }
            }     
        }
        //收到推送消息
        public static void OnReadPushData(int ConnectionID,
                                   [MarshalAs(UnmanagedType.SysInt)]//对应的就是IntPtr类型
                                   IntPtr pBuf, Int32 iLength)
        {
            // One callback can carry several records separated by zero bytes, so the copied text
            // is split on '\0' and blank pieces are skipped; each record is a pipe-separated row
            // whose field 3 is the function id that selects the case below.
            String szPushData = Marshal.PtrToStringAnsi(pBuf, iLength);
            String[] szRows = szPushData.Split('\0');
            foreach (String szRow in szRows)
            {
                String hsRow = szRow.ToString().Trim();
                if (hsRow != "")
                {
                    String[] szFields = hsRow.Split('|');
                    PushData pushData = new PushData();
                    // A row whose field 3 is not an integer makes Convert throw, which ends
                    // processing of the remaining rows in this callback.
                    pushData.reqType = Convert.ToInt32(szFields[3].ToString());
                    pushData.data = hsRow;
                    switch (pushData.reqType)
                    {
                        // Heartbeat rows are dropped without being recorded in g_PushData.
                        case (int)FUN_ID.FID_HeartBeat_Test:
                            continue;
                        case (int)FUN_ID.FID_QuoteSnap_Push:
                            {
                                // For spot rows field 9 is overwritten with field 10 before
                                // parsing, so if such a row reaches the generic branch below,
                                // PreSettle and PreClose receive the same value.
                                if (szFields[8] == Global.SPOT)
                                {
                                    szFields[9] = szFields[10];
                                }
                                //延期补偿
                                if (szFields[8] == Global.FUTURES)
                                {
                                    // Futures rows keep only instrument id, name, market and four
                                    // lot counts from fields 18, 20, 22 and 24, the same positions
                                    // the generic branch reads as BidLot1 to BidLot4.
                                    TMDQuote quo = new TMDQuote();
                                    quo.InstID = szFields[6];
                                    quo.Name = szFields[7];
                                    quo.MarketName = szFields[8];
                                    quo.lvol0 = Convert.ToInt32(szFields[18]);
                                    quo.lvol1 = Convert.ToInt32(szFields[20]);
                                    quo.lvol2 = Convert.ToInt32(szFields[22]);
                                    quo.lvol3 = Convert.ToInt32(szFields[24]);
                                    lock (Global.g_DeliveryQuote)
                                    {
                                        bool bExist = false;
                                        // The loop does not stop at the first match, so every
                                        // entry with this InstID is replaced; a row for an unknown
                                        // instrument is appended after the loop.
                                        for (int i = 0; i < Global.g_DeliveryQuote.Count; ++i)
                                        {
                                            if (Global.g_DeliveryQuote[i].InstID.CompareTo(quo.InstID) == 0)
                                            {
                                                Global.g_DeliveryQuote[i] = quo;
                                                bExist = true;
                                            }
                                        }
                                        if (!bExist)
                                        {
                                            Global.g_DeliveryQuote.Add(quo);
                                        }
                                    }
                                }
                                else if (szFields[8] == Global.MinQuote)
                                {
                                    //秒行情
                                    MinQuote quo = new MinQuote();
                                    // A first row for an instrument adds an entry carrying only
                                    // the InstID from this row; price, amount, volume and time
                                    // from fields 14, 43, 37 and 46 are copied only when an entry
                                    // for that InstID already exists.
                                    quo.InstID = szFields[6];
                                    bool bExist = false;
                                    for (int i = 0; i < Global.g_MinQuote.Count; ++i)
                                    {
                                        if (Global.g_MinQuote[i].InstID.CompareTo(quo.InstID) == 0)
                                        {
                                            quo = Global.g_MinQuote[i];
                                            quo.Price = Convert.ToDouble(szFields[14].ToString());
                                            quo.Amount = Convert.ToDouble(szFields[43].ToString());
                                            quo.Volume = Convert.ToInt32(szFields[37].ToString());
                                            quo.time = szFields[46];
                                            Global.g_MinQuote[i] = quo;
                                            bExist = true;
                                        }
                                    }
                                    if (!bExist)
                                    {
                                        Global.g_MinQuote.Add(quo);
                                    }
                                }
                                else
                                {
                                    //其他
                                    TGenQuote quo = new TGenQuote();
                                    // Fields sit at fixed positions: 9 to 16 are prices, then bid
                                    // price and lot pairs start at 17 and ask pairs at 27, so
                                    // level n bid price is field 15 + 2n and its lot field 16 +
                                    // 2n; for level 3 that is fields 21 and 22.
                                    quo.InstID = szFields[6];
                                    quo.Name = szFields[7];
                                    quo.MarketName = szFields[8];
                                    quo.PreSettle = Convert.ToDouble(szFields[9].ToString()); //昨结算
                                    quo.PreClose = Convert.ToDouble(szFields[10].ToString()); //昨收盘
                                    quo.Open = Convert.ToDouble(szFields[11].ToString());
                                    quo.High = Convert.ToDouble(szFields[12].ToString());
                                    quo.Low = Convert.ToDouble(szFields[13].ToString());
                                    quo.Last = Convert.ToDouble(szFields[14].ToString());
                                    quo.Close = Convert.ToDouble(szFields[15].ToString());
                                    quo.Settle = Convert.ToDouble(szFields[16].ToString());
                                    quo.Bid1 = Convert.ToDouble(szFields[17].ToString());
                                    quo.BidLot1 = Convert.ToInt32(szFields[18].ToString());
                                    quo.Bid2 = Convert.ToDouble(szFields[19].ToString());
                                    quo.BidLot2 = Convert.ToInt32(szFields[20].ToString());
                                    quo.Bid3 = Convert.ToDouble(szFields[21].ToString());
                                    quo.BidLot3 = Convert.ToInt32(szFields[22].ToString());
                                    quo.Bid4 = Convert.ToDouble(szFields[23].ToString());
                                    quo.BidLot4 = Convert.ToInt32(szFields[24].ToString());
                                    quo.Bid5 = Convert.ToDouble(szFields[25].ToString());
                                    quo.BidLot5 = Convert.ToInt32(szFields[26].ToString());
                                    quo.Ask1 = Convert.ToDouble(szFields[27].ToString());
                                    quo.AskLot1 = Convert.ToInt32(szFields[28].ToString());
                                    quo.Ask2 = Convert.ToDouble(szFields[29].ToString());
                                    quo.AskLot2 = Convert.ToInt32(szFields[30].ToString());
                                    quo.Ask3 = Convert.ToDouble(szFields[31].ToString());
                                    quo.AskLot3 = Convert.ToInt32(szFields[32].ToString());
                                    quo.Ask4 = Convert.ToDouble(szFields[33].ToString());
                                    quo.AskLot4 = Convert.ToInt32(szFields[34].ToString());
                                    quo.Ask5 = Convert.ToDouble(szFields[35].ToString());
                                    quo.AskLot5 = Convert.ToInt32(szFields[36].ToString());
                                    quo.Volume = Convert.ToInt32(szFields[37].ToString());
                                    quo.weight = Convert.ToDouble(szFields[38].ToString());
                                    quo.OpenInt = Convert.ToInt32(szFields[39].ToString());
                                    quo.highLimit = Convert.ToDouble(szFields[40].ToString());
                                    quo.lowLimit = Convert.ToDouble(szFields[41].ToString());
                                    quo.UpDown = Convert.ToDouble(szFields[42].ToString());
                                    // Field 43 is scaled by 100 and negated when UpDown is below
                                    // 0.000001: with field 43 "0.012", UpDown 1.5 gives 1.2 and
                                    // UpDown -1.5 gives -1.2. An UpDown of exactly 0 takes the
                                    // negating branch.
                                    if (quo.UpDown >= 0.000001)
                                    {
                                        quo.UpDownRate = Convert.ToDouble(szFields[43].ToString()) * 100;
                                    }
                                    else
                                    {
                                        quo.UpDownRate = -Convert.ToDouble(szFields[43].ToString()) * 100;
                                    }
                                    quo.Turnover = Convert.ToDouble(szFields[44].ToString());
                                    quo.Average = Convert.ToDouble(szFields[45].ToString());
                                    quo.QuoteDate = szFields[46];
                                    quo.QuoteTime = szFields[47];
                                    quo.sequence = Convert.ToUInt32(szFields[48].ToString());

                                    // String comparison of "HH:mm:ss" text orders times correctly,
                                    // so "21:00:05" sets the flag; nothing in this branch sets it
                                    // back to false.
                                    if (quo.QuoteTime.CompareTo("20:30:00") > 0)
                                    {
                                        Global.g_bComputeFloat = true;
                                    }

                                    // Only instruments already present in g_Quote are updated;
                                    // unlike the futures list, no entry is appended for an unknown
                                    // InstID.
                                    lock (Global.g_Quote)
                                    {
                                        for (int i = 0; i < Global.g_Quote.Count; ++i)
                                        {
                                            if (Global.g_Quote[i].InstID.CompareTo(quo.InstID) == 0)
                                            {
                                                Global.g_Quote[i] = quo;
                                            }
                                        }
                                    }
                                }

                                //记录
                                lock (Global.g_PushData.pushData)
                                {
                                    // Every quote-snapshot row reaches this point, whichever
                                    // branch parsed it, and is kept with its full raw text and
                                    // function id.
                                    Global.g_PushData.pushData.Add(pushData);
                                }
                            }
                            break;
                        case (int)FUN_ID.FID_MarketStatus_Push:
                            {
                                //交易所阶段状态
                                TGenMarket market = new TGenMarket();
                                // Field 9 is the market id and field 10 its state; a known market
                                // has its state updated, while an unknown one is appended with
                                // only MarketID set from this row.
                                market.MarketID = szFields[9];
                                bool bExist = false;
                                for (int i = 0; i < Global.g_Market.Count; ++i)
                                {
                                    if (Global.g_Market[i].MarketID.CompareTo(market.MarketID) == 0)
                                    {
                                        market = Global.g_Market[i];
                                        market.marketState = szFields[10];
                                        Global.g_Market[i] = market;
                                        bExist = true;
                                    }
                                }
                                if (bExist)
                                {
                                    // Skips to the next row so an updated market is not appended a
                                    // second time.
                                    continue;
                                }
                                Global.g_Market.Add(market);
                            }
                            break;
                        case (int)FUN_ID.FID_AnNounce_Push:
                            {
                                Announcement an = new Announcement();
                                // The stored title drops the last two characters of field 8, so a
                                // field shorter than two characters makes Substring throw; the
                                // dispatch below still sends the untrimmed field 8.
                                an._an_title = szFields[8].Substring(0, szFields[8].Length - 2);
                                an._addDate = szFields[11];
                                an._addTime = szFields[12];
                                an._seqNo = szFields[9];
                                Global.g_Announcement.Add(an);
                                lock (Global.g_PushData.pushData)
                                {
                                    Global.g_PushData.pushData.Add(pushData);
                                }
                                //公告提示
                                try
                                {
                                    // Dispatches message 100010 with the announcement text after
                                    // the row has been recorded in both the announcement and
                                    // push-data lists.
                                    CommandBusService.DispatchAsync(100010, null, szFields[8]);
                                }
                                catch (System.Exception x)
                                {
                                    throw x;
                                }
                            }
                            break;
                        case (int)FUN_ID.FID_SysMsg_Push://系统消息
                            //自定义信息
                            try
                            {
                                CommandBusService.DispatchAsync(
                                    CommandBusDefine.cdbGataWayPushMessage, 
                                    null, 
                                    "来自网关的消息: " + szFields[16]);//提醒消息
                             }
                            catch (System.Exception x)
                            {
                                throw x;
                            }
                            break;
                        case (int)FUN_ID.FID_ForceExit_Push://端踢消息
                            //网关退出消息
                            try
                            {
                                // This splits the whole callback text rather than the current row,
                                // so field positions count from the start of the buffer; the full
                                // push is logged before deciding.
                                String[] szFields1 = szPushData.Split('|');
                                string sztype = "";
                                      LoggingService.Info("接收到强退信息:" + szPushData);

                                // An empty field 6 yields the logged-in-elsewhere message;
                                // otherwise field 8 selects between gateway exit and operator
                                // kick, and any other field 8 leaves the message empty but still
                                // dispatches it.
                                if (szFields1[6].Length > 0)//注：这一项可能为空-主站点网关主动退出，返回的数据中会出现连接代码，而位置错误。故需要此判断。
                                {
                                    if (szFields1[8].Equals("网关退出了"))//当连接到一个网关退出时
                                    {
                                        // With custno "1001" and field 7 "Q1001", length 5 exceeds
                                        // 4 and the quote-gateway message is chosen; a field 7 no
                                        // longer than custno gives the trade-gateway message.
                                        if (szFields1[7].Length > custno.Length)
                                        {
                                            sztype = "您登陆的行情网关退出，您被迫下线！";
                                        }
                                        else
                                        {
                                            sztype = "您登陆的交易网关退出，您被迫下线！";
                                        }
                                    }
                                    else if (szFields1[8].Equals("网关操作员踢出"))//当连接到一个网关登陆时
                                    {
                                        sztype = "您的账号被操作员踢出，您被迫下线！";
                                    }
                                }
                                else
                                    sztype = "您的账号在异地登陆，您被迫下线！";

                                // Uses the synchronous Dispatch, and any exception from parsing or
                                // dispatch is swallowed by the empty catch below.
                                CommandBusService.Dispatch(
                                CommandBusDefine.cdbCustForceOut,
                                sztype);
                            }
                            catch (System.Exception) { }
                            break;
                        case (int)FUN_ID.FID_Server_StatusPush://服务器状态
                            // Field 8 is the server status code; the stop status clears
                            // g_bComputeFloat and every other code sets it.
                            Global.g_sysStatus = Convert.ToInt32(szFields[8]);
                            if (Global.g_sysStatus == (int)SERVER_STATUS.SERVER_STATUS_STOPSVR)
                            {
                                Global.g_bComputeFloat = false;
                            }
                            else
                            {
                                Global.g_bComputeFloat = true;
                            }
                            break;
                    }
                }
            }
        }
        #region 初始化相关
        /// <summary>
        /// 全局的初始化
        /// </summary>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public static Int32 Init(out string errmsg)
        {
            // Builds the init parameters, marshals them to bytes, initializes and starts the
            // native library, and reads MAC and IP into the static fields; only the init result
            // decides bInit and the return value.
            tag_KSI_INI_PARA_M pParam = new tag_KSI_INI_PARA_M();
            // Counts the marshalled size rather than the managed one: 4 + 30 + 30 + 9 × 4 ints,
            // four pointer-sized fields, then 2 × 4, which is 124 bytes in a 32-bit process and
            // 140 in a 64-bit one.
            pParam.nSize = Marshal.SizeOf(pParam);
            pParam.szAppName = "ETFConsign";
            pParam.szAppVersion = "1.0.0.1";

            pParam.nDebugLevel = 99;
            pParam.dwTimeOut = 30 * 1000;//30s
            pParam.nPingInterval = 5;
            pParam.nPingTimeOut = 3;
            pParam.nPingFailure = 3;
            pParam.bEnablePushData = 1;
            pParam.nPushDataQueueSize = 64;
            pParam.nDataQueueSize = 64;
            //单线程收包模式:为1表示每个连接有自己的线程收包，为0表示所有连接共用一个线程收包
            pParam.bSingleLineMode = 1; 
            // The static delegate fields are reused instead of new delegates, so the function
            // pointers given to the native side remain backed by live objects after Init returns.
            pParam.pOnStatusChange = StatusChange;
            pParam.pOnReadPushData = RecvPushData;
            pParam.pWriteLog = IntPtr.Zero;
            pParam.pWriteBinLog = IntPtr.Zero;
            pParam.bIsGate = 1;//1：表示网关
            pParam.nConnectionCount = 50;

            //封包
            byte[] pByVal = StructToBytes(pParam);

            //初始化
            Int32 nRet = KSI_InitSystem_M(pByVal);
            // The message is fetched for whatever code init returned, so errmsg is filled on
            // success too; KSI_Start_M and the MAC and IP reads below run regardless of nRet.
            KSI_GetErrorMessage_M(nRet, out errmsg, 1024);

            //启动
            KSI_Start_M();

            //网卡MAC地址及IP
            KSI_GetMacAddress_M(out mac);
            KSI_GetIPAddress_M(out ip);

            // A non-zero init result leaves bInit false even though start and the address reads
            // were still attempted.
            bInit = (nRet == 0);

            return nRet;
        }

        /// <summary>
        /// 全局的释放资源
        /// </summary>
        public static void Final()
        {
            // Closes the quote, trade and test connections in that order and then stops the
            // library; all four return codes are ignored.
            KSI_Close_M(g_QtnCon);
            KSI_Close_M(g_TradeCon);
            KSI_Close_M(g_TestCon);
            KSI_Stop_M();
        }

        /// <summary>
        /// 组包
        /// </summary>
        /// <param name="nLoginType"></param>
        /// <param name="custno"></param>
        /// <param name="custpwd"></param>
        /// <param name="szLoginCmd"></param>
        public static void gen_LoginCmd(Int32 nLoginType, string custno, string custpwd, out string szLoginCmd)
        {
            // The custno parameter hides the static field of the same name, so the credentials
            // passed in are used, not necessarily the static ones. Unlike GetSpxPackHead this
            // method does not advance g_qqbh.
            string cmd = "";
            if (nLoginType ==(int)LOGIN_TYPE.QTN_LOGIN)
            {
                cmd = "R|{0}|{1}|20701|{2}|{3}|{4}|{5}|{6}|{7}|{8}|1|1|{9}|{10}|{11}|{12}|";
                // mac fills both {0} and {7}, and the password lands between pipes so MaskSecret
                // can hide it when KSI_Open_M logs the command.
                szLoginCmd = String.Format(cmd,
                                            mac,
                                            g_qqbh,
                                            YYBDM,
                                            ENTRUST_TYPE,
                                            custno,
                                            custpwd,
                                            ip,
                                            mac,
                                            nLoginType,
                                            latestVersion,
                                            sAccountType,
                                            sCertificationType,
                                            sCommuPassword
                                            );
            }
            else
            {
                cmd = "R|{0}|{1}|20701|{2}|{3}|{4}|{5}|{6}|{7}|{8}|1|1|{9}|{10}|{11}|{12}|{13}|{14}|";
                szLoginCmd = String.Format(cmd,
                                            mac,
                                            g_qqbh,
                                            YYBDM,
                                            ENTRUST_TYPE,
                                            custno,
                                            custpwd,
                                            ip,
                                            mac,
                                            nLoginType,
                                            latestVersion,
                                            sAccountType,
                                            sCertificationType,
                                            sCommuPassword,
                                            sCertification,
                                            corpOper
                                            );
            }
        } 

        /// <summary>
        /// 服务器连通性测试
        /// </summary>
        /// <param name="nConID"></param>
        /// <param name="pServerEntry"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static bool GateWayTest(int nConID, tagServerEntry pServerEntry, out string errMsg)
        {
            byte[] pByVal = StructToBytes(pServerEntry);
            // Uses a fixed 5000 timeout value; on failure errMsg holds the native text for the
            // code, on success a message naming the connection id.
            int nRet = KSI_TestServer_M(nConID, pByVal, 5000);
            if (nRet == 0)
            {
                errMsg = String.Format("[{0}]连接成功!", nConID);
                return true;
            }
            else
            {
                KSI_GetErrorMessage_M(nRet, out errMsg, 1024);
                return false;
            }
        }
        #endregion
        #region 登录退出相关
        /// <summary>
        /// 修改登录命令
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static bool ChangLoginCmd(out string errMsg)
        {
            // Always builds a trade-login command from custno and password and applies it to
            // g_TradeCon only, whatever connection is in use.
            String szLoginCmd;
            gen_LoginCmd((int)LOGIN_TYPE.TRADE_LOGIN, custno, password, out szLoginCmd);
            Int32 nRet = KSI_ChangeLoginCmd_M(g_TradeCon, szLoginCmd);

            if (nRet == 0)
            {
                errMsg = "修改成功!";
                return true;
            }
            else
            {
                KSI_GetErrorMessage_M(nRet, out errMsg, 1024);
                return false;
            }
        }

        public static bool CheckAppVersion(int nConID, tagServerEntry pServerEntry, string szCmd, out string szRetBuff)
        {
            // szCmd is sent as function 20700 exactly as given, with no header added here; on
            // failure the reply text is replaced by the native error message.
            Int32 nRet = KSI_SendToServer_M(nConID, 20700, szCmd, out szRetBuff);
            if (nRet == 0)
            {
                return true;
            }
            else
            {
                KSI_GetErrorMessage_M(nRet, out szRetBuff, 1024);
                return false;
            }
        }

        public static bool GateWayLogin(int nConID, tagServerEntry pServerEntry, Int32 nLoginType, Int32 nEncryptMethod, out string szRetBuff)
        {
            // A quote login uses the quote credentials; every other login type, test included,
            // uses custno and password.
            string szLoginCmd;
            if (nLoginType == (int)LOGIN_TYPE.QTN_LOGIN)
            {
                gen_LoginCmd(nLoginType, qtnCustNo, qtnPassword, out szLoginCmd);
            }
            else
            {
                gen_LoginCmd(nLoginType, custno, password, out szLoginCmd);
            }
            byte[] pByVal = StructToBytes(pServerEntry);
            // No CA key is passed; the native open sends the login command and returns the
            // server's reply in szRetBuff.
            Int32 nRet = KSI_Open_M(nConID, pByVal, nEncryptMethod, null, 0, szLoginCmd, out szRetBuff);
            if (nRet == 0)
            {
                string[] szRetField = szRetBuff.Split('|');
                // Success needs both a zero native result and "Y" in reply field 3; a reply such
                // as "A|B|C|N|…" returns false with the reply left in szRetBuff, and a reply with
                // fewer than four fields makes the index throw.
                if (szRetField[3] == "Y")
                {
                    return true;
                }
                else
                    return false;
                
            }
            else
            {
                KSI_GetErrorMessage_M(nRet, out szRetBuff, 1024);
                return false;
            }
        }
        #endregion
        #region 收发报文
        /// <summary>
        /// 交易服务器收发报文
        /// </summary>
        /// <param name="indt"></param>
        /// <param name="outdt"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public static int SendToServer(
            int serverType, 
            DataTable indt, 
            out DataTable outdt, 
            out string errmsg)
        {
            // Expects a one-column table: row 0 holds the function number, row 1 the split flag,
            // and rows 2 onwards body fields appended with "|". The lock is held for the whole
            // exchange and released on every return path.
            int nRet = 0;
            int nConID = 0;
            lock(sendLock)//保证收发报文顺序，解决直推银行问题
            {
                outdt = new DataTable();
                // Fewer than two rows returns -1 with an empty outdt before any native call.
                if (indt.Rows.Count < 2)
                {
                    errmsg = "请求包格式不正确";
                    return -1;
                }
                Int32 nFunctionNum = Convert.ToInt32(indt.Rows[0][0].ToString());//功能号
                Int32 bIsNeedSplit = Convert.ToInt32(indt.Rows[1][0].ToString());//是否需要拆包
                Int32 nFunctionNumOrg = nFunctionNum;

                if (serverType == (int)SERVER_TYPE.TRADE_SERVER)
                {
                    nConID = g_TradeCon;
                }
                else
                {
                    nConID = g_QtnCon;
                }

                //临时更改掉测试网关
                if (_bUseTestCon)
                {
                    // The test connection overrides the choice above, while the header still uses
                    // the credentials picked by serverType.
                    nConID = g_TestCon;
                }

                Int32 nNeedReSend = 0;//重发次数
                Int32 nSendNum = 0;	 //已发包序号
                Int32 nPackCount = 0; //打包数据
                do
                {
                    ArrayList outArry = new ArrayList();
                    string szReq;
                    // Only the first pass sends the function number and body; follow-up passes
                    // send a bare header with function 0 to fetch the next packet, and
                    // nFunctionNum stays 0 from then on.
                    if (nNeedReSend == 0)
                    {
                        GetSpxPackHead(nFunctionNum, serverType, out szReq);
                        for (int i = 2; i < indt.Rows.Count; i++)
                        {
                            szReq += indt.Rows[i][0].ToString() + "|";
                        }
                    }
                    else
                    {
                        GetSpxPackHead(0, serverType, out szReq);
                        nFunctionNum = 0;
                    }

                    string szRetBuff;
                    nRet = KSI_SendToServer_M(nConID, nFunctionNum, szReq, out szRetBuff);
                    if (nRet == 0)
                    {
                        string[] szRetField = szRetBuff.Split('|');
                        // Without splitting, or when reply field 3 is "N", the reply becomes one
                        // output row and the loop ends, even on a follow-up pass.
                        if (bIsNeedSplit == 0 || szRetField[3] == "N")//func为0表示此包直接返回，无须拆包处理
                        {
                            // Copies fields 2 up to the second last: "A|B|F|N|x|" splits into six
                            // parts and yields "F", "N", "x"; the first is then replaced by the
                            // function number, giving a row like "<fn>", "N", "x".
                            for (int i = 0; i < szRetField.Length - 3; i++)
                            {
                                outArry.Add(szRetField[i + 2]);
                            }
                            // On a follow-up pass this writes "0", since nFunctionNum was set to 0
                            // for follow-up requests.
                            outArry[0] = nFunctionNum.ToString();
                            for (int k = 0; k < outArry.Count; k++)
                            {
                                outdt.Columns.Add("");
                            }
                            outdt.Rows.Add(outArry.ToArray());
                            nNeedReSend = 0;
                        }
                        else
                        {
                            // The first split reply yields no row of its own; it only supplies the
                            // packet count in field 4.
                            if (nNeedReSend == 0)
                            {
                                // A count of 0 ends the loop with outdt holding no columns and no
                                // rows.
                                nPackCount = Convert.ToInt32(szRetField[4].ToString());
                                nNeedReSend = (nPackCount > 0) ? 1 : 0;
                            }
                            else
                            {
                                // Each follow-up reply is one packet: with a count of 3, passes
                                // two to four raise nSendNum to 1, 2 and 3, and the loop stops
                                // once it reaches 3, giving three rows.
                                nSendNum++;
                                nNeedReSend = (nSendNum >= nPackCount) ? 0 : 1;

                                // Rows are the original function number, "Y", then reply fields 3
                                // up to the second last: "A|B|0|r1|r2|" gives "<fn>", "Y", "r1",
                                // "r2".
                                outArry.Add(nFunctionNumOrg.ToString());
                                outArry.Add("Y");
                                for (int i = 0; i < szRetField.Length - 4; i++)
                                {
                                    outArry.Add(szRetField[i + 3]);
                                }
                                // When a row is wider than the table, a number of columns equal to
                                // the row's width is added, not just the shortfall; from 0 columns
                                // a 4-wide row adds 4, and a later 6-wide row adds 6 more.
                                if (outdt.Columns.Count < outArry.Count)
                                {
                                    for (int k = 0; k < outArry.Count; k++)
                                    {
                                        outdt.Columns.Add("");
                                    }
                                }
                                outdt.Rows.Add(outArry.ToArray());
                            }
                        }
                    }
                    else
                    {
                        // A native failure returns its code at once with the native error text;
                        // rows already added stay in outdt.
                        KSI_GetErrorMessage_M(nRet, out errmsg, 1024);

                        return nRet;
                    }
                }
                while (nNeedReSend != 0);
                errmsg = "成功";
            }
            return 0;
        }

        /// <summary>
        /// 获得自定义包头
        /// </summary>
        /// <param name="nFunctionNum"></param>
        /// <param name="serverType"></param>
        /// <param name="req"></param>
        public static void GetSpxPackHead(int nFunctionNum, int serverType, out string req)
        {
            // Builds "R|mac|counter|function|YYBDM|ENTRUST_TYPE|account|password|", using trade
            // credentials for TRADE_SERVER and quote credentials for anything else; with g_qqbh 5
            // and function 1001 the counter field is 5.
            if (serverType == (int)SERVER_TYPE.TRADE_SERVER)
            {
                req = string.Format("R|{0}|{1}|{2}|{3}|{4}|{5}|{6}|",
                                 mac,
                                 g_qqbh,
                                 nFunctionNum,
                                 YYBDM,
                                 ENTRUST_TYPE,
                                 custno,
                                 password);
            }
            else
            {
                req = string.Format("R|{0}|{1}|{2}|{3}|{4}|{5}|{6}|",
                mac,
                g_qqbh,
                nFunctionNum,
                YYBDM,
                ENTRUST_TYPE,
                qtnCustNo,
                qtnPassword);
            }

            // Incremented after every header, so each request of a multi-packet exchange carries a
            // new number; the next header built would use 6.
            g_qqbh++;
        }

        #endregion
        #region 推送相关
        public static bool RegQtnServerPush(List<QTN_PUSH_REQ> ReqPushTable)
        {
            // Sends a subscription as function 20704 on the quote connection with the split flag
            // "0", so a single reply row is expected; only the native return code decides the
            // result, and the reply is not inspected.
            DataTable indt = new DataTable();
            indt.Columns.Add("请求包");

            // Rows follow SendToServer's layout: function number, split flag, then body fields;
            // the subscription string and "-1" become the two body fields.
            indt.Rows.Add("20704");//20704
            indt.Rows.Add("0");    //是否需要拆包
            string outBuff;
            GenQtnPushTable(ReqPushTable, out outBuff);
            indt.Rows.Add(outBuff);
            // Appended as the last body field after the subscription string.
            indt.Rows.Add("-1");
            DataTable outdt;
            string errmsg ="";
            int nRet = SendToServer((int)SERVER_TYPE.QTN_SERVER, indt, out outdt,out errmsg);
            if (nRet == 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 生成推送表
        /// </summary>
        /// <param name="ReqPushTable"></param>
        /// <param name="buf"></param>
        private static void GenQtnPushTable(List<QTN_PUSH_REQ> ReqPushTable, out string buf)
        {
            // Each entry becomes "market,instrument;", so two entries with "*" give "M1,*;M2,*;"
            // and an empty list gives "".
            buf = "";
            for (int i = 0; i < ReqPushTable.Count; i++)
            {
                buf = buf + ReqPushTable[i].marketID;
                buf = buf + ",";
                buf = buf + ReqPushTable[i].instID;
                buf = buf + ";";
            }
        }
        /// <summary>
        /// 设置推送合约
        /// </summary>
        private static bool RegQtnPush()
        {
            // Subscribes every instrument ("*") in four markets, SPOT, DEFER, FUTURES and FORWARD,
            // and returns the registration result; OnStatusChange calls it after a quote re-login.
            List<QTN_PUSH_REQ> ReqPushTable = new List<QTN_PUSH_REQ>();
            QTN_PUSH_REQ req1 = new QTN_PUSH_REQ();
            req1.marketID = Global.SPOT;
            req1.instID = "*";
            ReqPushTable.Add(req1);

            QTN_PUSH_REQ req2 = new QTN_PUSH_REQ();
            req2.marketID = Global.DEFER;
            req2.instID = "*";
            ReqPushTable.Add(req2);

            QTN_PUSH_REQ req3 = new QTN_PUSH_REQ();
            req3.marketID = Global.FUTURES;
            req3.instID = "*";
            ReqPushTable.Add(req3);

            QTN_PUSH_REQ req4 = new QTN_PUSH_REQ();
            req4.marketID = Global.FORWARD;
            req4.instID = "*";
            ReqPushTable.Add(req4);
            return RegQtnServerPush(ReqPushTable);
        }
        #endregion

        /// <summary>
        /// 自定义Dictionary
        /// </summary>
        public class MyDictionary
        {
            /// <summary>
            /// 字典项列表
            /// </summary>
            private ArrayList m_DictList = new ArrayList();

            /// <summary>
            /// 字典列表
            /// </summary>
            private Dictionary<Char, int> m_certIndex = new Dictionary<char, int>();

            /// <summary>
            /// One stored entry; instances are boxed in the ArrayList and unboxed by the getters.
            /// </summary>
            public struct DictValue
            {
                public Char _certKey;
                public string _certValue;
            }

            /// <summary>
            /// 构造函数
            /// </summary>
            public MyDictionary()
            {
            }

            /// <summary>
            /// 添加数据
            /// </summary>
            /// <param name="p_key"></param>
            /// <param name="p_value"></param>
            /// <returns></returns>
            public bool Add(Char p_key, string p_value)
            {
                // A duplicate key is rejected with false and the first value is kept; otherwise
                // the key maps to the list position the new item takes.
                if (m_certIndex.ContainsKey(p_key))
                {
                    return false;
                }
                DictValue dictItem = new DictValue();
                dictItem._certKey = p_key;
                dictItem._certValue = p_value;
                // The index is taken before the item is appended, so the first key maps to 0 and
                // the third to 2.
                m_certIndex[p_key] = m_DictList.Count;
                m_DictList.Add(dictItem);
                return true;
            }

            /// <summary>
            /// 获得字典项个数
            /// </summary>
            /// <returns></returns>
            public int getCount()
            {
                return m_DictList.Count;
            }

            /// <summary>
            /// 根据key返回value
            /// </summary>
            /// <param name="p_key"></param>
            /// <returns></returns>
            public string Get(Char p_key)
            {
                if (m_certIndex.ContainsKey(p_key))
                {
                    // An unknown key returns null instead of throwing.
                    return ((DictValue)m_DictList[m_certIndex[p_key]])._certValue;
                }
                return null;
            }

            /// <summary>
            /// 根据key得到索引值
            /// </summary>
            /// <param name="p_key"></param>
            /// <returns></returns>
            public int indexof(Char p_key)
            {
                if (m_certIndex.ContainsKey(p_key))
                {
                    return m_certIndex[p_key];
                }
                return -1;//不存在这个字典项时返回-1
            }
            /// <summary>
            /// 根据索引值得到字典项值
            /// </summary>
            /// <param name="p_index"></param>
            /// <returns></returns>
            public string Get(int p_index)
            {
                // Only the upper bound is checked: an index at or past the count returns null,
                // while a negative index reaches the ArrayList indexer, which throws.
                if (p_index < m_DictList.Count)
                {
                    return ((DictValue)m_DictList[p_index])._certValue;
                }
                return null;
            }
            /// <summary>
            /// 得到list对象
            /// </summary>
            /// <returns></returns>
            public ArrayList GetList()
            {
                // Returns the internal list itself, so items added or removed through it are not
                // reflected in m_certIndex and can make later lookups by key point at other
                // entries.
                return m_DictList;
            }
        }
    }
}
