using System;
using System.Data;
using System.Net;
using GoldTrade.Common;
using Kingstar.Core;
using Xunit;

namespace GoldTrade.Common.Tests
{
    public class GateWayComTests
    {
        public GateWayComTests()
        {
            Gateway.LogIn();
        }

        /// <summary>
        /// Builds the request as a one-column table named 请求包, one row per field in order. The
        /// first field is the function number and the second the flag that tells a single answer
        /// from one split into records.
        /// </summary>
        private static DataTable Request(params string[] rows)
        {
            DataTable indt = new DataTable();
            indt.Columns.Add("请求包");
            foreach (string row in rows)
            {
                indt.Rows.Add(row);
            }
            return indt;
        }

        [Fact]
        public void StartUpServiceKnowsMacAndIpAndRunsThePushThread()
        {
            // mac must be six upper-case hex pairs joined by '-'. ip must parse as an address and
            // must not be loopback.
            Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", GateWayCom.mac);
            IPAddress address;
            Assert.True(IPAddress.TryParse(GateWayCom.ip, out address));
            Assert.False(IPAddress.IsLoopback(address));

            PushData data = new PushData();
            data.reqType = 4101;
            data.data = "A|mac|0|4101|";
            // A PushData put straight into Global.g_PushData.pushData, under the same lock other
            // users take, must come back as a DataPushed event within five seconds. That shows the
            // push thread is running.
            DataPushEventArgs pushed = Gateway.WaitForPush(4101, data.data, () =>
            {
                lock (Global.g_PushData.pushData)
                {
                    Global.g_PushData.pushData.Add(data);
                }
            });
            Assert.Equal("A|mac|0|4101|", pushed.Data.Rows[0]["pushData"]);
        }

        [Fact]
        public void GateWayTestAcceptsAGoodEntryAndRefusesABadOne()
        {
            string msg;
            // A usable entry gives "[2]连接成功!". Port 0 is refused with a message containing
            // "invalid server".
            Assert.True(GateWayCom.GateWayTest(GateWayCom.g_TestCon, Gateway.Entry(9001), out msg));
            Assert.Equal("[2]连接成功!", msg);
            Assert.False(GateWayCom.GateWayTest(GateWayCom.g_TestCon, Gateway.Entry(0), out msg));
            Assert.Contains("invalid server", msg);
        }

        [Fact]
        public void TradeLoginIsAcceptedAndReportedLoggedIn()
        {
            string ret;
            // The log is taken from the console, where LoggingService writes each record. The
            // request line must show the password as ****** and never "pw1001".
            string log = Gateway.CaptureLog(() =>
                Assert.True(GateWayCom.GateWayLogin(GateWayCom.g_TradeCon, Gateway.Entry(9001), Gateway.TRADE_LOGIN, 0, out ret)));
            Assert.Equal((int)ConnectionStatusName.CS_LOGINED, GateWayCom.g_TradeConStatus);

            //日志中隐藏密码
            Assert.Contains("发送请求:R|", log);
            Assert.Contains("|1001|******|", log);
            Assert.DoesNotContain("pw1001", log);
        }

        [Fact]
        public void LoginWithAnEmptyPasswordIsRefused()
        {
            GateWayCom.password = "";
            string ret;
            // The refusal comes back as an answer whose fourth '|' field is "N". The next test's
            // LogIn restores the password.
            Assert.False(GateWayCom.GateWayLogin(GateWayCom.g_TestCon, Gateway.Entry(9001), Gateway.TRADE_LOGIN, 0, out ret));
            Assert.Equal("N", ret.Split('|')[3]);
        }

        [Fact]
        public void QuoteLoginReRegistersTheQuotePush()
        {
            CommandBusService.InitializeService();
            string ret;
            string log = Gateway.CaptureLog(() =>
                Assert.True(GateWayCom.GateWayLogin(GateWayCom.g_QtnCon, Gateway.Entry(9002), Gateway.QTN_LOGIN, 0, out ret)));
            // The pattern requires function 20704 in the fourth field, Q1001 as the customer, a
            // masked password, the market list "00,*;10,*;11,*;01,*;" and then -1.
            Assert.Matches(@"发送请求:R\|[^|]*\|\d+\|20704\|[^|]*\|[^|]*\|Q1001\|\*+\|00,\*;10,\*;11,\*;01,\*;\|-1\|", log);
        }

        [Fact]
        public void ChangLoginCmdNeedsAnOpenTradeConnection()
        {
            string msg;
            Assert.True(GateWayCom.ChangLoginCmd(out msg));
            Assert.Equal("修改成功!", msg);

            // Closing the trade connection returns 0 and marks it CS_DISCONNECTED, after which
            // ChangLoginCmd fails with "not open". The next test's LogIn opens the connection
            // again.
            Assert.Equal(0, GateWayCom.KSI_Close_M(GateWayCom.g_TradeCon));
            Assert.Equal((int)ConnectionStatusName.CS_DISCONNECTED, GateWayCom.g_TradeConStatus);
            Assert.False(GateWayCom.ChangLoginCmd(out msg));
            Assert.Contains("not open", msg);
        }

        [Fact]
        public void CheckAppVersionAsksTheGateway()
        {
            string req, ret;
            // GetSpxPackHead builds the header for function 20700 on the trade server, and "V1.0|"
            // is appended as the version. g_TestCon is never logged in by LogIn, so the second
            // call must fail.
            GateWayCom.GetSpxPackHead(20700, Gateway.TRADE_SERVER, out req);
            Assert.True(GateWayCom.CheckAppVersion(GateWayCom.g_TradeCon, Gateway.Entry(9001), req + "V1.0|", out ret));
            Assert.EndsWith("|Y|1|V1.0|", ret);

            Assert.False(GateWayCom.CheckAppVersion(GateWayCom.g_TestCon, Gateway.Entry(9001), req, out ret));
            Assert.Contains("not logged in", ret);
        }

        [Fact]
        public void SendToServerReturnsThePlainAnswerInOneRow()
        {
            DataTable outdt;
            string errmsg;
            Assert.Equal(0, GateWayCom.SendToServer(Gateway.TRADE_SERVER, Request("20100", "0", "Au(T+D)", "10"), out outdt, out errmsg));
            Assert.Equal("成功", errmsg);
            // The single answer row holds the function number, then "Y", then further fields,
            // ending with the request's own values.
            Assert.Equal(new object[] { "20100", "Y", "2", "Au(T+D)", "10" }, Assert.Single(outdt.Select()).ItemArray);
        }

        [Fact]
        public void SendToServerSplitsTheAnswerIntoOneRowPerRecord()
        {
            DataTable outdt;
            string errmsg;
            // With flag "1", each of the three records becomes its own row, and each row starts
            // with the function number and "Y".
            Assert.Equal(0, GateWayCom.SendToServer(Gateway.TRADE_SERVER, Request("20101", "1", "r1", "r2", "r3"), out outdt, out errmsg));
            Assert.Equal(3, outdt.Rows.Count);
            Assert.Equal(new object[] { "20101", "Y", "r1" }, outdt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "20101", "Y", "r3" }, outdt.Rows[2].ItemArray);
        }

        [Fact]
        public void SendToServerRefusesShortRequestsAndConnectionsNotLoggedIn()
        {
            DataTable outdt;
            string errmsg;
            // A request holding only the function number is refused with -1 and its own message.
            Assert.Equal(-1, GateWayCom.SendToServer(Gateway.TRADE_SERVER, Request("20100"), out outdt, out errmsg));
            Assert.Equal("请求包格式不正确", errmsg);

            // This routes the request over the test connection, which is not logged in.
            GateWayCom._bUseTestCon = true;
            Assert.NotEqual(0, GateWayCom.SendToServer(Gateway.TRADE_SERVER, Request("20100", "0", "x"), out outdt, out errmsg));
            Assert.Contains("not logged in", errmsg);
        }

        [Fact]
        public void FinalClosesTheConnectionsAndStops()
        {
            // Final must leave both connections CS_STOPPED and make requests fail. KSI_Start_M in
            // the finally block starts the service again so that the next test's LogIn can run.
            GateWayCom.Final();
            try
            {
                Assert.Equal((int)ConnectionStatusName.CS_STOPPED, GateWayCom.g_TradeConStatus);
                Assert.Equal((int)ConnectionStatusName.CS_STOPPED, GateWayCom.KSI_GetConnectionStatus_M(GateWayCom.g_QtnCon));
                DataTable outdt;
                string errmsg;
                Assert.NotEqual(0, GateWayCom.SendToServer(Gateway.TRADE_SERVER, Request("20100", "0", "x"), out outdt, out errmsg));
            }
            finally
            {
                GateWayCom.KSI_Start_M();
            }
        }
    }
}
