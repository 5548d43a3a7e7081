/*
 * On first use, caches the function list from FunctionContext.GetFunctions in a static field and
 * answers later lookups from that cache, which is never reloaded.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Kingstar.Core;
using GoldTrade.Common;

namespace GoldTrade.Common
{
    public class FunctionManage
    {
        private static List<FunctionConfigureDescriptor> _functions = null;

        /// <summary>
        /// 取得所有的细化功能
        /// </summary>
        public static List<FunctionConfigureDescriptor> GetFunctionConfigureDescriptors()
        {
            if (_functions == null)
            {
                _functions = FunctionContext.GetFunctions();
            }

            return _functions;
        }

        /// <summary>
        /// 取得所有的细分功能，根据ID查找到，则返回True，外部调用的功能，可通过此方法查找是否操作员分配有此功能
        /// </summary>
        public static bool FindFunction(string id)
        {
            if (_functions == null)
            {
                _functions = FunctionContext.GetFunctions();
            }

            // Scans the list in order with ordinal, case-sensitive string equality on ID and
            // returns true at the first match.
            for (int i = 0; i < _functions.Count; i++)
            {
                if (_functions[i].ID == id)
                {
                    return true;
                }
            }
            
            return false;
        }

    }
} 
