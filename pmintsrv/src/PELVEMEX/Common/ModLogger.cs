using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace PELVEMEX.Common
{
    // Import the modlog.dll to use the ModWriteToLogW function

    class ModLogger
    {
        #region Modlog.dll imports

        /// <summary>
        /// Loaded on the first call. If the DLL cannot be found, the exception is swallowed in
        /// WriteLog.
        /// </summary>
        const string DLL_MODLOG = "modlog.dll";

        /// <summary>
        /// The W entry point with CharSet.Unicode passes strings as UTF-16. The returned byte is
        /// ignored by WriteLog.
        /// </summary>
        [DllImport(DLL_MODLOG, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "ModWriteToLogW")]
        static extern Byte ModWriteToLogW(String strLogFileName, UInt32 uiTraceLevel, String strAppName, String strFunctionName, String strLogBuffer);
        #endregion

        #region Methods
        /// <summary>
        /// Static method used to write a string to the log
        /// </summary>
        /// <param name="TraceLevel">	Indication of the log level of the string: ERROR or INFO.
        /// </param>
        /// <param name="strFormat">	Format of the string to be captured for logging
        /// </param>
        /// <param name="ParamList">	List of parameters to be logged together with the string
        /// </param>
        public static void WriteLog(MOD_TRACE_LEVEL TraceLevel, String strFormat, params Object[] ParamList)
        {
            try
            {
                String strLogMessage = "";

                // Set the string for output
                if ((ParamList != null) && (ParamList.Length > 0))
                {
                    // Format is applied only when parameters are given. Otherwise strFormat is
                    // written as is, so braces in a plain message are not treated as placeholders.
                    strLogMessage = String.Format(strFormat, ParamList);
                }
                else
                {
                    strLogMessage = strFormat;
                }

                // Make the call to the log DLL
                ModWriteToLogW(null, (uint)(TraceLevel), "", "", strLogMessage);
            }
            catch (Exception)
            {
            }
        }
        #endregion


    }
}
