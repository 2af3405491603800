using System.Diagnostics;

namespace PELVEMEX.Logging
{
    /// <summary>
    /// Trace levels for the log.
    /// </summary>
    internal enum TRACE_LEVEL
    {
        /// <summary>
        /// Log trace level becomes ERROR indicating that the 
        /// trace lines will be written only for Errors only.
        /// </summary>
        ERROR = 0,
        /// <summary>
        /// Log trace level becomes INFO indicating that the 
        /// trace lines will be written for Information only.
        /// </summary>
        INFO = 1,
        /// <summary>
        /// Log trace level becomes ALL indicating that the Logs
        /// will be written for debuggin purpose.
        /// </summary>
        ALL = 2        
    };
}
