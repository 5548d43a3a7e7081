/*
 * Keeps configuration as key/value pairs in an XML document that is DES-encrypted with a fixed key
 * and IV and stored as Base64 text. EncryptEx.DES converts between plain strings and Base64
 * ciphertext in both directions. ConfigureServiceEx is a static front for one ConfiguresEX store,
 * which does the XML and file work. InitializeService must run first to create the store and
 * remember the path; Load then fills it, and Get, Set and Contains forward to it until Save writes
 * it back.
 */
using System;
using System.Collections;
using System.Text;
using Kingstar.Core;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace GoldTrade.Common
{
    internal class EncryptEx
    {
        public class DES
        {
            //必须是八位
            private const String KEY_64 = "CHANGEME";
            /// <summary>
            /// DES takes a 64-bit key and a 64-bit IV, and ASCII gives one byte per character, so
            /// each of these strings has to be exactly eight characters long.
            /// </summary>
            private const String IV_64 = "CHANGEME";
            public static String Encode(
                String data)
            {
                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                byte[] byKey = asciiEncoding.GetBytes(KEY_64);
                byte[] byIV = asciiEncoding.GetBytes(IV_64);
                System.Security.Cryptography.DESCryptoServiceProvider cryptoProvider =
                    new System.Security.Cryptography.DESCryptoServiceProvider();

                MemoryStream ms = new MemoryStream();
                CryptoStream cst = new CryptoStream(ms,
                    cryptoProvider.CreateEncryptor(byKey, byIV),
                    CryptoStreamMode.Write);

                // The StreamWriter writes the text as UTF-8, which matches the StreamReader
                // default in Decode, so non-ASCII text such as Chinese survives the round trip.
                StreamWriter sw = new StreamWriter(cst);
                sw.Write(data);
                sw.Flush();
                // FlushFinalBlock pads and writes the last block; without it the tail of the text
                // would never reach ms. Example: 5 ASCII characters pad to one 8-byte block, which
                // becomes 12 Base64 characters.
                cst.FlushFinalBlock();
                sw.Flush();
                // GetBuffer returns the whole internal array, which can be longer than what was
                // written, so only the first ms.Length bytes are encoded.
                return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
            }

            public static String Decode(
                String data)
            {
                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                byte[] byKey = asciiEncoding.GetBytes(KEY_64);
                byte[] byIV = asciiEncoding.GetBytes(IV_64);
                byte[] byEnc;
                // Null or non-Base64 input returns an empty string instead of throwing, but a
                // ciphertext that fails the padding check still throws from ReadToEnd.
                try
                {
                    byEnc = Convert.FromBase64String(data);
                }
                catch
                {
                    return "";
                }
                System.Security.Cryptography.DESCryptoServiceProvider cryptoProvider =
                    new System.Security.Cryptography.DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream(byEnc);
                CryptoStream cst = new CryptoStream(ms,
                    cryptoProvider.CreateDecryptor(byKey, byIV),
                    CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cst);
                return sr.ReadToEnd();
            }
        }
    }

    public class ConfigureServiceEx
    {
        /// <summary>
        /// The paths are built once, by plain concatenation, which relies on BaseDirectory ending
        /// in a directory separator.
        /// </summary>
        public static string _basePath = AppDomain.CurrentDomain.BaseDirectory;
        public static string _EncryptConfigureFile = (_basePath + "Config\\ConfigureEx.xml");

        public static string _CorpDir = (_basePath + "Config\\Corp\\");
        public static string _PersDir = (_basePath + "Config\\Person\\");

        private static string _configureFilePath = null;
        private static ConfiguresEX _configures = null;

        public static event ConfigureChangedEventHandler ConfigureChanged;

        /// <summary>
        /// Re-raises store changes with a null sender, so subscribers can tell what changed only
        /// from the event arguments.
        /// </summary>
        private static void Configures_ConfigureChanged(object sender, ConfigureChangedEventArgs e)
        {
            if (ConfigureChanged != null)
            {
                ConfigureChanged(null, e);
            }
        }

        /// <summary>
        /// Before InitializeService this throws NullReferenceException, because _configures is
        /// still null.
        /// </summary>
        public static bool Contains(string configure)
        {
            return _configures.Contains(configure);
        }

        /// <summary>
        /// A missing key, a null key or an uninitialized service all come out as
        /// ConfigureArgumentException, with the original exception as the inner one.
        /// </summary>
        public static string Get(string configure)
        {
            try
            {
                return _configures[configure];
            }
            catch (Exception ex)
            {
                throw new ConfigureArgumentException(String.Format("无效的配置项:{0}", configure), ex);
            }
        }

        /// <summary>
        /// When the key is absent, the default is stored in memory and returned without a change
        /// event; it reaches the file only on the next Save.
        /// </summary>
        public static string Get(string configure, string defaultValue)
        {
            return _configures.Get(configure, defaultValue);
        }

        /// <summary>
        /// Once a store exists, later calls return at once, even with a different path; a null path
        /// throws and leaves the service uninitialized.
        /// </summary>
        public static void InitializeService(string configureFilePath)
        {
            // 重复初始化
            if (_configures != null)
            {
                return;
            }

            // 验证参数
            if (configureFilePath == null)
            {
                throw new ConfigureArgumentException("配置管理服务配置文件路径不能为空");
            }

            // 初始化
            _configureFilePath = configureFilePath;
            _configures = new ConfiguresEX();
            // Removing the handler before adding it keeps it from being attached twice.
            _configures.ConfigureChanged -= Configures_ConfigureChanged;
            _configures.ConfigureChanged += Configures_ConfigureChanged;
        }
        /// <summary>
        /// When the file does not exist, Save creates it from the still-empty store. A missing
        /// directory raises DirectoryNotFoundException instead, which is wrapped like decryption
        /// and XML errors.
        /// </summary>
        public static void Load()
        {
            if (_configures == null)
            {
                throw new ConfigureInvalidOperationException("配置管理服务尚未初始化");
            }
            try
            {
                _configures.Load(_configureFilePath);
            }
            catch (FileNotFoundException)
            {
                Save();
            }
            catch (Exception ex)
            {
                throw new ConfigureConfigureException(String.Format("加载配置管理数据异常:\r\n{0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Overwrites the whole file with the encrypted contents; before InitializeService the null
        /// store makes this throw, and that is wrapped like any other failure.
        /// </summary>
        public static void Save()
        {
            try
            {
                _configures.Save(_configureFilePath);
            }
            catch (Exception ex)
            {
                throw new ConfigureConfigureException(String.Format("存储配置管理数据异常:\r\n{0}", ex.Message), ex);
            }
        }
        /// <summary>
        /// The store raises ConfigureChanged only when the value really differs; the new value
        /// stays in memory until Save.
        /// </summary>
        public static void Set(string configure, string value)
        {
            _configures[configure] = value;
        }

        /// <summary>
        /// Returns null on any failure after writing the message to the console, so an absent key
        /// and a stored null look the same to the caller.
        /// </summary>
        public static string TryGet(string configure)
        {
            string value = null;
            try
            {
                value = Get(configure);
            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
            }
            return value;
        }

        public static string ConfigureFilePath
        {
            get
            {
                return _configureFilePath;
            }
        }

        public static bool Initialized
        {
            get
            {
                return (_configures != null);
            }
        }
    }

    #region 辅助类
    /// <summary>
    /// This is the root object XmlSerializer reads and writes. The XmlArrayItem attribute tells it
    /// that the untyped ArrayList holds ConfigureDescriptorEx elements.
    /// </summary>
    [XmlRoot]
    public class ConfigureContentEx
    {
        private ArrayList _configureDescriptors;

        [XmlArrayItem("ConfigureDescriptorEx", typeof(ConfigureDescriptorEx))]
        public ArrayList ConfigureDescriptors
        {
            get
            {
                return _configureDescriptors;
            }
            set
            {
                _configureDescriptors = value;
            }
        }
    }

    /// <summary>
    /// Holds one entry: the key is written as the Key attribute and the value as a Value child
    /// element. XmlSerializer uses the parameterless constructor when it reads.
    /// </summary>
    [XmlRoot]
    public class ConfigureDescriptorEx
    {
        private string _configureKey;
        private string _configureValue;

        public ConfigureDescriptorEx()
        {
            _configureKey = null;
            _configureValue = null;
        }

        public ConfigureDescriptorEx(string configureKey, string configureValue)
        {
            _configureKey = configureKey;
            _configureValue = configureValue;
        }

        [XmlAttribute(AttributeName = "Key")]
        public string ConfigureKey
        {
            get
            {
                return _configureKey;
            }
            set
            {
                _configureKey = value;
            }
        }

        [XmlElement("Value")]
        public string ConfigureValue
        {
            get
            {
                return _configureValue;
            }
            set
            {
                _configureValue = value;
            }
        }
    }
    #endregion

}
