/*
 * Each test logs in, pushes gateway rows with Gateway.Push or Gateway.Queue, and then checks the
 * effect. That effect may be on the Global collections and flags (g_Quote, g_DeliveryQuote,
 * g_MinQuote, g_Market, g_Announcement, g_sysStatus, g_bComputeFloat), on command bus dispatches,
 * or on DataPushService events. All of that state is static and outlives a test, so each test
 * looks only at its own instrument, market or row text. Many checks read the globals right after
 * Push returns without waiting, so they count on a row being handled by then. Only the event-based
 * checks wait, for up to five seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using GoldTrade.Common;
using Kingstar.Core;
using Xunit;

namespace GoldTrade.Common.Tests
{
    /// <summary>
    /// 网关推送: 经 KSInterMG 的推送回调进入 GateWayCom.OnReadPushData
    /// </summary>
    public class PushTests
    {
        public PushTests()
        {
            Gateway.LogIn();
        }

        /// <summary>
        /// 行情快照: 字段 i 的值为 i*10, 另给合约、市场、涨跌
        /// </summary>
        private static string QuoteRow(string instID, string market, string upDown)
        {
            string[] fields = new string[45];
            for (int i = 0; i < fields.Length; i++)
            {
                // The field at row position p = i + 4 gets p * 10. For example, position 9 holds
                // 90 and position 14 holds 140, the values expected below for PreSettle and Last.
                fields[i] = ((i + 4) * 10).ToString();
            }
            // Each index is the row position minus 4: position 6 is the instrument, 7 the name, 8
            // the market, 42 the rise or fall, 46 the date and 47 the time.
            fields[6 - 4] = instID;
            fields[7 - 4] = "Name";
            fields[8 - 4] = market;
            fields[42 - 4] = upDown;
            fields[46 - 4] = "20261210";
            fields[47 - 4] = "21:00:00";
            return Gateway.Row(FUN_ID.FID_QuoteSnap_Push, fields);
        }

        private static TGenQuote FindQuote(string instID)
        {
            lock (Global.g_Quote)
            {
                // List.Find gives a default TGenQuote, with a null InstID, when nothing matches.
                // The caller also gets a copy, so it must search again after each push.
                return Global.g_Quote.Find(q => q.InstID == instID);
            }
        }

        private static void AddQuote(string instID)
        {
            TGenQuote quote = new TGenQuote();
            quote.InstID = instID;
            lock (Global.g_Quote)
            {
                Global.g_Quote.Add(quote);
            }
        }

        private static List<object> Subscribe(int command, ManualResetEventSlim done)
        {
            List<object> args = new List<object>();
            CommandBusService.Subscribe(command, (cmd, a) =>
            {
                lock (args)
                {
                    args.Add(a[0]);
                }
                done.Set();
            });
            return args;
        }

        [Fact]
        public void PushedQuoteUpdatesItsInstrumentAndReachesSpxConnection()
        {
            AddQuote("AuTD");
            // The flag is cleared first so that the final assertion shows the push turned it back
            // on.
            Global.g_bComputeFloat = false;
            string row = QuoteRow("AuTD", "10", "420");

            SpxConnection conn = new SpxConnection();
            // The connection receives DataReceived only for pushes whose request type is 20801.
            conn.RequestType = ((int)FUN_ID.FID_QuoteSnap_Push).ToString();
            DataTable received = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            conn.DataReceived += (sender, e) =>
            {
                //只取本测试推送的那一行, 之前测试留下的推送不算
                if (row.Equals(e.Data.Rows[0]["pushData"]))
                {
                    received = e.Data;
                    done.Set();
                }
            };
            // The second row names an instrument that was never added, so it must not be inserted
            // into g_Quote.
            Gateway.Push(row, QuoteRow("NotListed", "10", "420"));
            Assert.True(done.Wait(5000));

            Assert.Equal(row, received.Rows[0]["pushData"]);
            TGenQuote quote = FindQuote("AuTD");
            Assert.Equal("Name", quote.Name);
            Assert.Equal(90, quote.PreSettle);
            Assert.Equal(140, quote.Last);
            Assert.Equal(180, quote.BidLot1);
            Assert.Equal(270, quote.Ask1);
            Assert.Equal(370, quote.Volume);
            Assert.Equal(43000, quote.UpDownRate);
            Assert.Equal("21:00:00", quote.QuoteTime);
            // sequence 480 comes from position 48, the last field of the row.
            Assert.Equal(480, quote.sequence);
            Assert.True(Global.g_bComputeFloat);
            // A null InstID means Find matched nothing, so the unknown instrument was left out.
            Assert.Null(FindQuote("NotListed").InstID);
        }

        [Fact]
        public void QuoteRulesFollowTheMarket()
        {
            //现货: 昨结算取昨收盘; 下跌时涨跌幅为负
            AddQuote("Ag99");
            Gateway.Push(QuoteRow("Ag99", "00", "-5"));
            TGenQuote quote = FindQuote("Ag99");
            Assert.Equal(100, quote.PreSettle);
            // With the same 420 at position 43, the rise gives 43000 and "-5" gives -43000, so the
            // sign follows the rise-or-fall field.
            Assert.Equal(-43000, quote.UpDownRate);

            //延期补偿: 加入或更新 g_DeliveryQuote
            Gateway.Push(QuoteRow("Au99", "11", "1"), QuoteRow("Au99", "11", "1"));
            TMDQuote delivery = Assert.Single(Global.g_DeliveryQuote, q => q.InstID == "Au99");
            // These four values are the fields at positions 18, 20, 22 and 24.
            Assert.Equal(new[] { 180, 200, 220, 240 }, new[] { delivery.lvol0, delivery.lvol1, delivery.lvol2, delivery.lvol3 });

            //秒行情: 第一次只加入合约, 其后更新
            Gateway.Push(QuoteRow("Pt99", "12", "1"));
            Assert.Equal(0, Assert.Single(Global.g_MinQuote, q => q.InstID == "Pt99").Price);
            Gateway.Push(QuoteRow("Pt99", "12", "1"));
            MinQuote min = Assert.Single(Global.g_MinQuote, q => q.InstID == "Pt99");
            Assert.Equal(140, min.Price);
            Assert.Equal(370, min.Volume);
            // min.time is taken from the date field at position 46.
            Assert.Equal("20261210", min.time);
        }

        [Fact]
        public void MarketStatusAddsTheMarketThenUpdatesItsState()
        {
            // Positions 4 to 8 are left empty, the market ID is at 9 and the state at 10.
            Gateway.Push(Gateway.Row(FUN_ID.FID_MarketStatus_Push, "", "", "", "", "", "M01", "1"));
            Assert.Single(Global.g_Market, m => m.MarketID == "M01");
            Gateway.Push(Gateway.Row(FUN_ID.FID_MarketStatus_Push, "", "", "", "", "", "M01", "2"));
            Assert.Equal("2", Assert.Single(Global.g_Market, m => m.MarketID == "M01").marketState);
        }

        [Fact]
        public void AnnouncementIsKeptAndDispatched()
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The announcement text must arrive as the first argument of command 100010.
            List<object> args = Subscribe(100010, done);
            Gateway.Push(Gateway.Row(FUN_ID.FID_AnNounce_Push, "", "", "", "", "GoldNews!!", "S01", "", "20261210", "09:30:00"));
            Assert.True(done.Wait(5000));

            Assert.Equal(new object[] { "GoldNews!!" }, args);
            Announcement an = Global.g_Announcement.Find(a => a._seqNo == "S01");
            // The pushed text is "GoldNews!!", and the kept title is expected without the trailing
            // "!!".
            Assert.Equal("GoldNews", an._an_title);
            Assert.Equal("20261210", an._addDate);
            Assert.Equal("09:30:00", an._addTime);
        }

        [Fact]
        public void SystemMessageIsDispatched()
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            List<object> args = Subscribe(CommandBusDefine.cdbGataWayPushMessage, done);
            string[] fields = new string[13];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = "";
            }
            // Thirteen fields cover positions 4 to 16, and the message sits in the last of them.
            fields[16 - 4] = "hello";
            Gateway.Push(Gateway.Row(FUN_ID.FID_SysMsg_Push, fields));
            Assert.True(done.Wait(5000));
            Assert.Equal(new object[] { "来自网关的消息: hello" }, args);
        }

        [Fact]
        public void ForceExitTellsWhyTheCustomerIsOut()
        {
            // Nothing waits here, so all four messages must be in args, in push order, by the time
            // the last Push returns. Positions 6 to 8 carry the gateway, the customer and the
            // reason, and a fully empty row gives the 异地登陆 message.
            List<object> args = Subscribe(CommandBusDefine.cdbCustForceOut, new ManualResetEventSlim());
            Gateway.Push(Gateway.Row(FUN_ID.FID_ForceExit_Push, "", "", "", "", ""));
            Gateway.Push(Gateway.Row(FUN_ID.FID_ForceExit_Push, "", "", "G1", "Q10010", "网关退出了"));
            Gateway.Push(Gateway.Row(FUN_ID.FID_ForceExit_Push, "", "", "G1", "1001", "网关退出了"));
            Gateway.Push(Gateway.Row(FUN_ID.FID_ForceExit_Push, "", "", "G1", "1001", "网关操作员踢出"));
            Assert.Equal(new object[] {
                "您的账号在异地登陆，您被迫下线！",
                "您登陆的行情网关退出，您被迫下线！",
                "您登陆的交易网关退出，您被迫下线！",
                "您的账号被操作员踢出，您被迫下线！" }, args);
        }

        [Fact]
        public void ServerStatusStopsAndRestartsFloatingProfit()
        {
            // Status "0" at position 8 equals SERVER_STATUS_STOPSVR. It is stored in g_sysStatus
            // and stops the floating-profit calculation, and "1" turns that calculation back on.
            Gateway.Push(Gateway.Row(FUN_ID.FID_Server_StatusPush, "", "", "", "", "0"));
            Assert.Equal((int)SERVER_STATUS.SERVER_STATUS_STOPSVR, Global.g_sysStatus);
            Assert.False(Global.g_bComputeFloat);
            Gateway.Push(Gateway.Row(FUN_ID.FID_Server_StatusPush, "", "", "", "", "1"));
            Assert.True(Global.g_bComputeFloat);
        }

        [Fact]
        public void HeartbeatIsLeftOut()
        {
            List<int> types = new List<int>();
            DataPushEventHandler handler = (sender, e) =>
            {
                lock (types)
                {
                    types.Add(e.RequestType);
                }
            };
            DataPushService.DataPushed += handler;
            try
            {
                string quote = QuoteRow("AuTD", "10", "1");
                // The heartbeat goes first in the same call as a quote. Once the quote has been
                // seen, the heartbeat's type must not have reached DataPushed.
                Assert.NotNull(Gateway.WaitForPush((int)FUN_ID.FID_QuoteSnap_Push, quote, () =>
                    Gateway.Push(Gateway.Row(FUN_ID.FID_HeartBeat_Test, ""), quote)));
            }
            finally
            {
                DataPushService.DataPushed -= handler;
            }
            Assert.DoesNotContain((int)FUN_ID.FID_HeartBeat_Test, types);
        }

        [Fact]
        public void DataPushServiceStopHoldsThePushesUntilStart()
        {
            PushData data = new PushData();
            data.reqType = 4102;
            data.data = "A|mac|0|4102|";
            DataPushService.Stop();
            try
            {
                lock (Global.g_PushData.pushData)
                {
                    Global.g_PushData.pushData.Add(data);
                }
                // After 300 ms the item must still be in the queue, because the service was
                // stopped.
                Thread.Sleep(300);
                lock (Global.g_PushData.pushData)
                {
                    Assert.Contains(data, Global.g_PushData.pushData);
                }
            }
            finally
            {
                // Start runs inside WaitForPush, in finally, so the service restarts even if the
                // check above fails, and the held row must then be delivered.
                Assert.NotNull(Gateway.WaitForPush(4102, data.data, DataPushService.Start));
            }
        }

        [Fact]
        public void AHandlerThatThrowsGetsEachPushOnceAndTheNextPushStillComes()
        {
            int calls = 0;
            // The handler throws only for the first row. The second row must still reach the
            // WaitForPush handler, and calls equal to 1 shows the row that threw was not delivered
            // again.
            DataPushEventHandler handler = (sender, e) =>
            {
                if ("A|mac|0|4105|throws|".Equals(e.Data.Rows[0]["pushData"]))
                {
                    Interlocked.Increment(ref calls);
                    throw new InvalidOperationException("handler failed");
                }
            };
            DataPushService.DataPushed += handler;
            try
            {
                Assert.NotNull(Gateway.WaitForPush(4105, "A|mac|0|4105|after|", () =>
                {
                    Gateway.Queue(4105, "A|mac|0|4105|throws|");
                    Gateway.Queue(4105, "A|mac|0|4105|after|");
                }));
            }
            finally
            {
                DataPushService.DataPushed -= handler;
            }
            Assert.Equal(1, calls);
        }
    }
}
