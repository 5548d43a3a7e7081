using System;
using GoldTrade.Common;
using Kingstar.DataConnection;
using Xunit;

namespace GoldTrade.Common.Tests
{
    public class SpxConnectionTests
    {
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
            conn.ConnectionReseted += (sender, e) => reseted++;

            conn.Open();
            Assert.Equal(DataConnectionState.Opened, conn.State);
            conn.Close();
            Assert.Equal(DataConnectionState.Closed, conn.State);
            conn.Reset();
            Assert.Equal(DataConnectionState.Opened, conn.State);
            Assert.Equal(1, reseted);
        }

        [Fact]
        public void ExecCommandNeedsARequestTypeAndSetsTheFields()
        {
            SpxConnection conn = new SpxConnection();
            Assert.Throws<DataConnectionArgumentException>(() => conn.ExecCommand());

            conn.RequestType = ((int)FUN_ID.FID_QuoteSnap_Push).ToString();
            conn.ExecCommand();
            FieldDescriptor[] fields = conn.GetFieldDescriptors();
            Assert.Equal("pushData", Assert.Single(fields).FieldName);
        }
    }
}
