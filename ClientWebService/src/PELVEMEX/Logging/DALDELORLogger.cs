/*
 * Appends diagnostic lines to one text file: each overload checks the trace-level filter, takes a
 * process-wide lock, opens m_strLogFile for appending, writes a prefix built by m_strLogInfo
 * followed by the value or formatted text, and closes the file again. SetLogInfo replaces the file
 * path, application name and filter level that all overloads share. Each Log overload carries
 * Conditional("DEBUG"), so its calls vanish from callers compiled without DEBUG, while LogX stays
 * in every build. Any exception while writing is swallowed, so a failed write is silent to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using PELVEMEX.Data;
using PELVEMEX.Common;


namespace PELVEMEX.Logging
{
    /// <summary>
    /// All state lives in static fields, so every caller in the process shares one file, one
    /// application name and one filter.
    /// </summary>
    internal class DALDELORLogger
    {

        #region Private attributions

        /// <summary>
        /// The lock is the public Type object, so any code locking typeof(DALDELORLogger) shares it.
        /// </summary>
        private static object qhLock = typeof(DALDELORLogger);


        /// <summary>
        /// Filter used by every overload: ALL lets every call through; any other value lets through
        /// only calls made with exactly that level, not a range of levels.
        /// </summary>
        internal static TRACE_LEVEL m_TraceLevel = TRACE_LEVEL.ALL;
        /// <summary>
        /// Default target until SetLogInfo supplies another path; the directory is not created
        /// here, so if it is absent the StreamWriter constructor throws and the line is dropped
        /// silently.
        /// </summary>
        internal static string m_strLogFile = "C:\\logs\\pelvemex.log";   
        /// <summary>
        /// Written into every prefix between the thread id and the caller's name.
        /// </summary>
        internal static string m_strAppName = "pelvemex";

        /// <summary>
        /// Builds the line prefix: timestamp, process id as 8 hex digits, managed thread id as 4
        /// hex digits, five spaces, the application name and Type::Method of stack frame 2. Read
        /// from inside a Log overload, frame 0 is this getter and frame 1 the overload, so frame 2
        /// is the code that called Log. Example: process 1234 and thread 5 give "000004D2 0005".
        /// </summary>
        private static string m_strLogInfo
        {
            get
            {
                string strLogInfo;
                try
                {
                    StackTrace stackTrace = new StackTrace();
                    strLogInfo = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss ffff") + " "
                                + String.Format("{0:X8}", Process.GetCurrentProcess().Id) + " "
                                + String.Format("{0:X4}", Thread.CurrentThread.ManagedThreadId) + "     "
                                + m_strAppName + " "
                                + stackTrace.GetFrame(2).GetMethod().DeclaringType.Name + "::"
                                + stackTrace.GetFrame(2).GetMethod().Name + " ";

                }
                catch (System.Exception)
                {
                    // Any failure while building the prefix, such as a frame without a declaring
                    // type, leaves it empty; the value is still written, just without a prefix.
                    strLogInfo = String.Empty;
                }

                return strLogInfo;
            }
        }

        #endregion
        /*
         * Set Log file and appname
         */
         internal static void SetLogInfo(string strLogFile, string strAppName,TRACE_LEVEL TraceLevel)
        {
            // A null path or name turns the whole call into a no-op, so the trace level is also
            // left unchanged.
            if (strLogFile == null || strAppName == null)
                return;

            // Every later write opens this path anew, so the change takes effect on the next line
            // logged.
            m_strLogFile = strLogFile;
            m_strAppName = strAppName;
            m_TraceLevel = TraceLevel;
        }

        /// <summary>
        /// Like every Log overload, removed at call sites compiled without DEBUG, so there the
        /// filter never even runs.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, bool bValue)
        {
            // Example: with m_TraceLevel at ALL every call passes; with it set to one level, a
            // call at any other level returns here before touching the file.
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;
            try
            {
                // The lock serializes writers within this process only, keeping each prefix and
                // its value together; other processes writing the same file are not coordinated by
                // it.
                lock (qhLock)
                {
                    // If Write throws, the file is still closed at the end of the using block.
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        // The prefix must be read directly inside the overload so that stack frame
                        // 2 is the caller; moving this read into a shared helper would add a frame
                        // and log the wrong method.
                        string strLogInfo = m_strLogInfo;
                    
                        logFileWriter.Write(strLogInfo);
                        // Write followed by WriteLine keeps prefix and value on one line; a bool
                        // appears as True or False.
                        logFileWriter.WriteLine(bValue);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Writes the single character directly after the prefix.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, char chValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;
          
            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(chValue);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// A char[] is written as its characters rather than a type name; a null array leaves only
        /// the prefix on the line.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, char[] chBuffer)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(chBuffer);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// The numeric overloads from here on differ only in the value type passed to WriteLine.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, decimal dValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(dValue);
                    }
                }
            }
            catch (System.Exception)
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
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(dValue);
                    }
                }
            }
            catch (System.Exception)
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
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(fValue);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// The int, long, uint and ulong overloads all follow this same sequence with their own
        /// value type.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, int iValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(iValue);
                    }
                }
            }
            catch (System.Exception)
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
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(lValue);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// The value is written through its ToString, which runs inside the lock; if ToString
        /// throws, the exception is swallowed like any other.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, object objValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(objValue);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Chosen over the object overload for string arguments; the text is written as given with
        /// no format parsing, so braces in it are harmless here.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(strValue);
                    }
                }
            }
            catch (System.Exception)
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
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(uiValue);
                    }
                }
            }
            catch (System.Exception)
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
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(ulValue);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// strFormat is a composite format with {0} replaced by obj0, e.g. ("{0} files", 3) writes
        /// "3 files"; a placeholder without a matching argument throws FormatException, which is
        /// swallowed.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, object obj0)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(strFormat, obj0);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Same body as the one-argument format overload but without Conditional, so its calls
        /// remain in release builds and still obey the trace-level filter.
        /// </summary>
        internal static void LogX(TRACE_LEVEL TraceLevel, string strFormat, object obj0)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(strFormat, obj0);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Takes any number of arguments; for exactly two or three arguments C# picks the
        /// fixed-argument overloads below instead.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, params object[] objParams)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        // objParams is passed as the argument array, so {0} to {n-1} map to its
                        // elements in order.
                        logFileWriter.WriteLine(strFormat, objParams);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The iCount characters of chBuffer from iIndex are written as the format's {0}.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, char[] chBuffer, int iIndex, int iCount)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        // An iIndex or iCount lying outside chBuffer makes the String constructor
                        // throw; the catch below swallows it and no value is written.
                        logFileWriter.WriteLine(strFormat, new String(chBuffer, iIndex, iCount));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Two-argument format: {0} takes obj0 and {1} takes obj1.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, object obj0, object obj1)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(strFormat, obj0, obj1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Three-argument format, e.g. ("{0}/{1}/{2}", 1, 2, 3) writes "1/2/3".
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, object obj0, object obj1, object obj2)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                lock (qhLock)
                {
                    using (StreamWriter logFileWriter = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strLogInfo = m_strLogInfo;

                        logFileWriter.Write(strLogInfo);
                        logFileWriter.WriteLine(strFormat, obj0, obj1, obj2);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
