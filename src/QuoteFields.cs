using System.Collections.Generic;

namespace GoldTrade.Common
{
    public partial struct TGenQuote
    {
        public string Name; /* 合约名称  [1] name */
        public string MarketName; /* 市场名称 [2] marketName*/
        /// <summary>
        /// Numeric fields start at 0 in a new value, so a 0 price cannot be told from one never
        /// filled.
        /// </summary>
        public double PreSettle; /* 昨结算价 [3] pc*/
        public double PreClose; /* 昨收盘价 [4] yc*/
        public double Open; /* 开盘价  [5] op */
        public double High; /* 最高价  [6] hp */
        public double Low; /* 最低价  [7] lp */
        public double Last; /* 最新价 [8]   zxj */
        public double Close; /* 收盘价 [9]   ZSP*/
        /// <summary>
        /// Depth levels one to five are separate fields, not an array; code walking the book must
        /// name each level.
        /// </summary>
        public double Bid1; /*申买价一 [10] BPRJ1=BPRL */
        public int BidLot1;   /*申买量一 [11] bvolume1*/
        public double Ask1;   /*申卖价一 [12] SPRJ=SPRL1 */
        public int AskLot1;  /*申卖量一 [13] sellvolume1*/
        public double Bid2; /*申买价二 [14] BPRJ2=BPRL1*/
        public int BidLot2;   /*申买量二 [15] bvolume2*/
        public double Ask2;   /*申卖价二 [16] SPRJ2=SPRL2*/
        public int AskLot2;  /*申卖量二 [17] sellvolume2*/
        public double Bid3;   /*申买价三 [18] BPRL2*/
        public int BidLot3;   /*申买量三 [19] bvolume3*/
        public double Ask3;   /*申卖价三 [20] SPRL2*/
        public int AskLot3;  /*申卖量三 [21] sellvolume3*/
        public double Bid4;   /*申买价四*/
        public int BidLot4;   /*申买量四*/
        public double Ask4;   /*申卖价四*/
        public int AskLot4;  /*申卖量四*/
        public double Bid5;   /*申买价五*/
        public int BidLot5;   /*申买量五*/
        public double Ask5;   /*申卖价五*/
        public int AskLot5;  /*申卖量五*/
        public int Volume;  // 成交量
        public int OpenInt; //持仓量
        public double UpDown;  // 涨跌
        public double Turnover; /*成交金额*/
        public double Settle;//结算价
        public double Average;//均价
        public string QuoteDate; ////数据日期 [22] QuoteDate
        public string QuoteTime; ////数据时间 [23] Time
        public double weight;//单位成交量
        public double highLimit;//当日涨停板
        public double lowLimit;//当日跌停板
        public double UpDownRate;//涨跌幅
        public long sequence;//序号
    }

    public partial struct TMDQuote
    {
        /// <summary>
        /// C# names are case-sensitive: Name and the name field in the other half are distinct, and
        /// filling one leaves the other null.
        /// </summary>
        public string Name; //合约中文名
        public string MarketName; /* 市场名称 [2] marketName*/

        public int lvol0; //前0档的买量
        public int lvol1; //前1档的买量
        public int lvol2; //前2档的买量
        public int lvol3; //大盘指数
    }

}
