// 代用品: 代替证书辅助库 CertControl (无法取得原件), 只含本项目用到的成员.
using System;
using System.IO;

namespace CertControl
{
    public class CertsHelper
    {
        /// <summary>
        /// 客户端证书文件, 放在程序目录下
        /// </summary>
        private const string CertFileName = "ClientCert.cer";

        /// <summary>
        /// 读取证书文件的内容; 读不到时返回 false 并给出错误信息
        /// </summary>
        public bool ReadContentFromFile(ref string content, ref string errorMessage)
        {
            try
            {
                content = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CertFileName));
                return true;
            }
            catch (IOException ex)
            {
                errorMessage = "读取证书失败: " + ex.Message;
                return false;
            }
        }
    }
}
