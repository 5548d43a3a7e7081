/*
 * Gives the tests a way to log in, build gateway push rows, and feed those rows in. Rows can go
 * through KSInterMG's KSI_PushData_M on the quote connection or straight into DataPushService's
 * queue. The helpers can also wait for a given row to come out of DataPushed and capture what was
 * logged to the console during an action.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GoldTrade.Common;
using Xunit;

namespace GoldTrade.Common.Tests
{
    /// <summary>
    /// 测试辅助: 登录本机代用网关, 以网关一方推送数据, 截取日志
    /// </summary>
    internal static class Gateway
    {
        public const int TRADE_LOGIN = 1;
        public const int QTN_LOGIN = 2;
        public const int TRADE_SERVER = 0;

        /// <summary>
        /// Called through P/Invoke, so KSInterMG.dll has to be loadable by the test process.
        /// </summary>
        [DllImport("KSInterMG.dll")]
        private static extern int KSI_PushData_M(int connectionID, byte[] buf, int len);

        /// <summary>
        /// Only Server1 is filled in. The tests use port 9001 for trade and 9002 for quotes.
        /// </summary>
        public static GateWayCom.tagServerEntry Entry(int port)
        {
            GateWayCom.tagServerEntry entry = new GateWayCom.tagServerEntry();
            entry.Server1.IP = "127.0.0.1";
            entry.Server1.Port = port;
            return entry;
        }

        /// <summary>
        /// 启动服务, 以客户 1001 登录交易网关与行情网关
        /// </summary>
        public static void LogIn()
        {
            // StartUpService must return INTER_OK before anything else. Setting _bUseTestCon to
            // false sends later requests over the trade connection. ret is passed as the assertion
            // message so that a failed login shows the gateway's answer.
            Assert.Equal(Global.INTER_OK, Global.StartUpService());
            GateWayCom.custno = "1001";
            GateWayCom.password = "pw1001";
            GateWayCom.qtnCustNo = "Q1001";
            GateWayCom.qtnPassword = "qpw1001";
            GateWayCom._bUseTestCon = false;
            string ret;
            Assert.True(GateWayCom.GateWayLogin(GateWayCom.g_TradeCon, Entry(9001), TRADE_LOGIN, 0, out ret), ret);
            Assert.True(GateWayCom.GateWayLogin(GateWayCom.g_QtnCon, Entry(9002), QTN_LOGIN, 0, out ret), ret);
        }

        /// <summary>
        /// 推送一行: A|mac|0|功能号|字段4...
        /// </summary>
        public static string Row(FUN_ID fid, params string[] fields)
        {
            // For example, Row(FUN_ID.FID_MarketStatus_Push, "x", "y") gives "A|mac|0|20802|x|y|",
            // so the fields start at '|' position 4, counting from 0.
            return "A|mac|0|" + (int)fid + "|" + string.Join("|", fields) + "|";
        }

        public static void Push(params string[] rows)
        {
            // The rows are joined with NUL characters, so one call delivers several rows in order
            // on the quote connection.
            byte[] buf = Encoding.UTF8.GetBytes(string.Join("\0", rows));
            Assert.Equal(0, KSI_PushData_M(GateWayCom.g_QtnCon, buf, buf.Length));
        }

        /// <summary>
        /// 不经网关, 直接放入 DataPushService 的推送队列
        /// </summary>
        public static void Queue(int requestType, string data)
        {
            PushData push = new PushData();
            push.reqType = requestType;
            push.data = data;
            lock (Global.g_PushData.pushData)
            {
                Global.g_PushData.pushData.Add(push);
            }
        }

        /// <summary>
        /// 执行 action, 等 DataPushService 交出该请求类型的这一行推送 (之前测试留下的推送不算)
        /// </summary>
        public static DataPushEventArgs WaitForPush(int requestType, string row, Action action)
        {
            DataPushEventArgs pushed = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The handler matches both the request type and the exact row text, so a push left
            // over from an earlier test cannot satisfy it. If the five-second wait runs out,
            // pushed stays null, and callers check for that with NotNull.
            DataPushEventHandler handler = (sender, e) =>
            {
                if (e.RequestType == requestType && row.Equals(e.Data.Rows[0]["pushData"]))
                {
                    pushed = e;
                    done.Set();
                }
            };
            DataPushService.DataPushed += handler;
            try
            {
                action();
                done.Wait(5000);
            }
            finally
            {
                DataPushService.DataPushed -= handler;
            }
            return pushed;
        }

        public static string CaptureLog(Action action)
        {
            // Console.Out is swapped only while the action runs and is restored in finally.
            // Anything written to the console in that window, from any thread, ends up in the
            // returned text.
            TextWriter old = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return log.ToString();
        }
    }
}
