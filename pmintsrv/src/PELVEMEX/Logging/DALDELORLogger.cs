using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

/* The DALDELORLogger class allows for logging of strings with certain format specifications. The logging is done to a log file that the user can specify.
 * Logging messages automatically also contain the process id, thread id, class name, method name, and a timestamp. 
 */

namespace PELVEMEX.Logging
{
	/// <summary>
	/// Provides the support for logging of messages to a predefined log file. Logging is 
	/// supported by simple partially overloaded methods providing tracing of method parameters and 
	/// return results.
	/// </summary>
	internal class DALDELORLogger 
	{
		/// <summary>
		/// Not a threshold: ALL logs every call, while any other value logs only calls made with
		/// exactly that level.
		/// </summary>
		internal static TRACE_LEVEL m_TraceLevel = TRACE_LEVEL.ALL;	//Trace level required for this application
        internal static string m_strLogFile = @"C:\logs\pelvemex.log";		//Log file to be written 
		internal static string m_strAppName = "pelvemex";				//Process name shown in the log header
		/// <summary>
		/// Serialises appends to the log file within this process.
		/// </summary>
		private static object qhLock = typeof(DALDELORLogger);			//Used for locking operations

		/// <summary>
		/// Provides information about the current execution point
		/// </summary>
		private static string m_strLogInfo
		{
			get 
			{
				String strLogInfo;

				try
				{
					
					// Frame 0 is this getter, frame 1 the Log or LogX overload, and frame 2 its
					// caller. The header therefore names the method that asked to log. Calling
					// this from a deeper helper would name the wrong method.
					StackTrace st = new StackTrace();

					// Layout: day-month-year, time with four fractional digits, process id as 8
					// hex digits, thread id as 4 hex digits. Example: process 1234 gives
					// "000004D2".
					strLogInfo =	DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss ffff") + " "
									+ String.Format("{0:X8}",Process.GetCurrentProcess().Id) + " "
									+ String.Format("{0:X4}",Thread.CurrentThread.ManagedThreadId) + "     "
									+ m_strAppName + " "
									+ st.GetFrame(2).GetMethod().DeclaringType.Name + "::"
									+ st.GetFrame(2).GetMethod().Name + " ";
				}
				catch(Exception ex)
				{
					// If the stack cannot be read, the message is still written, only without a
					// header.
					strLogInfo = String.Empty;
				}

				return strLogInfo;
			}
		}
		/// <summary>
		/// Specifies the log file name and application name for tracing information.
		/// </summary>
		internal static void SetLogInfo(string strLogFile, string strAppName, TRACE_LEVEL TraceLevel)
		{
            // A null file or app name leaves all three settings unchanged, including the trace
            // level.
            if (strLogFile == null || strAppName == null) return;

            DALDELORLogger.m_strLogFile = strLogFile;
			DALDELORLogger.m_strAppName =  strAppName;
			DALDELORLogger.m_TraceLevel = TraceLevel;
		}
		/// <summary>
		/// Logs a Boolean value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Boolean bValue)
		{
			// Calls to this and the other [Conditional("DEBUG")] methods are removed from callers
			// compiled without DEBUG.
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						// The file is opened in append mode and closed per message, so it is not
						// held open between writes. Encoding.Default is the system ANSI code page.
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(bValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a Character value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Char chValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(chValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs an array of Unicode characters and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Char[] chBuffer)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(chBuffer);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a decimal value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Decimal dValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(dValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a double value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Double dValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(dValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a single precision floating-point number value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Single fValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(fValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a 32-bit signed integer value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Int32 iValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(iValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a 64-bit signed integer value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Int64 lValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(lValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs an object value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, Object objValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							// Written through ToString. A null value writes an empty line.
							myStream.WriteLine(objValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a String value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, String strValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(strValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a unsigned 32-bit integer value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, UInt32 uiValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(uiValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a unsigned 64-bit integer value and the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, UInt64 ulValue)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(ulValue);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a formatted message consisting of a specified string and one object to format the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, Object obj0)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							// A format error in strFormat is swallowed; only the line's header is written.
							myStream.WriteLine(strFormat, obj0);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Has no Conditional attribute, so unlike the Log overloads it stays in builds without
		/// DEBUG. It is otherwise the same as the three-argument Log.
		/// </summary>
		internal static void LogX(TRACE_LEVEL TraceLevel, String strFormat, Object obj0)
		{
			if (DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

			lock (qhLock)
			{
				try
				{
					using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
					{
						String strLogInfo = m_strLogInfo;
						myStream.Write(strLogInfo);
						myStream.WriteLine(strFormat, obj0);
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// Logs a formatted message consisting of a specified string and zero or more objects to format the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, params Object[] objParams)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(strFormat, objParams);
						}
					}
					catch(Exception ex)
					{

					}
				}
		}

		/// <summary>
		/// Logs a formatted message consisting of a specified string and a portion of a Unicode character array, given by an index into the array and the number of characters from the array, as the format's {0} with the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, Char[] chBuffer, Int32 iIndex, Int32 iCount)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(strFormat, new String(chBuffer, iIndex, iCount));
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a formatted message consisting of a specified string and two objects to format the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, Object obj0, Object obj1)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(strFormat, obj0, obj1);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}

		/// <summary>
		/// Logs a formatted message consisting of a specified string and three objects to format the information about the current execution point for tracing.
		/// </summary>
		[ConditionalAttribute("DEBUG")]
		internal static void Log(TRACE_LEVEL TraceLevel, String strFormat, Object obj0, Object obj1, Object obj2)
		{
			if(DALDELORLogger.m_TraceLevel != TraceLevel && TRACE_LEVEL.ALL != DALDELORLogger.m_TraceLevel) return;

				lock(qhLock)
				{
					try
					{
						using (StreamWriter myStream = new StreamWriter(m_strLogFile, true, Encoding.Default))
						{
							String strLogInfo = m_strLogInfo;
							myStream.Write(strLogInfo);
							myStream.WriteLine(strFormat, obj0, obj1, obj2);
						}
					}
					catch(Exception ex)
					{
					}
				}
		}
	}
}
