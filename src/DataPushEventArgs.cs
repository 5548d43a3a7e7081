/*
 * Event data that pairs an integer request type with a DataTable; the constructor sets both, and
 * public setters can replace them later.
 */
using System;
using System.Data;

namespace GoldTrade.Common
{
    public class DataPushEventArgs : EventArgs
    {
        private int _requestType;
        private DataTable _data;

        public int RequestType
        {
            get { return _requestType; }
            set { _requestType = value; }
        }

        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Keeps the table reference as passed, so handlers share that same DataTable object, and a
        /// null argument stays null.
        /// </summary>
        public DataPushEventArgs(int requestType, DataTable data)
        {
            _requestType = requestType;
            _data = data;
        }

    }
}
