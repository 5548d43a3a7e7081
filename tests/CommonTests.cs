/*
 * Tests four shared helpers in GoldTrade.Common, each against fixed inputs.
 * FunctionManage.FindFunction is checked against a Functions.xml written for the test, the
 * separator swap against Encrypt.gdxmcl and gdxmcl_x1, the status names against
 * Global.GetStatusName, and keyed storage against GateWayCom.MyDictionary.
 */
using System;
using System.IO;
using GoldTrade.Common;
using Xunit;

namespace GoldTrade.Common.Tests
{
    public class CommonTests
    {
        [Fact]
        public void FindFunctionLooksUpTheOperatorsFunctionsFile()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Functions.xml");
            // The file goes to the program's base directory, the same path
            // FunctionContext.GetFunctions reads. It is deleted in the finally block so that no
            // later test sees these two function IDs.
            File.WriteAllText(path, "<Functions><Function ID=\"F001\" /><Function ID=\"F002\" /></Functions>");
            try
            {
                Assert.True(FunctionManage.FindFunction("F002"));
                Assert.False(FunctionManage.FindFunction("F999"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GdxmclSwapsSeparators()
        {
            string s;
            Encrypt.gdxmcl("a\u0001b\u0001", out s);
            Assert.Equal("a|b|", s);
            Encrypt.gdxmcl_x1("a|b|", out s);
            Assert.Equal("a\u0001b\u0001", s);
        }

        [Fact]
        public void GetStatusNameNamesKnownStatusesAndDefaults()
        {
            Assert.Equal("登录成功", Global.GetStatusName((int)ConnectionStatusName.CS_LOGINED));
            Assert.Equal("重连中..", Global.GetStatusName((int)ConnectionStatusName.CS_RECONNECTING));
            // 99 matches none of the statuses named above, so it takes the default name.
            Assert.Equal("未初始化", Global.GetStatusName(99));
        }

        [Fact]
        public void MyDictionaryKeepsOrderAndRefusesRepeatedKeys()
        {
            GateWayCom.MyDictionary dict = new GateWayCom.MyDictionary();
            Assert.True(dict.Add('0', "身份证"));
            Assert.True(dict.Add('1', "护照"));
            // A key that is already present is refused with false, and the first value stays under
            // it, as the Get('0') check below shows.
            Assert.False(dict.Add('0', "军官证"));

            Assert.Equal("身份证", dict.Get('0'));
            // Get takes either a char key or an int position, so Get(1) is the second entry added.
            // A position past the end, such as 2 here, gives null, and indexof gives -1 for an
            // absent key.
            Assert.Equal("护照", dict.Get(1));
            Assert.Equal(1, dict.indexof('1'));
            Assert.Equal(-1, dict.indexof('9'));
            Assert.Null(dict.Get(2));
        }
    }
}
