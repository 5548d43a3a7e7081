/*
 * Implements IKSDataConnection by listening to DataPushService instead of sending requests: each
 * pushed table whose request type equals this connection's RequestType is passed on through
 * DataReceived. The constructor, Open and Reset attach the handler, and Close detaches it.
 * ExecCommand only checks that a request type was set and publishes a one-column field layout.
 * Read returns generated rows from an internal counter.
 */
using System;
using System.Collections.Generic;
using Kingstar.DataConnection;

namespace GoldTrade.Common
{
    public class SpxConnection : IKSDataConnection
    {
        #region IKSDataConnection 成员
        private String _retMessage = "";
        private List<CommandParam> _params = new List<CommandParam>();

        private int _requestType;
        private int _retCode;
        private bool _bPushOnly = true;

        private DataConnectionState _state;
        private FieldDescriptor[] _fieldDescriptors; 

        /// <summary>
        /// Next value for Read. It only increases, so a connection produces at most 100000 rows in
        /// its lifetime.
        /// </summary>
        int pos = 0;

        bool _ifNeedPush = false;
        public bool IfNeedPush         
        {
            get
            {
                return _ifNeedPush;
            }
            set
            {
                _ifNeedPush = value;
            }
        }

        public event System.EventHandler ConnectionReseted;
        public event DataReceivedEventHandler DataReceived;
        /// <summary>
        /// The setter uses int.Parse, so "100001" becomes 100001, a non-number throws
        /// FormatException and null throws ArgumentNullException. The unset value 0 is what
        /// ExecCommand rejects.
        /// </summary>
        public string RequestType
        {
            get
            {
                return _requestType.ToString();
            }
            set
            {
                _requestType = int.Parse(value);
            }
        }

        public int RetCode
        {
            get { return _retCode; }
        }

        public bool PushOnly
        {
            get
            {
                return _bPushOnly;
            }
            set
            {
                _bPushOnly = value;
            }
        }

        public string RetMessage
        {
            get
            {
                return _retMessage;
            }
        }

        public DataConnectionState State
        {
            get { return _state; }
        }

        public List<CommandParam> Params
        {
            get { return _params; }
        }
        
        /// <summary>
        /// Removing before adding keeps one subscription per instance, since a new delegate with
        /// the same target and method counts as equal. The static event keeps this instance alive
        /// until Close removes the handler, and pushes arrive even before Open.
        /// </summary>
        public SpxConnection()
        {
            DataPushService.DataPushed -= new DataPushEventHandler(DataPushService_DataPushed);
            DataPushService.DataPushed += new DataPushEventHandler(DataPushService_DataPushed);

        }
        public void Open()
        {
            try
            {
                _state = DataConnectionState.Opened;
                DataPushService.DataPushed -= new DataPushEventHandler(DataPushService_DataPushed);
                DataPushService.DataPushed += new DataPushEventHandler(DataPushService_DataPushed);
            }
            catch (DataConnectionException ex)
            {
                throw ex;
            }
            catch (Exception e)
            {
                throw new DataConnectionException(e.Message, e);
            }
        }

        public void Close()
        {
            try
            {
                _state = DataConnectionState.Closed;
                DataPushService.DataPushed -= new DataPushEventHandler(DataPushService_DataPushed);
            }
            catch (Exception e)
            {
                throw new DataConnectionException(e.Message, e);
            }
        }

        /// <summary>
        /// Leaves the connection Opened with exactly one subscription whether or not Close ran,
        /// then raises ConnectionReseted.
        /// </summary>
        public void Reset()
        {
            try
            {
                _state = DataConnectionState.Opened;
                DataPushService.DataPushed -= new DataPushEventHandler(DataPushService_DataPushed);
                DataPushService.DataPushed += new DataPushEventHandler(DataPushService_DataPushed);
                OnConnectionReseted(null);
            }
            catch (Exception e)
            {
                throw new DataConnectionException(e.Message, e);
            }
        }

        public FieldDescriptor[] GetFieldDescriptors()
        {
            return _fieldDescriptors;
        }

        public void ExecCommand()
        {
            try
            {
                // Rejects only the unset value 0; any other number is accepted, even one no
                // producer uses.
                if (_requestType == 0)
                {
                    throw new DataConnectionArgumentException(String.Format("命令参数输入错误"));
                }
                _fieldDescriptors = CheckFields();
            }
            catch (DataConnectionException ex)
            {
                throw ex;
            }
            catch (System.Exception e)
            {
                throw new DataConnectionException(e.Message, e);
            }
        }

        /// <summary>
        /// With pos at 0 this returns {0, 1, 2, 3} and pos becomes 1; once pos reaches 100000,
        /// every call returns null.
        /// </summary>
        public Object[] Read()
        {
            Object[] data = null;

            if (pos < 100000)
            {
                data = new object[] { pos, pos + 1, pos + 2, pos + 3 };
                pos++;
            }

            return data;
        }

        #endregion

        private FieldDescriptor[] CheckFields()
        {
            List<FieldDescriptor> fieldList = new List<FieldDescriptor>();
            fieldList.Add(new FieldDescriptor("pushData", typeof(String), 512));
       
            return fieldList.ToArray();
        }

        /// <summary>
        /// Runs on the push thread while DataPushService holds the queue lock; e.Data is the
        /// one-row table built for that item.
        /// </summary>
        private void DataPushService_DataPushed(object sender, DataPushEventArgs e)
        {
            if (e.RequestType == _requestType)
            {
                OnDataReceived(new DataReceivedEventArgs(e.Data));
            }
        }

        /// <summary>
        /// Passes null as the event arguments, whatever e is.
        /// </summary>
        protected virtual void OnConnectionReseted(EventArgs e)
        {
            if (ConnectionReseted != null)
                ConnectionReseted(this, null);
        }

        protected virtual void OnDataReceived(DataReceivedEventArgs e)
        {
            if (DataReceived != null)
            {
                DataReceived(this, e);
            }
        }
    }
}
