/*
 * Defines the data shapes shared by the trading client, together with the process-wide state in
 * Global. Markets, instruments, quotes, K-line and minute data, fee rates and announcements are
 * held in public static lists, and the order and request structs each group the fields of one
 * order or request. StartUpService prepares logging, the gateway and the push queue once per
 * process before DataPushService starts delivering. GetStatusName turns a ConnectionStatusName
 * value, held as an int, into display text.
 */
using System;
using System.Collections.Generic;
using GoldTrade.Common;

namespace GoldTrade.Common
{  
   /// <summary>
   /// Structs read from a List&lt;T&gt; are copies, so to update a market you replace the element
   /// (g_Market[i] = changed); assigning to g_Market[i].openFlag does not compile.
   /// </summary>
   public struct TGenMarket
    {
      public string MarketID;      // 系统内码
      public string MarketName;      //市场名称
      public string type;      // 市场类型
      public string openFlag;   //     -s9'市场开放标志status(初始化,开市,闭市)
      public string marketState;

    };


   /// <summary>
   /// Unlike the quote structs, the size, hand and limit fields here are numeric, so text values
   /// have to be parsed before they are stored.
   /// </summary>
   public struct TGenInst
   {
      public string exhangeID;        //合约交易所
      public string InstID;     // 系统内码
      public string name;      //合约名称
      public string marketID;      // 市场ID
      public string marketType;      // 市场类型
      public string varietyType;      //          -s品种类型
      public string varietyID;      //          -s所属品种
      public int    unit;              //          -d单位总量          *
      public double     tick;                //          -d最小变动单位   *
      public int maxHand;      //          -d最大交易手数 *
      public int minHand;      //          -d最小交易手数 *
      public double upperLimit;      //          -d一日内价格振幅的上限（价格波幅）*
      public double lowerLimit;      //          -d一日内价格振幅的下限（价格波幅）*
      public string openFlag;      //          -s开盘标志status(初始化,交易中,停牌),不良：openFlag
      public string tradeState;      //          -s交易状态
      public int deliveryDay;      //          -d交割期
      public string due_day;
    };

   public partial struct TGenQuote
   {
        // 动态行情发布
       //{定时发布行情取三个字段 lastPrice,change,changePercent
       public String exhangeID;                 //    交易所ID
       /// <summary>
       /// Every field of this struct is a string, prices and volumes included, so arithmetic on
       /// them needs parsing first.
       /// </summary>
       public String InstID;                    //    合约ID
       public String rpt_time;                  //    报价时间
       public String lastPrice;                 //    最新价
       public String change;                    //    涨跌
       public String changePercent;             //    涨跌幅
       public String buyPrice;                  //    买价
       public String buyVol;                    //    买量
       public String sellPrice;                 //    卖价
       public String sellVol;                   //    卖量
       public String openingPrice;              //    开盘价
       public String highPrice;                 //    当日最高价
       public String lowPrice;                  //    当日最低价
       public String closedPrice;               //    昨收盘价 
       public String position;                  //    持仓量
       public String amount;                    //    成交额
       // }
   };

   public partial struct TMDQuote
   {
       /// <summary>
       /// Combines the instrument definition fields (unit, tick, hand and price limits) with the
       /// quote fields of TGenQuote, all kept as strings.
       /// </summary>
       public String exhangeID;                 //    交易所ID
       public String InstID;                    //    合约ID
       public String marketID;                  //    市场ID
       public String name;                      //    合约名称
       public String unit;                      //    单位总量
       public String num;                       //    单位总量后接的单位
       public String tick;                      //    最小变动单位
       public String maxHand;                   //    最大交易手数
       public String minHand;                   //    最小交易手数
       public String price;                     //    合约价格
       public String upperLimit;                //    一日内价格振幅的上限（价格波幅）
       public String lowerLimit;                //    一日内价格振幅的下限（价格波幅）
       public String isRepeal;                  //    允许撤单标志
       public String direction;                 //    买卖标志
       public String openFlag;                  //    开盘标志status(初始化,交易中,停牌)不良：openFlag
       public String tradeState;                //    交易状态
       public String isExpireAutoQuit;          //    是否自动交割
       public String isExpireAutoRP;            //    是否自动转单                     
       public String deliveryDay;               //    交割期
       public String due_day;                   //    到期日期
       public String rpt_time;                  //    行情时间
       public String lastPrice;                 //    最新价
       public String change;                    //    涨跌
       public String changePercent;             //    涨跌幅
       public String buyPrice;                  //    买价
       public String buyVol;                    //    买量
       public String sellPrice;               //    卖价
       public String sellVol;                 //    卖量
       public String openingPrice;            //    开盘价
       public String highPrice;               //    当日最高价
       public String lowPrice;                //    当日最低价
       public String closedPrice;             //    昨收盘价 
       public String position;                //    持仓量
       public String amount;                  //    成交额  
       public String settlementPrice;         //    加权平均价
       public String status;                  //    是否彩色显示
       public String opened;                  //    这个接口弃用   

    };

   public struct KLine
   {
       /// <summary>
       /// Unlike the string quote structs, prices, volume and amount are float here and ntime is an
       /// integer.
       /// </summary>
       public String InstID;
       public int ntime;
       public float open;
       public float high;
       public float low;
       public float close;
       public float vol;
       public float amount;


   }

   public struct PushData
   {
       /// <summary>
       /// reqType picks the SpxConnection whose RequestType matches, and data becomes the single
       /// pushData cell of the table DataPushService builds.
       /// </summary>
       public int reqType;
       public string data;
   }

    #region//Struct define

   public struct TPushData
   {
       /// <summary>
       /// The list stays null until StartUpService creates it. Because g_PushData is a static
       /// field, assigning g_PushData.pushData updates the shared struct in place. Producers must
       /// lock this list object, as the push thread does.
       /// </summary>
       public List<PushData> pushData;

   }
    //现货订单信息
    public struct SpotOrder
    {
        /// <summary>
        /// Only _price, _amount and _remainAmount are numeric; every other field, dates and times
        /// included, is text.
        /// </summary>
        public String _orderNo;                       //委托编号     
        public String _instID;                        //合约代码     
        public String _clientID;                      //客户代码     
        public String _memberID;                      //交易会员编号 
        public String _buyOrSell;                     //买卖方向     
        public String _applyDate;                     //申请日期     
        public String _applyTime;                     //申请时间     
        public String _traderID;                      //操作员代码   
        public double _price;                         //委托价格     
        public Int32 _amount;                         //委托手数     
        public Int32 _remainAmount;                   //剩余手数     
        public String _cancelTime;                    //撤消时间     
        public String _cancelID;                      //撤消人       
        public String _status;                        //状态 
        public String _matchType;                     //交易类型(计价方式)
        public String _endorseInstID;                 //手数冲抵合约
        public String _localOrderNo;                  //本地委托编号

        public String _exchangeID;                    // 交易所ID
        public String _clientExhangeID;               // 成交单号(交易所成交号)
        public String _seatID;                        // 席位ID
    };

    //远期订单信息
    public struct ForwardOrder
    {
        /// <summary>
        /// Has the same numeric fields as SpotOrder and adds _due_day for the forward settlement
        /// date; the rest is text.
        /// </summary>
        public String _orderNo;                       //委托编号     
        public String _instID;                        //合约代码     
        public String _clientID;                      //客户代码     
        public String _memberID;                      //交易会员编号 
        public String _seatID;                        //席位号       
        public String _exchangeID;                    //交易所代码   
        public String _buyOrSell;                     //买卖方向     
        public String _applyDate;                     //申请日期     
        public String _applyTime;                     //申请时间     
        public String _traderID;                      //操作员代码   
        public double _price;                         //委托价格     
        public Int32 _amount;                         //委托手数     
        public Int32 _remainAmount;                   //剩余手数     
        public String _cancelTime;                    //撤消时间     
        public String _cancelID;                      //撤消人       
        public String _status;                        //状态    
        public String _localOrderNo;                  //本地委托编号
        // 初步处理
        public String _matchType;                     //交易类型(计价方式)
        public String _clientExhangeID;               //成交单号(交易所成交号)
        public String _due_day;                       //远期交收日期
    };

    //订单查询 请求域
    public struct ReqQryOrder
    {
        /// <summary>
        /// Each filter is a string; a new struct starts with every field null.
        /// </summary>
        public String _instID;
        public String _marketID;
        public String _orderNo;
        public String _clientID;
        public String _memberID;
        public String _offsetFlag;
        public String _traderID;
        public String _status;
        public String _exchangeID;
        public String _localOrderNo;

    }

    //下单请求填充用请求域
    public struct ReqOrderInfo
    {
        /// <summary>
        /// Price, trigger price and volume are strings here, unlike the double and Int32 fields of
        /// the order structs.
        /// </summary>
        public String _clientNO;                      //客户代码
        public String _instID;                        //合约代码
        public String _seatID;                        //席位ID
        public String _exchangeID;                    //交易所ID
        public String _clientExhangeID;               //成交单号(交易所成交号)

        // ----------以下三个字段要求客户端填写
        public String _entrustType;                   //委托类型：成交类型 (0 普通委托；G 高拔委托)
        public String _middFlag;                      //媒介方式: （空，证券公司下单；8 交易所下单；9 行情系统下单）
        public String _priceType;                      //委托方式
        // ------------以上三个字段要求客户端填写

        public String _price;                         //委托价格
        public String _trigPrice;                     //触发价格
        public String _bsFlag;                        //买卖方向
        public String _eoFlag;                        //开平方向
        public String _volume;                        //委托手数
        public String _market;                        //交易市场// mktsta
        public String _vDateNum;                      //有效天数
        public String _checkFlag;

    }

    public struct DeferOrder
    {
        /// <summary>
        /// Compared with SpotOrder, adds the offset flag and the margin (_margin as a double, plus
        /// _marginType).
        /// </summary>
        public String _orderNo;                       //委托编号
        public String _clientID;                      //客户代码
        public String _instID;                        //合约代码
        public String _memberID;                      //交易会员编号
        public String _buyOrSell;                     //买卖方向
        public String _applyDate;                     //申请日期
        public String _applyTime;                     //申请时间
        public String _offSetFlag;                    //开平标志
        public double _price;                         //委托价格
        public Int32 _amount;                         //委托手数
        public Int32 _remainAmount;                   //剩余手数
        public String _cancelTime;                    //撤消时间
        public String _status;                        //状态
        public String _localOrderNo;                  //本地委托编号
        public double _margin;                        //保证金
        public String _marginType;                    //保证金类型
        public String _traderID;                      //操作员代码
        public String _cancelID;                      //撤消人
        public String _matchType;                     //计价方式
        public String _exchangeID;                    //交易所ID
        public String _clientExhangeID;               //成交单号(交易所成交号)
        public String _seatID;                        //席位ID

    };

    public struct DeferDeliveryAppOrder
    {
        /// <summary>
        /// Records an applied amount but no price.
        /// </summary>
        public String _orderNo;                       //委托编号
        public String _clientID;                      //客户代码
        public String _instID;                        //合约代码
        public String _buyOrSell;                     //买卖方向
        public String _applyDate;                     //申请日期
        public String _applyTime;                     //申请时间
        public Int32 _amount;                         //申请手数
        public String _cancelTime;                    //撤消时间
        public String _status;                        //状态
        public String _localOrderNo;                  //本地委托编号
        public String _memberID;                      //会员代码
        public String _traderID;                      //操作员代码
        public String _cancelID;                      //撤消人
        public String _exchangeID;                    //交易所ID
        public String _clientExhangeID;               //成交单号(交易所成交号)
        public String _seatID;                        //席位ID
    };

    public struct MiddleAppOrder
    {
        /// <summary>
        /// Has the same sixteen fields as DeferDeliveryAppOrder, declared in a different order.
        /// </summary>
        public String _orderNo;                       //委托编号
        public String _clientID;                      //客户代码
        public String _instID;                        //合约代码
        public String _memberID;                      //交易会员编号
        public String _buyOrSell;                     //买卖方向
        public String _applyDate;                     //申请日期
        public String _applyTime;                     //申请时间
        public Int32 _amount;                         //申请手数
        public String _cancelTime;                    //撤消时间
        public String _status;                        //状态
        public String _localOrderNo;                  //本地委托编号
        public String _traderID;                      //操作员代码
        public String _cancelID;                      //撤消人
        public String _exchangeID;                    //交易所ID
        public String _clientExhangeID;               //成交单号(交易所成交号)
        public String _seatID;                        //席位ID
    };

    //struct define end 
    public struct MinQuote
    {
        /// <summary>
        /// Holds one point of minute data, kept in Global.g_MinQuote; time is text.
        /// </summary>
        public String InstID;
        public Double Price;
        public Int32 Volume;
        public Double Amount;
        public String time;

    }
  
public struct CustFeeRate
{
    /// <summary>
    /// Keyed by InstID in g_custFeeRate; all rates and margins are doubles.
    /// </summary>
    public string InstID;
    public double buyOpenComm; //买开仓手续费率
    public double buyOffsetComm; //买平仓手续费率
    public double SaleOpenComm; //卖开手续费率
    public double SaleOffsetComm; //卖平仓手续费率
    public double buyBail; //买占用保证金
    public double saleBail; //卖占用保证金
    public double seatBuyBail; //席位买保证金
    public double seatSaleBail; //席位卖保证金
};

    public struct Announcement
    {
        public string _an_type;
        public string _an_title;
        public string _addDate;
        public string _addTime;
        public string _seqNo;

    }

/// <summary>
/// The values are stored as plain ints in Global.g_sysStatus, so comparisons need casts such as
/// (int)ConnectionStatusName.CS_LOGINED.
/// </summary>
public enum ConnectionStatusName
{
    CS_UNINITIALIZED = 0,
    CS_STOPPED = 1,
    CS_DISCONNECTED = 2, 
    CS_CONNECTED = 3, 
    CS_EXCHANGEKEY = 4,
    CS_LOGINED = 5,
    CS_RECONNECTING = 6,
}
#endregion

public class Global
 {
     public const int MAX_KSI_CONNECTION = 128;
     public const int INTER_OK = 0;

     public const int PROXYTYPE_NOPROXY = 0;
     public const int PROXYTYPE_SOCKS4 = 1;
     public const int PROXYTYPE_SOCKS5 = 2;
     public const int PROXYTYPE_SOCKS5_LOGON = 3;
     public const int PROXYTYPE_HTTP = 4;
     public const int PROXYTYPE_HTTP_LOGON = 5;

     public static string sAccount;
     /// <summary>
     /// These static lists start empty and live for the whole process; every reader and writer
     /// shares the same instance.
     /// </summary>
     public static List<TGenMarket> g_Market = new List<TGenMarket>();    //市场定义
     public static List<TGenInst> g_Inst = new List<TGenInst>(); //合约定义
     public static List<TGenQuote> g_Quote = new List<TGenQuote>(); //股票和旧行情报价信息
     public static List<TMDQuote> g_DeliveryQuote = new List<TMDQuote>(); //股票和期货行情报价信息
     public static List<KLine> g_KQuote = new List<KLine>(); //K线数据缓冲
     public static List<MinQuote> g_MinQuote = new List<MinQuote>();
     public static List<String> g_MenuAuthority = new List<String>();   //权限菜单{订货}
     /// <summary>
     /// Starts as CS_DISCONNECTED (2); GetStatusName turns the value into display text.
     /// </summary>
     public static int g_sysStatus = (int)ConnectionStatusName.CS_DISCONNECTED;  // 系统状态 
     public static bool g_bComputeFloat = true;                            // 是否重新计算浮动盈亏

     //推送消息接口
     public static TPushData g_PushData = new TPushData();

     public static List<CustFeeRate> g_custFeeRate = new List<CustFeeRate>();    //合约管理

     // 新闻中心
     public static List<Announcement> g_Announcement = new List<Announcement>();

     /// <summary>
     /// Codes are two-character strings compared as text. Inside Global, MinQuote is this string
     /// constant, but in a type position such as List&lt;MinQuote&gt; the name still resolves to
     /// the namespace-level struct.
     /// </summary>
     public const string SPOT = "00";
     public const string DEFER = "10";
     public const string FUTURES = "11";
     public const string FORWARD = "01";
     public const string MinQuote = "12";
 
    /// <summary>
    /// Set only after every step of StartUpService succeeds, so a failed start can be tried again.
    /// </summary>
    private static bool bInit = false;

    /// <summary>
    /// After a successful start this returns INTER_OK (0) at once. Otherwise it sets up logging if
    /// needed and initializes the gateway unless GateWayCom reports that it already did. A nonzero
    /// gateway code is logged as fatal and returned, with bInit still false.
    /// </summary>
    public static int StartUpService()
    {
        if (bInit)
        {
            return INTER_OK;
        }
         if (!Kingstar.Core.LoggingService.Initialized)
         {
             // This path is relative to the current working directory, unlike the
             // ConfigureServiceEx paths, which are built from the application base directory.
             Kingstar.Core.LoggingService.InitializeService(".\\Config\\LoggingConfigure.xml");
             Kingstar.Core.LoggingService.Load();
         }

         string stmp;
         int ret;
         if (!GateWayCom.bInit)
         {
             ret = GateWayCom.Init(out stmp);
             if (ret != 0)
             {
			     Kingstar.Core.LoggingService.Fatal("网关初始化失败:"+ ret.ToString());
                 return ret;
             }
        }
		// Also logged when the gateway was already initialized and Init was skipped.
		Kingstar.Core.LoggingService.Debug("网关初始化成功");
         

         // The queue has to exist before DataPushService.Start, because the push thread locks this
         // list object.
         g_PushData.pushData = new List<PushData>();
         DataPushService.Start();

         bInit = true;
         return INTER_OK;
    }

     //获取状态字符串
    public static String GetStatusName(int nStatus)
    {
        // Values outside 0 to 6, such as 7 or -1, fall to default and get "未初始化" without the two
        // trailing dots that case 0 returns.
        switch (nStatus)
        {
            case (int)ConnectionStatusName.CS_UNINITIALIZED:
                return "未初始化..";

            case (int)ConnectionStatusName.CS_STOPPED:
                return "已停止..";

            case (int)ConnectionStatusName.CS_DISCONNECTED:
                return "未连接..";

            case (int)ConnectionStatusName.CS_CONNECTED:
                return "已连接..";

            case (int)ConnectionStatusName.CS_EXCHANGEKEY:
                return "交换密钥..";

            case (int)ConnectionStatusName.CS_LOGINED:
                return "登录成功";
            case (int)ConnectionStatusName.CS_RECONNECTING:
				return "重连中..";
            default:
                return "未初始化";
        }
    }  
 }
}
