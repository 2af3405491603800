/*
 * Appends trace lines to one log file under a single process-wide lock. Each overload compares the
 * requested level with m_TraceLevel, opens the file for append, writes the prefix built by
 * m_strLogInfo, then writes its value or formatted text with a newline, and swallows any error.
 * Every Log overload is marked Conditional("DEBUG"), so calls to them are dropped from callers
 * compiled without DEBUG. LogX has no such attribute and writes in every build. SetLogInfo changes
 * the file, application name and level for all later calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace PELVEMEX.Logging
{
    internal class DALDELORLogger
    {
        /// <summary>
        /// A message is written only when its level equals this value, or when this value is ALL.
        /// Levels are not ordered, so setting one level drops every other level.
        /// </summary>
        internal static TRACE_LEVEL m_TraceLevel = TRACE_LEVEL.ALL;
        /// <summary>
        /// Default target file. StreamWriter creates the file but not its folder, so if the folder
        /// is missing the constructor throws, the error is swallowed and nothing is logged.
        /// </summary>
        internal static string m_strLogFile = @"C:\logs\pelvemex.log";
        /// <summary>
        /// Appears in the prefix of every line.
        /// </summary>
        internal static string m_strAppName = "pelvemex";


        /// <summary>
        /// Builds the line prefix from local time (day-month-year with four digits of fractional
        /// seconds), the process id as 8 hex digits, the managed thread id as 4 hex digits, the app
        /// name, and Class::Method of the caller. Frame 2 is used because frame 0 is this getter
        /// and frame 1 is the Log method, so the prefix names whoever called Log or LogX. Process
        /// 4660 and thread 10 appear as 00001234 and 000A.
        /// </summary>
        private static string m_strLogInfo
            {
            get
             {

                string strLog;
                try
                {
                    StackTrace stackTrace = new StackTrace(); // get call stack
                    StackFrame[] stackFrames = stackTrace.GetFrames(); // get method calls (frames)
                    String strDateTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss ffff");
                  

                    strLog = strDateTime + " " +
                    String.Format("{0:X8}", Process.GetCurrentProcess().Id) +
                    " " + String.Format("{0:X4}", Thread.CurrentThread.ManagedThreadId) +
                    "     " + m_strAppName + " " + stackFrames[2].GetMethod().DeclaringType.Name +
                    "::" + stackFrames[2].GetMethod().Name + " ";


                }
                catch (Exception)
                {
                    // If the stack has fewer than three frames or any lookup fails, the line is
                    // written with no prefix.
                    strLog = String.Empty;
                }

                return strLog;
               }

            }
                    
                
        /// <summary>
        /// Every overload locks this one object, so threads in this process never write to the file
        /// at the same time. It is the class's Type object, so any other code that locks on that
        /// type shares the same lock.
        /// </summary>
        static private object qhLock = typeof(DALDELORLogger);

        /// <summary>
        /// A null file or app name leaves all three settings unchanged, including the level.
        /// </summary>
        internal static void SetLogInfo(String strLogFile, String strAppName, TRACE_LEVEL TraceLevel)
        {
            if (null == strLogFile || null == strAppName)
                return;

            m_strLogFile = strLogFile;
            m_strAppName = strAppName;
            m_TraceLevel = TraceLevel;
        }



        /// <summary>
        /// Pattern shared by every overload: filter by level, take the lock, open the file for
        /// append, write the prefix, then WriteLine the value. The file is opened and closed on
        /// every call, so each line is flushed to disk when the writer is disposed.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, bool bValue)
        {
            // When m_TraceLevel holds some level L, only calls that pass exactly L get past this
            // check. When it holds ALL, every call does.
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // The lock also covers opening the file, so within this process no two writers
                // hold it open for append at once.
                lock (qhLock)
                {
                    // Append mode creates the file when it does not exist yet.
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        // A bool is written as True or False.
                        objWriter.WriteLine(bValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, char chValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(chValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, char[] chBuffer)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        // The characters are written as text. A null array writes only the
                        // newline.
                        objWriter.WriteLine(chBuffer);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, decimal dValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        // Numbers are written using the current culture's formatting, including
                        // its decimal separator.
                        objWriter.WriteLine(dValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, double dValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(dValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, float fValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(fValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, int iValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(iValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, long lValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(lValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, object objValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        // A null object writes only the newline. Anything else is written through
                        // its ToString result.
                        objWriter.WriteLine(objValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, String strValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        // A null string also writes only the newline.
                        objWriter.WriteLine(strValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, uint uiValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(uiValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, ulong ulValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(ulValue);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The formatted overloads use composite formatting on strFormat. A placeholder beyond the
        /// supplied arguments throws FormatException after the prefix has already been written. The
        /// catch swallows it, and the prefix is flushed with no newline, so the next entry
        /// continues on the same line.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, Object obj0)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(strFormat, obj0);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as the single-argument formatted Log but without the Conditional attribute, so it
        /// is the only member here that writes to the file in builds without DEBUG.
        /// </summary>
        internal static void LogX(TRACE_LEVEL TraceLevel, String strFormat, Object obj0)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
             {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(strFormat, obj0);

                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// objParams is the argument array, so {0} refers to its first element. A call with one,
        /// two or three arguments binds to the fixed-arity overloads instead of this one.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, params Object[] objParams)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(strFormat, objParams);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs iCount characters starting at iIndex as the only format argument. Buffer "abcdef",
        /// index 2, count 3 and format "[{0}]" write "[cde]". An index or count out of range throws
        /// inside the try, so only the prefix is written.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, char[] chBuffer, int iIndex, int iCount)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(strFormat, new String(chBuffer, iIndex, iCount));

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Two-argument form. {0} and {1} take obj0 and obj1 in that order.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, Object obj0, Object obj1)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(strFormat, obj0, obj1);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Three-argument form. Any argument may be null, which formats as an empty string.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, Object obj0, Object obj1, Object obj2)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter objWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        String strLog = m_strLogInfo;

                        objWriter.Write(strLog);
                        objWriter.WriteLine(strFormat, obj0, obj1, obj2);

                    }
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
