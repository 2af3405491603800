/*
 * Passes log text to the native ModWriteToLogW in modlog.dll. WriteLog runs string.Format only
 * when arguments are supplied, so braces in a message without arguments are written as they stand.
 * Any failure, including a missing DLL or a bad format string, is swallowed.
 */
using System;
using System.Runtime.InteropServices;


namespace PELVEMEX.Common
{
    class ModLogger
    {
        const string DLL_MODLOG = "modlog.dll";

        [DllImport(DLL_MODLOG, CallingConvention = CallingConvention.StdCall,
         CharSet=CharSet.Unicode,
         EntryPoint = "ModWriteToLogW")]
        static extern byte ModWriteToLogW(string strLogFileName, UInt32 uiTraceLevel,
                                string strAppName, string strFunctionName,
                                string strLogBuffer);

        public static void WriteLog(MOD_TRACE_LEVEL TraceLevel, string strFormat, params object[] ParamList)
        {
            try
            {
                string strBuffer = "";
                if (null != ParamList && 0 != ParamList.Length)
                {
                    strBuffer = string.Format(strFormat, ParamList);
                }
                else
                {
                    strBuffer = strFormat;
                }

                // The trace level is cast to its underlying number. The file name is passed as
                // null and the app and function names as empty strings.
                ModWriteToLogW(null, (uint)TraceLevel, "", "", strBuffer);

            }
            catch (Exception)
            {
            }
        }
    }
}
