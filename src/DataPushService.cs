/*
 * Delivers queued push messages to subscribers on one background thread. Producers add PushData
 * items to Global.g_PushData.pushData. Every 100 ms the thread locks that list, wraps each item's
 * text in a one-row, one-column DataTable, raises DataPushed with the item's request type, and
 * then empties the list. The thread starts when the class is first used and runs until Stop aborts
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;


using System.Xml.Schema;

using Kingstar.DataConnection;
using Kingstar.Core;

namespace GoldTrade.Common
{
    public delegate void DataPushEventHandler(object sender, DataPushEventArgs e);

    public static class DataPushService
    {
        private static Thread pushCheckThread=null;

        public static event DataPushEventHandler DataPushed;

        static DataPushService()
        {
            Start();
        }

        /// <summary>
        /// Does nothing while the thread is alive, so repeated calls, including the one from the
        /// static constructor, leave at most one thread running.
        /// </summary>
        public static void Start()
        {
            if (pushCheckThread == null ||
                !pushCheckThread.IsAlive)
            {
                pushCheckThread = new Thread(pushCheckThreadProc);
                pushCheckThread.IsBackground = true;
                pushCheckThread.Priority = ThreadPriority.Normal;
                pushCheckThread.Start();
            }
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside the loop, whose handler breaks out; Join then
        /// waits for the thread to end.
        /// </summary>
        public static void Stop()
        {
            if (pushCheckThread != null &&
                pushCheckThread.ThreadState != ThreadState.Stopped)
            {
                pushCheckThread.Abort();
                pushCheckThread.Join();
            }
        }

        /// <summary>
        /// The inner loop never exits on its own, since maxCount is always 3. Any exception other
        /// than an abort is written to the console and the outer loop enters the inner one again; a
        /// lock on a still-null list throws and is handled this way.
        /// </summary>
        private static void pushCheckThreadProc()
        {
            while (true)
            {
                #region 检查推送
                try
                {
                    int maxCount = 0;
                    int i = 0;

                    while (true)
                    {
                           maxCount = 3;

                        if (maxCount <= 0)
                        {
                            break;
                        }
                        else
                        {
                           // Subscribers run inside this lock on the push thread, so a producer
                           // adding to the list waits until every item of the batch has been
                           // delivered.
                           lock (Global.g_PushData.pushData)
                           {
                               for (i = 0; i < Global.g_PushData.pushData.Count; i++)
                               {
                                   FieldDescriptor[] fieldDescriptors = CheckFields();
                                   DataTable newDT = CreateDataTable(fieldDescriptors);

                                   newDT.Rows.Add(
                                    new object[]{
                                    Global.g_PushData.pushData[i].data,
                                });

                                   if (newDT.Rows.Count > 0)
                                   {
                                       OnDataPushed(new DataPushEventArgs(Global.g_PushData.pushData[i].reqType, newDT));
                                   }
                               }
                               // Clearing inside the same lock means each queued item is delivered
                               // once.
                               Global.g_PushData.pushData.Clear(); 
                               
                           }
                        }
                        Thread.Sleep(100);
                    }
                }
                catch (ThreadAbortException ex)
                {
                    Console.Write(ex.Message);
                    break;
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }

                #endregion
            }
        }
        /// <summary>
        /// An exception from one subscriber skips the remaining subscribers for that item, but it
        /// is caught here so the loop goes on.
        /// </summary>
        private static void OnDataPushed(DataPushEventArgs e)
        {
            if (DataPushed != null)
            {
                try
                {
                    DataPushed(null, e);
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
            }
        }

        /// <summary>
        /// 将字符串数组转换为整数数组
        /// </summary>
        private static int[] ConvertToIntArray(String[] strArray)
        {
            // Each string is trimmed and then parsed, so {" 1", "2 "} gives {1, 2}; a value that
            // is not an integer throws FormatException.
            int[] newArray = new int[strArray.Length];


            for (int i = 0; i < strArray.Length; i++)
            {
                newArray[i] = int.Parse(strArray[i].Trim());
            }

            return newArray;
        }


        /// <summary>
        /// Describes the single string column pushData; CreateDataTable uses only each descriptor's
        /// name and type.
        /// </summary>
        private static FieldDescriptor[] CheckFields()
        {
            List<FieldDescriptor> fieldList = new List<FieldDescriptor>();
             fieldList.Add(new FieldDescriptor("pushData", typeof(String), 512));
           
            return fieldList.ToArray();
        }
        private static DataTable CreateDataTable(FieldDescriptor[] fieldDescriptors)
        {
            DataTable newDT = new DataTable();

            foreach (FieldDescriptor fd in fieldDescriptors)
            {
                newDT.Columns.Add(fd.FieldName, fd.FieldType);
            }

            return newDT;
        }
    }
}
