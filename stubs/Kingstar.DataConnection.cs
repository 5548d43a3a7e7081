// 代用品: 代替金仕达框架 Kingstar.DataConnection (无法取得原件), 只含本项目用到的成员.
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingstar.DataConnection
{
    public interface IKSDataConnection
    {
        bool IfNeedPush { get; set; }
        event EventHandler ConnectionReseted;
        event DataReceivedEventHandler DataReceived;
        string RequestType { get; set; }
        int RetCode { get; }
        bool PushOnly { get; set; }
        string RetMessage { get; }
        DataConnectionState State { get; }
        List<CommandParam> Params { get; }
        void Open();
        void Close();
        void Reset();
        FieldDescriptor[] GetFieldDescriptors();
        void ExecCommand();
        Object[] Read();
    }

    /// <summary>
    /// 命令参数
    /// </summary>
    public class CommandParam
    {
    }

    public enum DataConnectionState
    {
        Closed,
        Opened,
    }

    public class FieldDescriptor
    {
        private string _fieldName;
        private Type _fieldType;

        /// <summary>
        /// fieldSize: 字段长度, 代用品不用它
        /// </summary>
        public FieldDescriptor(string fieldName, Type fieldType, int fieldSize)
        {
            _fieldName = fieldName;
            _fieldType = fieldType;
        }

        public string FieldName
        {
            get { return _fieldName; }
        }

        public Type FieldType
        {
            get { return _fieldType; }
        }
    }

    public class DataConnectionException : Exception
    {
        public DataConnectionException(string message) : base(message) { }
        public DataConnectionException(string message, Exception inner) : base(message, inner) { }
    }

    public class DataConnectionArgumentException : DataConnectionException
    {
        public DataConnectionArgumentException(string message) : base(message) { }
    }

    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);

    public class DataReceivedEventArgs : EventArgs
    {
        private DataTable _data;

        public DataReceivedEventArgs(DataTable data)
        {
            _data = data;
        }

        public DataTable Data
        {
            get { return _data; }
        }
    }
}
