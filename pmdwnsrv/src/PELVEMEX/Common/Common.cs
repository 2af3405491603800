/*
 * Static helpers used across the service. GetPMServerPath and GetPMContentFolderPath each read one
 * value from the same HKLM App Paths key, and both throw when that key is absent. The other
 * methods classify the running Windows release from Environment.OSVersion plus a shlwapi query,
 * start child processes with or without the shell, check whether a TCP port already has a
 * listener, and read an integer from an INI file through kernel32. No state is shared apart from
 * the key constant, so the calls can be made in any order. QHWebProxy joins GetPMServerPath and
 * ReadIniFileSectionInt to find and read pmconfig.ini.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace PELVEMEX.Common
{

 public class Common
 {
        // MajorVersion Product Type       Windows version
        //------------- ---------------    ----------------------
        //     4.0      Workstation        Windows NT 4.0 
        //     4.0      Server/Advanced    Windows NT Server 4.0 
        //     5.0      Workstation        Windows 2000 
        //     5.0      Server/Advanced    Windows 2000 Server family
        //     5.1      Workstation        Windows XP

        public static readonly string KEY_PM_APP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\patchsync.exe";

        /// <summary>
        /// The value both version checks pass to IsOS. A true result makes them return false for
        /// versions 5.2 and 6.0.
        /// </summary>
        const int OS_ANYSERVER = 29;


        /// <summary>
        /// Bound by export ordinal rather than by name. The version checks call it only after the
        /// major and minor numbers already match.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437", CallingConvention = CallingConvention.StdCall)]
        private static extern bool IsOS(int os);

        /// <summary>
        /// Win32 reader that returns the key's integer value, or iDefaultValue when the section or
        /// key is not found in the file.
        /// </summary>
        [DllImport("kernel32")] 
 	    private static extern uint GetPrivateProfileInt(string section, string key, int iDefaultValue, string filePath); 

        /// <summary>
        /// Returns the Path value of the App Paths key. QHWebProxy appends "pmconfig.ini" straight
        /// onto it, so the stored value must already end with a path separator for that file name
        /// to resolve. If the key exists but has no Path value, GetValue returns null and the
        /// ToString call throws.
        /// </summary>
        public static string GetPMServerPath()
        {
            // Opened read-only. The using block closes the handle on both the return path and the
            // throw path.
            using (RegistryKey objRegKey = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH,false))
            {
                if (null == objRegKey)
                {
                    throw new Exception("Patch Management is not installed.");
                }

                return objRegKey.GetValue("Path").ToString();
            }
        }

        /// <summary>
        /// Reads ContentPath from the same key as GetPMServerPath, with the same failure rules: an
        /// absent key throws, and an absent value fails at ToString.
        /// </summary>
        public static string GetPMContentFolderPath()
        {
            using (RegistryKey objRegKey = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH, false))
            {
                if (null == objRegKey)
                {
                    throw new Exception("Patch Management is not installed.");
                }

                return objRegKey.GetValue("ContentPath").ToString();
            }
        }

        /// <summary>
        /// Writes lower-case hex, two digits per byte, so the output is always twice the input
        /// length; for example {0x0A, 0xFF} gives "0aff". An empty array gives an empty string, and
        /// a null array throws at arrByte.Length.
        /// </summary>
        public static string ByteArrayToString(byte[] arrByte)
        {
            StringBuilder hex = new StringBuilder(arrByte.Length * 2);
            foreach (byte b in arrByte)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Returns true for 5.1 on any edition, and for 5.2 only when IsOS reports no server
        /// edition; 5.2 on a server therefore gives false. All other versions give false.
        /// </summary>
        public static bool IsWindowsXP()
        {
            if ((5 == System.Environment.OSVersion.Version.Major) &&
                (1 == Environment.OSVersion.Version.Minor))
            {
                return true;
            }
            else if ((5 == Environment.OSVersion.Version.Major) &&
                 (2 == Environment.OSVersion.Version.Minor) &&
                 (false == IsOS(OS_ANYSERVER)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True only for 6.0 on a non-server edition. Every other minor version of 6 falls through
        /// to false.
        /// </summary>
        public static bool IsWindowsVista()
        {
            if ((6 == Environment.OSVersion.Version.Major) &&
                (0 == Environment.OSVersion.Version.Minor) &&
                (false == IsOS(OS_ANYSERVER)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false with iExitCode 0 when Process.Start returns null or anything throws, such
        /// as a missing executable, so a false result does not say which of these happened. When
        /// waiting, it returns true with the child's real exit code. When not waiting, it returns
        /// true with 0 as soon as the process has started.
        /// </summary>
        public static bool ShellExecProcess(string strExePath, string strParams,
                                            bool bHideWindow, bool bWaitForCompletion,
                                            string strWorkingDir, out int iExitCode)
        {
            try
            {

                ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo(strExePath, strParams);
                // With shell execution, Process.Start can return null when no new process is
                // created; the null check below covers that case.
                procStartInfo.UseShellExecute = true;
                if (true == bHideWindow)
                {
                    procStartInfo.CreateNoWindow = true;
                    procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                if (null != strWorkingDir && strWorkingDir.Length > 0)
                {
                    procStartInfo.WorkingDirectory = strWorkingDir;
                }
                // Disposing the Process object releases only the handle. Without
                // bWaitForCompletion the child keeps running after this block ends.
                using (Process objProcess = Process.Start(procStartInfo))
                {
                    if (null == objProcess)
                    {
                        iExitCode = 0;
                        return false;
                    }
                    if (true == bWaitForCompletion)
                    {
                        objProcess.WaitForExit();
                        iExitCode = objProcess.ExitCode;
                        return true;
                    }
                }
            }
            catch
            {
                iExitCode = 0;
                return false;
            }

            // Reached only when no wait was requested. The child has started but its exit code is
            // unknown, so 0 is reported.
            iExitCode = 0;
            return true;
        }

        /// <summary>
        /// Same result contract as ShellExecProcess, but the process is created directly
        /// (UseShellExecute false). strExePath must therefore name an executable rather than a
        /// document, and CreateNoWindow takes effect for console programs.
        /// </summary>
        public static bool ExecProcess(string strExePath, string strParams,
                                            bool bHideWindow, bool bWaitForCompletion,
                                            string strWorkingDir, out int iExitCode)
        {
            try
            {

                ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo(strExePath, strParams);
                procStartInfo.UseShellExecute = false;
                if (true == bHideWindow)
                {
                    procStartInfo.CreateNoWindow = true;
                    procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                if (null != strWorkingDir && strWorkingDir.Length > 0)
                {
                    procStartInfo.WorkingDirectory = strWorkingDir;
                }
                using (Process objProcess = Process.Start(procStartInfo))
                {
                    if (null == objProcess)
                    {
                        iExitCode = 0;
                        return false;
                    }
                    if (true == bWaitForCompletion)
                    {
                        objProcess.WaitForExit();
                        iExitCode = objProcess.ExitCode;
                        return true;
                    }
                }
            }
            catch
            {
                iExitCode = 0;
                return false;
            }

            iExitCode = 0;
            return true;
        }

        // API to return whether a specific port is available or not
        public static bool IsPortAvailable(int iPort)
        {
            // Starts as true, so an empty listener table means the port is reported as available.
            bool bAvailable = true;

            try
            {
                // Only active TCP listeners on every local address are checked. A port used only
                // by UDP, or only by an outgoing connection, still counts as available. A listener
                // on that port on any interface makes the result false.
                IPEndPoint[] objIPEndPointArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                foreach (IPEndPoint objIPEndPoint in objIPEndPointArray)
                {
                    if (objIPEndPoint.Port == iPort)
                    {
                        bAvailable = false;
                        break;
                    }
                }
            }
            catch
            {
                // If the listener table cannot be read, the port is reported as available rather
                // than busy.
                return true;
            }
            return bAvailable;
        }
        
        /// <summary>
        /// When the file does not exist, iDefaultValue is cast to uint and the API is never called.
        /// Otherwise the API itself falls back to iDefaultValue for a missing section or key.
        /// Through the cast, a default of -1 comes back as 4294967295.
        /// </summary>
        public static uint ReadIniFileSectionInt(string Section, string Key, int iDefaultValue, string IniFilePath)
        {
            uint uiValue = (uint) iDefaultValue;
            if (File.Exists(IniFilePath))
 		     {
 		       uiValue = GetPrivateProfileInt(Section, Key, iDefaultValue, IniFilePath);
            
             }

            return uiValue;

        }

    } //// End Of the class

} // End of the namespace
