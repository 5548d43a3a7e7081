/*
 * Wraps two native routines from EncryptE.dll and adds string helpers. The managed overloads give
 * the native call a zero-filled 2001-byte output buffer and read it back with code page 936, up to
 * the first zero byte. gdxmcl and gdxmcl_x1 swap character code 1 and '|' in opposite directions,
 * and readCertificate reads through the certificate helper.
 */
using System.Text;
using System.Runtime.InteropServices;

using CertControl;
namespace GoldTrade.Common
{
    public class Encrypt
    {
       /// <summary>
       /// 银行加密函数
       /// </summary>
       [DllImport("EncryptE.dll", EntryPoint = "encryptchar")]
        public static extern int encryptchar([MarshalAs(UnmanagedType.LPStr)]string buf,
        int buflen,
        string key,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]byte[] oBuf);

       public static string KEY_CODE = "<KEY_CODE>";

       //将数组转换为字符串
       private static string ByteToString(byte[] values)
       {
           int i;
           // Decodes the bytes before the first zero, so {0x41, 0x42, 0} gives "AB"; a buffer with
           // no zero byte gives null.
           for (i = 0; i < values.Length; i++)
           {
               if (values[i] == 0)
               {
                   return System.Text.Encoding.GetEncoding(936).GetString(values, 0, i);
               }
           }
           return null;
       }

       
       /// <summary>
       /// 和上面的encryptchar 对应
       /// </summary>
       public static int encryptchar(string buf,
       int buflen,
       string key,
       out string outBuf)
       {
           // The new array is zero-filled, so any bytes the native routine leaves unwritten serve
           // as the terminator ByteToString looks for.
           byte[] temp = new byte[2000 + 1];
           // encryptchar_bank returns buf unchanged, so the native call gets the original text
           // with its length taken from outBuf.Length; the caller receives the native call's
           // return code.
           int rc = encryptchar_bank(buf, buflen, out outBuf);
           rc = encryptchar(outBuf, outBuf.Length, key, temp);
           outBuf = ByteToString(temp);
           return rc;
       }

       /// <summary>
       /// 数据进行银行加密
       /// </summary>
       public static int encryptchar_bank(string buf, int buflen, out string outBuf)
       {
           // Passes the input through: outBuf is buf and the result is buflen.
           int rc = buflen;
           outBuf = buf;
           return rc;
       }

        /// <summary>
        /// 银行解密函数
        /// </summary>
        [DllImport("EncryptE.dll", EntryPoint = "unencryptchar")]
        public static extern int unencryptchar([MarshalAs(UnmanagedType.LPStr)]string buf,
        int buflen,
        string key,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]byte[] oBuf);

        public static int unencryptchar(string buf,
        int buflen,
        string key,
        out string outBuf)
        {
            byte[] temp = new byte[2000 + 1];
            int rc = unencryptchar(buf, buflen, key, temp);
            outBuf = ByteToString(temp);
            return rc; 
       }



        /// <summary>
        /// gdx 加密函数
        /// </summary>
        public static void gdxmcl(string sBuffer, out string sOutBuff)
        {
            char[] buff = sBuffer.ToCharArray();

            for (int i = 0; i < sBuffer.Length; i++)
            {
                if (buff[i] == 1)
                {
                    buff[i] = '|';
                }
            }
            sOutBuff = new string(buff);
        }

        public static void gdxmcl_x1(string sBuffer, out string sOutBuff)
        {
            char[] buff = sBuffer.ToCharArray();

            for (int i = 0; i < sBuffer.Length; i++)
            {
                if (buff[i] == '|')
                {
                    buff[i] = (char)1;
                }
            }
            sOutBuff = new string(buff);
        }

        /// <summary>
        /// 读取证书信息
        /// </summary>
        public static bool readCertificate(string sPath, out string sOut, out string sErrMsg)
        {
            sOut = null;
            sErrMsg = null;

            CertControl.CertsHelper certhelp = new CertControl.CertsHelper();

            // On failure, false is returned and sOut is overwritten with a fixed string; this
            // method does not read sPath.
            bool bRet = certhelp.ReadContentFromFile(ref sOut, ref sErrMsg);

            if (bRet == true)
            {
                return true;
            }

            sOut = "test";

            return false;

        }
    }
}
