using System;
using System.Collections.Generic;
using GoldTrade.Common;
using Kingstar.DataConnection;
using Xunit;

namespace GoldTrade.Common.Tests
{
    public class SpxConnectionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test creates its connection only
        /// after the service has been started.
        /// </summary>
        public SpxConnectionTests()
        {
            //应用程序先启动服务, 再建立连接
            Global.StartUpService();
        }

        [Fact]
        public void OpenCloseAndResetChangeState()
        {
            SpxConnection conn = new SpxConnection();
            int reseted = 0;
            // The counter lets the test prove that Reset raises ConnectionReseted exactly once.
            conn.ConnectionReseted += (sender, e) => reseted++;

            conn.Open();
            Assert.Equal(DataConnectionState.Opened, conn.State);
            conn.Close();
            Assert.Equal(DataConnectionState.Closed, conn.State);
            // Reset works on a closed connection too: it moves the state from Closed back to
            // Opened and takes the counter from 0 to 1.
            conn.Reset();
            Assert.Equal(DataConnectionState.Opened, conn.State);
            Assert.Equal(1, reseted);
        }

        [Fact]
        public void ExecCommandNeedsARequestTypeAndSetsTheFields()
        {
            SpxConnection conn = new SpxConnection();
            // ExecCommand must reject a call made before any RequestType is set.
            Assert.Throws<DataConnectionArgumentException>(() => conn.ExecCommand());

            // RequestType is a string, so the numeric function id is converted to text.
            conn.RequestType = ((int)FUN_ID.FID_QuoteSnap_Push).ToString();
            conn.ExecCommand();
            FieldDescriptor[] fields = conn.GetFieldDescriptors();
            // The push request describes a single field named pushData.
            Assert.Equal("pushData", Assert.Single(fields).FieldName);
        }

        [Fact]
        public void AClosedConnectionGetsNoPushesUntilOpenedAgain()
        {
            SpxConnection conn = new SpxConnection();
            conn.RequestType = "4104";
            List<object> received = new List<object>();
            // The handler keeps the pushData value from the first row of each push.
            conn.DataReceived += (sender, e) => received.Add(e.Data.Rows[0]["pushData"]);

            conn.Close();
            // This push is asserted to reach Gateway while the connection is closed, so its
            // absence from received shows that Close stops delivery.
            Assert.NotNull(Gateway.WaitForPush(4104, "A|mac|0|4104|closed|", () => Gateway.Queue(4104, "A|mac|0|4104|closed|")));
            conn.Open();
            Assert.NotNull(Gateway.WaitForPush(4104, "A|mac|0|4104|opened|", () => Gateway.Queue(4104, "A|mac|0|4104|opened|")));
            // Only the push sent after Open reaches the handler.
            Assert.Equal(new object[] { "A|mac|0|4104|opened|" }, received);
        }
    }
}
