using System;
using System.Linq;
using PMTypes;
using PELVEMEX.Data;

namespace PELVEMEX.DB
{
    /// <summary>
    /// Class providing Write access to the data stored in the database.
    /// </summary>
    /// 
    class CDBWriter : CDBReader
    {

        /// <summary>
        /// Save the updates sent to the client, for this client.
        /// </summary>
        /// <param name="strClientId">Client GUID in string format
        /// from which this update request was generated.</param>
        /// <param name="iarrCacheUpdates">Array of updates to cache.</param>
        /// <param name="ErrorCode">ERROR_CODE in case of failure.</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool SaveCachedSyncUpdates(string strClientId, PMTypes.EnmSYNC_TYPE SyncType, int[] iarrCacheUpdates,out ERROR_CODE ErrorCode)
        {
            // Uses the connection opened by the CDBReader constructor, including its retry on
            // connection overload.
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {

                // A client id is required; null or empty is rejected before any query. The update
                // array is passed on unchecked.
                if ((null == strClientId) || (0 == strClientId.Length))
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                    return false;
                }

                if (!m_DBInterface.SaveCachedSyncUpdates(strClientId, SyncType, iarrCacheUpdates, out uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }

            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

    };
}
