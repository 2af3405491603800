/*
 * Static helpers that do six jobs: read the product's install and content folders from one HKLM
 * App Paths key, hex-format bytes, detect two Windows versions, launch child processes, check TCP
 * port use and read integers from INI files. The class holds no state beyond the key path and one
 * constant, so the helpers can be called in any order. The two registry getters report failure by
 * throwing. The process, port and INI helpers instead catch or avoid exceptions and return a flag
 * or a default.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using PELVEMEX.Logging;

namespace PELVEMEX.Common
{
    public class Common
    {
        /// <summary>
        /// Shared by both registry getters; it is opened under HKLM, so a per-user registration is
        /// not seen.
        /// </summary>
        public static readonly String KEY_PM_APP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\patchsync.exe";

        /// <summary>
        /// Gets installation path of PatchSync
        /// </summary>
        /// <returns></returns>
        public static String GetPMServerPath()
        {
            // Get PELVEMEX Server Install path
            using (RegistryKey pmAppinfo = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH))
            {
                // OpenSubKey returns null when the key is absent, which is turned into an
                // exception rather than a null path.
                if (null == pmAppinfo)
                    throw new Exception("Patch Management is not installed.");

                // A missing Path value makes GetValue return null and ToString throw.
                String strSyncPath = pmAppinfo.GetValue("Path").ToString();

                DALDELORLogger.Log(TRACE_LEVEL.INFO, "PELVEMEX install path is ({0})", strSyncPath);

                return strSyncPath;
            }
        }

        public static String GetPMContentFolderPath()
        {
            using (RegistryKey pmAppinfo = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH))
            {
                if (null == pmAppinfo)
                    throw new Exception("Patch Management is not installed.");

                // As with Path, a missing ContentPath value makes GetValue return null and
                // ToString throw.
                string strContentPath = pmAppinfo.GetValue("ContentPath").ToString();

                DALDELORLogger.Log(TRACE_LEVEL.INFO, "PELVEMEX content folder path is ({0})", strContentPath);

                return strContentPath;
            }
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so { 0x0A, 0xFF } becomes "0aff" and an
        /// empty array gives an empty string; a null array throws at arrByte.Length.
        /// </summary>
        public static String ByteArrayToString(Byte[] arrByte)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(arrByte.Length * 2);
            foreach (byte b in arrByte)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        const int OS_ANYSERVER = 29;

        /// <summary>
        /// IsOS is imported from shlwapi.dll by ordinal rather than by name.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        static extern bool IsOS(int os);

        /// <summary>
        /// Check for OS.
        /// </summary>
        /// <returns></returns>
        public static bool IsWindowsXP()
        {
            // Version 5.1 counts at once; version 5.2 counts only when IsOS(OS_ANYSERVER) returns
            // false; every other version returns false.
            if (System.Environment.OSVersion.Version.Major == 5)
            {
                if (System.Environment.OSVersion.Version.Minor == 1)
                {
                    DALDELORLogger.Log(TRACE_LEVEL.INFO, "Current OS is Windows XP 32 bit.");
                    return true;
                }

                if (System.Environment.OSVersion.Version.Minor == 2)
                {
                    if (!IsOS(OS_ANYSERVER))
                    {
                        DALDELORLogger.Log(TRACE_LEVEL.INFO, "Current OS is Windows XP 64 bit.");
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsWindowsVista()
        {
            if (System.Environment.OSVersion.Version.Major == 6)
            {
                // Only version 6.0 qualifies, and again only when IsOS(OS_ANYSERVER) is false, so
                // 6.1 returns false.
                if (System.Environment.OSVersion.Version.Minor == 0 && !IsOS(OS_ANYSERVER))
                {
                    DALDELORLogger.Log(TRACE_LEVEL.INFO, "Current OS is Windows Vista.");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts a process through the shell (UseShellExecute true) and returns true once it
        /// starts. The exit code is real only when bWaitForCompletion is true; otherwise, and on
        /// every failure, it is 0, so a 0 alone does not tell success from failure.
        /// </summary>
        public static bool ShellExecProcess(String strExePath, String strParams, bool bHideWindow,
            bool bWaitForCompletion, String strWorkingDir, out int iExitCode)
        {
            try
            {
                DALDELORLogger.Log(TRACE_LEVEL.INFO, "Enter.");

                ProcessStartInfo procInfo = new ProcessStartInfo(strExePath, strParams);
                procInfo.UseShellExecute = true;

                // With the shell in use, CreateNoWindow has no effect, so WindowStyle Hidden is
                // what hides the window here.
                if (bHideWindow)
                {
                    procInfo.CreateNoWindow = true;
                    procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                // Set the working directory
                if (null != strWorkingDir && strWorkingDir.Length > 0)
                    procInfo.WorkingDirectory = strWorkingDir;

                DALDELORLogger.Log(TRACE_LEVEL.INFO, "Starting child process for:\n ({0}) with args ({1})", strExePath, strParams);

                // Start can return null when no new process is started, which is reported as
                // failure.
                using (Process proc = Process.Start(procInfo))
                {
                    if (null == proc)
                    {
                        DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Could not execute ({0}). Exiting", strExePath);
                        iExitCode = 0;
                        return false;
                    }

                    // Wait for completion
                    if (bWaitForCompletion)
                    {
                        proc.WaitForExit();

                        DALDELORLogger.Log(TRACE_LEVEL.INFO, "Child process for ({0}) exited with code {1}", strExePath, proc.ExitCode);
                        iExitCode = proc.ExitCode;

                        // Without waiting, the using block disposes the Process object and control
                        // falls through to return true with exit code 0, while the child keeps
                        // running.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                iExitCode = 0;
                DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Exception received: {0}", e.Message);
                return false;
            }

            iExitCode = 0;
            return true;
        }

        /// <summary>
        /// Same flow and results as ShellExecProcess but with UseShellExecute false, so strExePath
        /// must name an executable file rather than a document, and the parameters are not logged.
        /// </summary>
        public static bool ExecProcess(String strExePath, String strParams, bool bHideWindow,
            bool bWaitForCompletion, String strWorkingDir, out int iExitCode)
        {
            try
            {
                ProcessStartInfo procInfo = new ProcessStartInfo(strExePath, strParams);
                procInfo.UseShellExecute = false;

                if (bHideWindow)
                {
                    procInfo.CreateNoWindow = true;
                    procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                // Set the working directory
                if (null != strWorkingDir && strWorkingDir.Length > 0)
                    procInfo.WorkingDirectory = strWorkingDir;

                DALDELORLogger.Log(TRACE_LEVEL.INFO, "Starting child process for:\n ({0})", strExePath);

                using (Process proc = Process.Start(procInfo))
                {
                    if (null == proc)
                    {
                        DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Could not execute ({0}). Exiting", strExePath);
                        iExitCode = 0;
                        return false;
                    }

                    // Wait for completion
                    if (bWaitForCompletion)
                    {
                        proc.WaitForExit();

                        DALDELORLogger.Log(TRACE_LEVEL.INFO, "Child process for ({0}) exited with code {1}", strExePath, proc.ExitCode);
                        iExitCode = proc.ExitCode;

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                iExitCode = 0;
                DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Exception received: {0}", e.Message);
                return false;
            }

            iExitCode = 0;
            return true;
        }

        public static bool IsPortAvailable(int iPort)
        {
            bool bPortAvailable = true;

            // Evaluate the active tcp listeners of the system. If the port is
            // already listened on, it is not available.
            try
            {
                System.Net.NetworkInformation.IPGlobalProperties ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
                System.Net.IPEndPoint[] ipEndPointsActive = ipGlobalProperties.GetActiveTcpListeners();

                foreach (System.Net.IPEndPoint ipEndPointActive in ipEndPointsActive)
                {
                    if (ipEndPointActive.Port == iPort)
                    {
                        bPortAvailable = false;
                        break;
                    }
                }

                return bPortAvailable;
            }
            catch (Exception e)
            {
                // If the listeners cannot be read, the error is logged and the port is reported as
                // available.
                DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Exception: ({0})", e.ToString());
                return true;
            }
        }


        #region  Ini file operations

        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileInt(string section,
            string key, int iDefaultValue, string filePath);

        /// <summary>
        /// When the file is missing, returns iDefaultValue cast to uint, so a default of -1 comes
        /// back as 4294967295. Otherwise it returns the API result, which also falls back to the
        /// default when the section or key is absent.
        /// </summary>
        public static uint ReadIniFileSectionInt(string Section, string Key,
            int iDefaultValue, string IniFilePath)
        {
            uint ret = (uint)iDefaultValue;

            if (File.Exists(IniFilePath))
            {
                ret = GetPrivateProfileInt(Section, Key, iDefaultValue, IniFilePath);
            }

            return ret;
        }
        #endregion

    }
}
