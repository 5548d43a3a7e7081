using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using GoldTrade.Common;

namespace GoldTrade.Example
{
    /// <summary>
    /// 交易客户端示例: mono GoldTrade.Example.exe 客户号 密码
    /// </summary>
    internal class Program
    {
        private const int TRADE_LOGIN = 1;
        private const int QTN_LOGIN = 2;
        private const int TRADE_SERVER = 0;

        //代用网关一方的推送, 真网关由网络推送
        [DllImport("KSInterMG.dll")]
        private static extern int KSI_PushData_M(int connectionID, byte[] buf, int len);

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("用法: GoldTrade.Example.exe 客户号 密码");
                return 2;
            }
            Global.StartUpService();

            GateWayCom.tagServerEntry entry = new GateWayCom.tagServerEntry();
            entry.Server1.IP = "127.0.0.1";
            entry.Server1.Port = 9001;
            string msg;
            // The probe uses its own connection, g_TestCon, before any login.
            if (!GateWayCom.GateWayTest(GateWayCom.g_TestCon, entry, out msg))
            {
                Console.WriteLine("网关不通: " + msg);
                return 1;
            }
            Console.WriteLine(msg);

            // Both connections share one set of credentials.
            GateWayCom.custno = GateWayCom.qtnCustNo = args[0];
            GateWayCom.password = GateWayCom.qtnPassword = args[1];
            bool trade = GateWayCom.GateWayLogin(GateWayCom.g_TradeCon, entry, TRADE_LOGIN, 0, out msg);
            Console.WriteLine("交易网关登录: " + msg);
            bool qtn = GateWayCom.GateWayLogin(GateWayCom.g_QtnCon, entry, QTN_LOGIN, 0, out msg);
            Console.WriteLine("行情网关登录: " + msg);
            // Both logins are tried before this check, so both results are printed even when the
            // first fails.
            if (!trade || !qtn)
            {
                GateWayCom.Final();
                return 1;
            }

            //一个需拆包的请求, 每条记录一行
            DataTable indt = new DataTable();
            indt.Columns.Add("请求包");
            // Four rows go into the single column, one value per record.
            foreach (string row in new string[] { "20100", "1", "Au(T+D)", "Ag(T+D)" })
            {
                indt.Rows.Add(row);
            }
            DataTable outdt;
            int ret = GateWayCom.SendToServer(TRADE_SERVER, indt, out outdt, out msg);
            Console.WriteLine("请求 20100: " + ret + " " + msg);
            foreach (DataRow row in outdt.Rows)
            {
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }

            //行情推送: 合约 Au(T+D), 字段 9 起为价格与数量
            TGenQuote quote = new TGenQuote();
            quote.InstID = "Au(T+D)";
            Global.g_Quote.Add(quote);
            // The header fields are "A", the mac, "0", the function id, two empty fields, then the
            // instrument, "Gold" and "10".
            StringBuilder push = new StringBuilder("A|" + GateWayCom.mac + "|0|" + (int)FUN_ID.FID_QuoteSnap_Push + "|||Au(T+D)|Gold|10|");
            // Fields 9 to 45 get the values 509 to 545, which is 37 values.
            for (int i = 9; i <= 45; i++)
            {
                push.Append(500 + i).Append('|');
            }
            push.Append(DateTime.Now.ToString("yyyyMMdd|HH:mm:ss|")).Append("1|");
            byte[] buf = Encoding.UTF8.GetBytes(push.ToString());
            KSI_PushData_M(GateWayCom.g_QtnCon, buf, buf.Length);

            // Index 0 is the quote added above only if g_Quote was empty before it.
            quote = Global.g_Quote[0];
            Console.WriteLine("行情 {0}: 最新价 {1} 买一 {2}/{3} 卖一 {4}/{5} 成交量 {6} 时间 {7} {8}",
                quote.InstID, quote.Last, quote.Bid1, quote.BidLot1, quote.Ask1, quote.AskLot1, quote.Volume, quote.QuoteDate, quote.QuoteTime);

            GateWayCom.Final();
            return 0;
        }
    }
}
