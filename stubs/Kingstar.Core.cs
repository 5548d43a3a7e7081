// 代用品: 代替金仕达框架 Kingstar.Core (无法取得原件), 只含本项目及其调用方用到的成员.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace Kingstar.Core
{
    /// <summary>
    /// 日志服务: 每条记录连同级别写到控制台
    /// </summary>
    public static class LoggingService
    {
        private static string _configureFilePath = null;

        public static bool Initialized
        {
            get { return _configureFilePath != null; }
        }

        public static void InitializeService(string configureFilePath)
        {
            _configureFilePath = configureFilePath;
        }

        /// <summary>
        /// 代用品没有日志配置可读, 一律写到控制台
        /// </summary>
        public static void Load()
        {
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Fatal(string message)
        {
            Write("FATAL", message);
        }

        private static void Write(string level, string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
        }
    }

    public delegate void CommandHandler(int command, object[] args);

    /// <summary>
    /// 命令总线: 把命令及参数交给订阅了该命令号的处理者
    /// </summary>
    public static class CommandBusService
    {
        private static readonly Dictionary<int, List<CommandHandler>> _handlers = new Dictionary<int, List<CommandHandler>>();
        private static bool _initialized = false;

        public static bool Initialized
        {
            get { return _initialized; }
        }

        public static void InitializeService()
        {
            _initialized = true;
        }

        public static void Subscribe(int command, CommandHandler handler)
        {
            lock (_handlers)
            {
                List<CommandHandler> list;
                if (!_handlers.TryGetValue(command, out list))
                {
                    list = new List<CommandHandler>();
                    _handlers[command] = list;
                }
                list.Add(handler);
            }
        }

        public static void Dispatch(int command, params object[] args)
        {
            List<CommandHandler> list;
            CommandHandler[] handlers = new CommandHandler[0];
            lock (_handlers)
            {
                if (_handlers.TryGetValue(command, out list))
                {
                    handlers = list.ToArray();
                }
            }
            foreach (CommandHandler handler in handlers)
            {
                handler(command, args);
            }
        }

        /// <summary>
        /// 在线程池中分发, 完成后调用 callback (可为 null)
        /// </summary>
        public static void DispatchAsync(int command, CommandHandler callback, params object[] args)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Dispatch(command, args);
                if (callback != null)
                {
                    callback(command, args);
                }
            });
        }
    }

    public delegate void ConfigureChangedEventHandler(object sender, ConfigureChangedEventArgs e);

    public class ConfigureChangedEventArgs : EventArgs
    {
        private string _configure;
        private string _oldValue;
        private string _newValue;

        public ConfigureChangedEventArgs(string configure, string oldValue, string newValue)
        {
            _configure = configure;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public string Configure
        {
            get { return _configure; }
        }

        public string OldValue
        {
            get { return _oldValue; }
        }

        public string NewValue
        {
            get { return _newValue; }
        }
    }

    public class ConfigureArgumentException : ArgumentException
    {
        public ConfigureArgumentException(string message) : base(message) { }
        public ConfigureArgumentException(string message, Exception inner) : base(message, inner) { }
    }

    public class ConfigureInvalidOperationException : InvalidOperationException
    {
        public ConfigureInvalidOperationException(string message) : base(message) { }
    }

    public class ConfigureConfigureException : Exception
    {
        public ConfigureConfigureException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// 操作员被授予的功能
    /// </summary>
    [XmlType("Function")]
    public class FunctionConfigureDescriptor
    {
        [XmlAttribute]
        public string ID;
    }

    public static class FunctionContext
    {
        /// <summary>
        /// 从程序目录下的 Functions.xml 读取操作员的功能; 没有该文件时为空
        /// 格式: &lt;Functions&gt;&lt;Function ID="..." /&gt;&lt;/Functions&gt;
        /// </summary>
        public static List<FunctionConfigureDescriptor> GetFunctions()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Functions.xml");
            if (!File.Exists(path))
            {
                return new List<FunctionConfigureDescriptor>();
            }
            XmlSerializer serializer = new XmlSerializer(typeof(List<FunctionConfigureDescriptor>), new XmlRootAttribute("Functions"));
            using (StreamReader reader = new StreamReader(path))
            {
                return (List<FunctionConfigureDescriptor>)serializer.Deserialize(reader);
            }
        }
    }
}
