using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;

// *** Assumptions ***
//      *   DEBUG flag is defined in project properties. This can be done in .net 2003
//          by checking the DEBUG check box.

namespace PELVEMEX.Logging
{
	/// <summary>
	/// Localizable log levels
	/// </summary>
	public enum TRACE_LEVEL
	{ 
		/// <summary>
		/// Used as the current level, ALL lets every message through; as a message level it is
		/// logged only when the current level is also ALL.
		/// </summary>
		ALL,				// ALL only for internal Logging Control 
		LIFETIME,			// LifeTime Time info Logging
		PERFORMANCE,		// Performance Info Logging
		TRACE_API,			// API call parameter tracingf 
		FATAL_ERROR,		// Fatal Error Logging
		ERROR,				// Recoverable Errors  
		INFO, 
		INTERNAL_INFO,      // Only for Debugging  
		MEM_ERROR,		    // Mem Debug Info 
		MEM_ERROR_DETAILED, // Detailed Memory Logging
		MEM_BEFORE_AFTER,   // Memory before and after    
		UNHANDLED_EXCEP,
        METHODCALL,
	}

	/// <summary>
    /// All Log methods are conditional on the DEBUG flag; calls to them are compiled
    /// only when it is defined.
    /// </summary>
	internal class DALDELORLogger 
	{
	    // All other trace levels are printed only when the ALL flag is used. These are for internal debugging purpose only 
        internal static TRACE_LEVEL m_TraceLevel = TRACE_LEVEL.ALL ;
        // Assemblies using this component may overwrite these application specific values at runtime 
        internal static string m_strLogFile = "C:\\logs\\pelvemex.log";
        /// <summary>
        /// Written as a field of every log line prefix; SetLogInfo replaces it.
        /// </summary>
        internal static string m_strAppName = "pelvemex";

		/// <summary>
		/// Builds the line prefix: timestamp with ten-thousandths of a second, process id as 8 hex
		/// digits, thread id as 4 hex digits, app name, then caller type and method.
		/// </summary>
		static string m_strLogInfo 
		{
			get 
			{
				String strLogInfo;
				try 
				{
					// Frame 0 is this getter and frame 1 the Log overload, so frame 2 is the code
					// that called Log. Calling the getter from any deeper helper would shift this
					// and name the wrong caller.
					StackTrace oStackTrace = new StackTrace();
                    // Example prefix for process 1234 on thread 10: "... 000004D2 000A
                    // pelvemex Type::Method ".
                    strLogInfo = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss ffff") + " " + string.Format("{0:X8}", System.Diagnostics.Process.GetCurrentProcess().Id) + " " +
                        string.Format("{0:X4}", Thread.CurrentThread.ManagedThreadId) + "     " + m_strAppName + " " +
                        oStackTrace.GetFrame(2).GetMethod().DeclaringType.Name + "::" +
						oStackTrace.GetFrame(2).GetMethod().Name + " ";
				} 
				catch (Exception) 
				{
					// Any failure here, such as a missing frame, drops the prefix but still lets
					// the message be written.
					strLogInfo = String.Empty;
				}

				return strLogInfo;
			}
		}

        ////////////////////////// SetLogInfo ////////////////// 
		internal static void SetLogInfo(string strLogFile , string strAppName, TRACE_LEVEL TraceLevel) 
		{ 
			// A null file or app name leaves all three settings unchanged, including the trace
			// level.
			if ( strLogFile == null || strAppName == null ) 
				return; 
			m_strLogFile = strLogFile; 
			m_strAppName = strAppName; 
			m_TraceLevel = TraceLevel; 
		}


        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, bool bValue)
        {
            // The message is written only when its level equals the current level or the current
            // level is ALL; levels are not ordered by severity.
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    // The file is reopened in append mode for every message, so nothing stays open
                    // between calls; every failure, including a missing folder, is swallowed.
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(bValue);
                    }
                }
            }
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, char chValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(chValue);
                    }
                }
            }
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, char[] chBuffer)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(chBuffer);
                    }
                }
            }
            catch (Exception) { }

        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, decimal dValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(dValue);
                    }
                }
            }
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, double dValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(dValue);
                    }
                }
            }
            catch (Exception) { }
            
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, float fValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(fValue);
                    }
                }
            }
            catch (Exception) { }
            
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, int iValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(iValue);
                    }
                }
            }
            catch (Exception) { }

        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, long lValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(lValue);
                    }
                }
            }
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, object objValue)
        {
            if (m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel)
                return;

            try
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true, Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage);
                        sw.WriteLine(objValue);
                    }
                }
            }
            catch (Exception) { }
            
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strValue)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;
            try 
            { 
                lock (qhLock)
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile, true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        sw.WriteLine(strValue);
                    }
                }
            }
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, uint uiValue)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;
            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        sw.WriteLine(uiValue);
                    }
                }
            }                
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, ulong ulValue)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;

            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        sw.WriteLine(ulValue);
                    }
                }
            }                
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, object obj0)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;

            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        // A format string whose placeholders exceed the arguments throws here: only the
                        // line's header is written, and the file is still closed.
                        sw.WriteLine(strFormat, obj0);
                    }
                }
            }                
            catch (Exception) { }
        }
        
        //
        // This function is not conditional on the DEBUG flag
        //
        internal static void LogX(TRACE_LEVEL TraceLevel, string strFormat, object obj0)
        {
            // Unlike the Log overloads, this method has no Conditional attribute, so calls to it
            // stay in builds without DEBUG.
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;

            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        sw.WriteLine(strFormat, obj0);
                    }
                }
            }                
            catch (Exception) { }
        }    
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, params object[] objParams)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;

            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        sw.WriteLine(strFormat, objParams);
                    }
                }
            }                
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, char[] chBuffer, int iIndex, int iCount)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;

            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        // The requested slice of the buffer is the format's {0}.
                        sw.WriteLine(strFormat, new String(chBuffer, iIndex, iCount));
                    }
                }
            }                
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, object obj0, object obj1)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;

            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        sw.WriteLine(strFormat, obj0, obj1);
                    }
                }
            }                
            catch (Exception) { }
        }
        ////////////////////////// Log //////////////////////

        [Conditional("DEBUG")]
        internal static void Log(TRACE_LEVEL TraceLevel, string strFormat, object obj0, object obj1, object obj2)
        {
            if ( m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != m_TraceLevel ) 
                return;

            try 
            {
                // lock only within the file writing code to allow only one thread in
                // file-writing scope
                lock (qhLock) 
                {
                    using (StreamWriter sw = new StreamWriter(m_strLogFile,true,Encoding.Default))
                    {
                        string strMessage = m_strLogInfo;
                        sw.Write(strMessage); 
                        sw.WriteLine(strFormat, obj0, obj1, obj2);
                    }
                }
            }                
            catch (Exception) { }
        }

        /// <summary>
        /// Locks on the Type object, which any other code can also lock on.
        /// </summary>
        private static object qhLock = typeof(DALDELORLogger);
    } // class
} // namespace
