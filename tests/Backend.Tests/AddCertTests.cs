/*
 * Runs the built AddCert.exe under mono as a child process and checks its exit code and what it
 * leaves in the LocalMachine\My store. Each test instance works in its own temporary folder, which
 * holds the openssl key, certificate and PFX and a file-based Mono registry that RunAddCert fills
 * and passes through MONO_REGISTRY_PATH. FindInMachineStore both looks for the imported
 * certificate and deletes it, so a test leaves the shared store as it found it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

/// <summary>
/// AddCert as its users run it: the built exe under mono, with its own Mono registry
/// (MONO_REGISTRY_PATH) and Mono's machine store LocalMachine\My.
/// </summary>
public class AddCertTests : IDisposable
{
    /// <summary>
    /// Four folders above the test's output folder; AddCert\bin\Release\AddCert.exe is looked up
    /// under it.
    /// </summary>
    static readonly string s_strRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    /// <summary>
    /// A new name per instance, and xUnit makes one instance per test, so tests share no files or
    /// registry.
    /// </summary>
    readonly string m_strDir = Path.Combine(Path.GetTempPath(), "addcert-" + Guid.NewGuid().ToString("N"));

    public AddCertTests() { Directory.CreateDirectory(m_strDir); }

    public void Dispose() { Directory.Delete(m_strDir, true); }

    /// <summary>
    /// Returns the exit code followed by stdout and stderr, so callers read success from the first
    /// character, e.g. "0..." for exit code 0.
    /// </summary>
    static string Run(string strFile, string strArgs, string strRegistry = null)
    {
        ProcessStartInfo psi = new ProcessStartInfo(strFile, strArgs) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        if (strRegistry != null)
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = strRegistry;
        using (Process p = Process.Start(psi))
        {
            string strOut = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode + strOut;
        }
    }

    /// <summary>A self-signed PFX made with openssl (legacy PKCS#12 encryption, which Mono reads); returns its thumbprint.</summary>
    string MakePfx(string strPath, string strPassword)
    {
        string strKey = Path.Combine(m_strDir, "key.pem"), strCert = Path.Combine(m_strDir, "cert.pem");
        // Each openssl call must exit with 0.
        Assert.StartsWith("0", Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=addcert-test -keyout " + strKey + " -out " + strCert));
        Assert.StartsWith("0", Run("openssl", "pkcs12 -export -legacy -inkey " + strKey + " -in " + strCert + " -out " + strPath + " -passout \"pass:" + strPassword + "\""));
        // The thumbprint comes from the PEM certificate, which is the one packed into the PFX.
        return new X509Certificate2(File.ReadAllBytes(strCert)).Thumbprint;
    }

    /// <summary>Runs AddCert with a registry whose App Paths\patchsync.exe\Path is strInstallDir (no key when null).</summary>
    int RunAddCert(string strInstallDir)
    {
        string strReg = Path.Combine(m_strDir, "registry");
        if (strInstallDir != null)
        {
            // Mono's file registry keeps a key as nested folders with its values in values.xml.
            string strKey = Path.Combine(strReg, "LocalMachine", "software", "microsoft", "windows", "currentversion", "app paths", "patchsync.exe");
            Directory.CreateDirectory(strKey);
            File.WriteAllText(Path.Combine(strKey, "values.xml"), "<values><value name=\"Path\" type=\"string\">" + strInstallDir + "</value></values>");
        }
        string strResult = Run("mono", "\"" + Path.Combine(s_strRoot, "AddCert", "bin", "Release", "AddCert.exe") + "\"", strReg);
        // Only the first digit is read; these tests expect exit code 0 or 1.
        return int.Parse(strResult.Substring(0, 1));
    }

    static X509Certificate2Collection FindInMachineStore(string strThumbprint)
    {
        X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        try
        {
            // The certificates are removed after the lookup; the returned collection still lists
            // them, so Single and Empty can count it.
            X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, strThumbprint, false);
            foreach (X509Certificate2 cert in found)
                store.Remove(cert);
            return found;
        }
        finally { store.Close(); }
    }

    [Fact]
    public void ImportsThePfxOfTheInstallFolderIntoTheMachineStore()
    {
        string strThumbprint = MakePfx(Path.Combine(m_strDir, "pmscert.pfx"), "<PFX_PASSWORD>");

        Assert.Equal(0, RunAddCert(m_strDir));

        Assert.Single(FindInMachineStore(strThumbprint));
    }

    [Fact]
    public void FailsWithExitCode1WithoutKeyPfxOrRightPassword()
    {
        // No App Paths key in the registry.
        Assert.Equal(1, RunAddCert(null));

        // The key names a folder with no pmscert.pfx.
        Assert.Equal(1, RunAddCert(m_strDir));

        // A pfx protected by another password.
        string strThumbprint = MakePfx(Path.Combine(m_strDir, "pmscert.pfx"), "another password");
        // Same registry as the previous call, now naming a folder with a PFX under another
        // password; the store must stay without that certificate.
        Assert.Equal(1, RunAddCert(m_strDir));
        Assert.Empty(FindInMachineStore(strThumbprint));
    }
}
