/*
 * Imports a PFX certificate file from the product's install folder into the local machine's
 * personal certificate store, and reports the outcome as the process exit code. Main calls
 * AddCertificate. AddCertificate first resolves the file path from the registry and opens the
 * store, then loads the certificate with its private key and adds it. Each phase has its own
 * catch, and an outer catch covers the rest, so any failure ends in false and exit code 1.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using PELVEMEX.Logging;
using PELVEMEX.Common;

namespace AddCert
{
    class CAddSSLCert
    {
        /// <summary>
        /// Exit code 0 means the certificate was added; 1 means some step failed.
        /// </summary>
        static int Main(string[] args)
        {
            if (AddCertificate() == false)
                return 1;

            return 0;

        }

        private static bool AddCertificate()
        {
            // Add a cert in the local machine store. 
            try
            {
                // Like every DALDELORLogger.Log call, this one is compiled only in DEBUG builds,
                // so release builds write no log.
                DALDELORLogger.Log(TRACE_LEVEL.INFO, "Enter");

                // Open certificate store
                X509Store store = null;
                String strCertPath;
                try
                {
                    // Throws when the install key is missing, and the catch below turns that into
                    // false; for a Path of D:\App the file becomes D:\App\pmscert.pfx.
                    strCertPath = Common.GetPMServerPath();
                    strCertPath += "\\pmscert.pfx";

                    DALDELORLogger.Log(TRACE_LEVEL.INFO, "Cert file: {0}", strCertPath);

                    // Open certificate store
                    store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                    // OpenExistingOnly makes Open throw instead of creating a missing store;
                    // ReadWrite is required for Add.
                    store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                }
                catch (Exception ex)
                {
                    DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Exception: {0} \n Stack Trace: {1}",
                                            ex.Message, ex.StackTrace);
                    // Either the path lookup or Open failed, so there is no open store to close on
                    // this path.
                    return false;
                }

                try
                {
                    DALDELORLogger.Log(TRACE_LEVEL.INFO, "Store opened.");

                    // Import cert from file
                    X509Certificate2 cert = new X509Certificate2(strCertPath, "<PFX_PASSWORD>",
                        X509KeyStorageFlags.MachineKeySet |
                        X509KeyStorageFlags.Exportable |
                        X509KeyStorageFlags.PersistKeySet);

                    // MachineKeySet and PersistKeySet keep the imported private key in the machine
                    // key store, so the stored certificate stays usable with its key.
                    store.Add(cert);

                    DALDELORLogger.Log(TRACE_LEVEL.INFO, "Certifiacte added to store.");

                    // Close the store
                    store.Close();

                    DALDELORLogger.Log(TRACE_LEVEL.INFO, "cert Store closed.");
                }
                catch (Exception ex)
                {
                    DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Exception: {0} \n Stack Trace: {1}",
                                            ex.Message, ex.StackTrace);

                    // Reached only when loading or adding failed after the store opened; if Close
                    // itself throws, the outer catch returns false.
                    store.Close();

                    DALDELORLogger.Log(TRACE_LEVEL.INFO, "cert Store closed.");

                    return false;
                }

            }
            catch (Exception ex)
            {
                DALDELORLogger.Log(TRACE_LEVEL.ERROR, "Exception: {0} \n Stack Trace: {1}",
                                        ex.Message, ex.StackTrace);
                return false;
            }

            DALDELORLogger.Log(TRACE_LEVEL.INFO, "Exit");
            return true;
        }
    }
}
