using System;
using System.Linq;
using System.Text;
using PELVEMEX.Logging;
using Microsoft.Win32;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace PELVEMEX.Common
{
    /*
     * Utility functions family.
     */
    public class Common
    {
        /// <summary>
        /// Win32 INI reader: it returns the default when the section or key is missing.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileInt")]
        static extern UInt32 GetPrivateProfileInt(String section, String key, Int32 iDefaultValue, String filePath);

        public static readonly string KEY_PM_APP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\patchsync.exe";

        #region Windows integration

        /// <summary>
        /// client webservice can be installed anywhere, read and write into registry.
        /// </summary>
        /// <returns></returns>
        public static string GetPMServerPath()
        {
            // Throws when the App Paths key is absent; a missing Path value gives a
            // NullReferenceException from ToString.
            using (RegistryKey PMAppKey = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH))
            {
                if (PMAppKey == null)
                    throw new Exception("Patch Management is not installed.");
                return PMAppKey.GetValue("Path").ToString();
            }
        }

        /// <summary>
        /// get content folder path, read from registry setting
        /// </summary>
        /// <returns></returns>
        public static string GetPMContentFolderPath() 
        {
            using (RegistryKey PMAppKey = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH))
            {
                if (PMAppKey == null)
                    throw new Exception("Patch Management is not installed.");
                return PMAppKey.GetValue("ContentPath").ToString();
            }
        }

        /// <summary>
        /// convert byte array to hexdecimal string
        /// </summary>
        /// <param name="arrByte">src</param>
        /// <returns>hexdecimal string representing src</returns>
        public static string ByteArrayToString(byte[] arrByte)   
        {
            // Two hex characters per byte, e.g. {0x0A, 0xFF} gives "0aff"; a null array throws.
            StringBuilder sb = new StringBuilder(arrByte.Length * 2);
            foreach (byte b in arrByte)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Value passed to IsOS to test for a server edition.
        /// </summary>
        private const int OS_ANYSERVER = 29;  

        // Partial Import of shlwapi.dll by Ordinal 437 (IsOs function).
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        private static extern bool IsOS(int os);       

        /// <summary>
        /// check if Running on WinXP (32 or 64bit).
        /// </summary>
        public static bool IsWindowsXP()    
        {       
            // Major 5 with minor 2 covers both a server and a client edition, so IsOS separates
            // the two.
            if (System.Environment.OSVersion.Version.Major == 5)    // 5.2 = Server, 5.1 = Client
            {
                if (System.Environment.OSVersion.Version.Minor == 1)
                    return true;
                if (System.Environment.OSVersion.Version.Minor == 2 && !IsOS(OS_ANYSERVER))
                    return true;
            }
            else
                return false;

            return false;
        }

        /// <summary>
        /// Check if Running on Vista
        /// </summary>
        public static bool IsWindowsVista()
        {
            // Version 6.0 is shared with a server release, so the IsOS check excludes it.
            if (System.Environment.OSVersion.Version.Major == 6 &&
                System.Environment.OSVersion.Version.Minor == 0 &&
                !IsOS(OS_ANYSERVER))
                return true;

            return false;
        }

        /// <summary>
        /// Client Registration process call ShellExecProcess to 
        /// call 'regsvr32.exe' to de/register the client webservice dlls
        /// </summary>
        /// <param name="strExePath">path of 'regsvr32.exe'</param>
        /// <param name="strParams">input parameters</param>
        /// <param name="bHideWindow">Whether hide console windowstyle</param>
        /// <param name="bWaitForCompletion">Whether wait for process to exit</param>
        /// <param name="strWorkingDir">working directory</param>
        /// <param name="iExitCode">exit code</param>
        /// <returns>True if process was created successfully, false other wise</returns>
        public static bool ShellExecProcess(string strExePath,        // Exe Path
                                string strParams,         // Parameters
                                bool bHideWindow,           // Whether to hide the video window
                                bool bWaitForCompletion,    // Wait for termination of this child process
                                string strWorkingDir,       // Working directory where process should start
                                out int iExitCode)          // if bWaitForCompletion == true, exit code is returned
        {
            try
            {
                ProcessStartInfo myProcessStartInfo = new ProcessStartInfo(strExePath, strParams);

            
                //Important: About UseShellExecute: 
                //The key member is UseShellExecute. If you pass true to it, then you can run almost every program on the system (this is the default).           
                //If you pass false, then you are limited to running executable programs. 
                //You can specify the working directory and can kill the process. but Basically here is no use.
                //refer to http://msdn.microsoft.com/en-us/library/system.diagnostics.processstartinfo.usershellexecute(v=VS.71).aspx
                myProcessStartInfo.UseShellExecute = true;
                // Hidden window style is honoured only when the shell launches the process, since
                // UseShellExecute is true.
                if (bHideWindow)
                {
                    myProcessStartInfo.CreateNoWindow = true;
                    myProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                if (strWorkingDir != null && strWorkingDir.Length > 0)
                    myProcessStartInfo.WorkingDirectory = strWorkingDir;

                // Process.Start can return null when no new process is started, for example when
                // an existing one is reused.
                using (var p = System.Diagnostics.Process.Start(myProcessStartInfo))
                {
                    // A null process and an exception both return false with exit code 0, so 0 alone
                    // does not mean success.
                    if (null == p)
                    {
                        iExitCode = 0;
                        return false;
                    }

                    if (bWaitForCompletion == true)
                    {
                        // Blocks with no timeout until the child exits.
                        p.WaitForExit();
                        iExitCode = p.ExitCode;
                        return true;
                    }
                    else
                    {
                        iExitCode = 0;
                        return true;
                    }
                }
            }
            catch (Exception)
            {

                iExitCode = 0;
                return false;
            }
        }

        /// <summary>
        /// Same as ShellExecProcess but without the shell, so strExePath must be an executable and
        /// CreateNoWindow applies.
        /// </summary>
        public static bool ExecProcess(string strExePath,        // Exe Path
                                       string strParams,         // Parameters
                                       bool bHideWindow,           // Whether to hide the video window
                                       bool bWaitForCompletion,    // Wait for termination of this child process
                                       string strWorkingDir,       // Working directory where process should start
                                       out int iExitCode)          // if bWaitForCompletion == true, exit code is returned
        {
            try
            {
                ProcessStartInfo myProcessStartInfo = new ProcessStartInfo(strExePath, strParams);
                myProcessStartInfo.UseShellExecute = false;
                if (bHideWindow)
                {
                    myProcessStartInfo.CreateNoWindow = true;
                    myProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                if (strWorkingDir != null && strWorkingDir.Length > 0)
                    myProcessStartInfo.WorkingDirectory = strWorkingDir;

                using (var p = System.Diagnostics.Process.Start(myProcessStartInfo))
                {
                    if (null == p)
                    {
                        iExitCode = 0;
                        return false;
                    }

                    if (bWaitForCompletion == true)
                    {
                        p.WaitForExit();
                        iExitCode = p.ExitCode;
                        return true;
                    }
                    else
                    {
                        iExitCode = 0;
                        return true;
                    }
                }
            }
            catch (Exception)
            {

                iExitCode = 0;
                return false;
            }
        }

        /// <summary>
        /// Determine if the port is available
        /// </summary>
        /// <param name="iPort">specific port</param>
        /// <returns>True if the port is available, false otherwise </returns>
        public static bool IsPortAvailable(int iPort)
        {
            bool bPortAvailable = true;

            try
            {
                // Evaluate current system tcp listeners. This is the same information provided
                // by the netstat command line application, just in .Net strongly-typed object
                // form.  We will look through the list, and if our port is occupied,
                // we will set bPortAvailable to false.


                // OS might not support the listeners. Execption to return valid result.
                IPEndPoint[] tcpConnInfoArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();

                foreach (var endPoint in tcpConnInfoArray)
                {
                    if (endPoint.Port == iPort)
                    {
                        bPortAvailable = false;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                //assume it's set up already
                return true;
            }

            return bPortAvailable;
        }      

        

        /// <summary>
        /// Returns the default cast to uint when the file is missing; a negative default wraps,
        /// e.g. -1 becomes 4294967295.
        /// </summary>
        public static uint ReadIniFileSectionInt(String Section, String Key, Int32 iDefaultValue, String IniFilePath)
        {
            uint iRetValue = (uint)iDefaultValue;
            if (File.Exists(IniFilePath))
                iRetValue = GetPrivateProfileInt(Section, Key, iDefaultValue, IniFilePath);

            return iRetValue;
        }
        #endregion
    }

    
}
