// Stand-in for Microsoft.Web.Administration, the IIS 7+ administration API (not on NuGet, no meaning
// on Linux): ServerManager, Site, Binding and the binding collection, with only the members 004's
// IIS7Manager calls. Compiled into pmintsrv. IIS keeps its sites in applicationHost.config; this
// stand-in keeps each site's bindings in Mono's registry (MONO_REGISTRY_PATH), key
// HKLM\SOFTWARE\Microsoft\InetStp\Sites\<site name>, value Bindings: one
// "protocol,bindingInformation,certificate hash (hex),certificate store" per string.
// scripts/start-server seeds the product's site; CommitChanges writes the changed bindings back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.Win32;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        internal const string KEY_SITES = "SOFTWARE\\Microsoft\\InetStp\\Sites";
        internal const string VALUE_BINDINGS = "Bindings";

        private readonly SiteCollection m_Sites = new SiteCollection();

        public SiteCollection Sites { get { return m_Sites; } }

        public void CommitChanges()
        {
            foreach (Site site in m_Sites.Opened)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY_SITES + "\\" + site.Name))
                    key.SetValue(VALUE_BINDINGS, site.Bindings.Select(b => b.ToString()).ToArray(), RegistryValueKind.MultiString);
            }
        }

        public void Dispose() { }
    }

    public sealed class SiteCollection
    {
        private readonly Dictionary<string, Site> m_Opened = new Dictionary<string, Site>();

        internal IEnumerable<Site> Opened { get { return m_Opened.Values; } }

        /// <summary>The named site, or null when there is no such site.</summary>
        public Site this[string strName]
        {
            get
            {
                Site site;
                if (m_Opened.TryGetValue(strName, out site))
                    return site;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServerManager.KEY_SITES + "\\" + strName))
                {
                    if (key == null)
                        return null;
                    site = new Site(strName);
                    foreach (string strBinding in (key.GetValue(ServerManager.VALUE_BINDINGS) as string[]) ?? new string[0])
                        site.Bindings.Load(strBinding);
                }
                m_Opened[strName] = site;
                return site;
            }
        }
    }

    public sealed class Site
    {
        internal Site(string strName)
        {
            Name = strName;
            Bindings = new BindingCollection();
        }

        public string Name { get; private set; }
        public BindingCollection Bindings { get; private set; }
    }

    public sealed class BindingCollection : IEnumerable<Binding>
    {
        private readonly List<Binding> m_Bindings = new List<Binding>();

        public Binding Add(string strBindingInformation, string strProtocol)
        {
            Binding binding = new Binding(strProtocol, strBindingInformation, null, null);
            m_Bindings.Add(binding);
            return binding;
        }

        public Binding Add(string strBindingInformation, byte[] certificateHash, string strCertificateStoreName)
        {
            Binding binding = new Binding("https", strBindingInformation, certificateHash, strCertificateStoreName);
            m_Bindings.Add(binding);
            return binding;
        }

        public void Remove(Binding binding)
        {
            m_Bindings.Remove(binding);
        }

        internal void Load(string strBinding)
        {
            string[] parts = strBinding.Split(',');
            byte[] hash = Enumerable.Range(0, parts[2].Length / 2).Select(i => Convert.ToByte(parts[2].Substring(2 * i, 2), 16)).ToArray();
            m_Bindings.Add(new Binding(parts[0], parts[1], hash, parts[3]));
        }

        public IEnumerator<Binding> GetEnumerator() { return m_Bindings.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Bindings.GetEnumerator(); }
    }

    public sealed class Binding
    {
        internal Binding(string strProtocol, string strBindingInformation, byte[] certificateHash, string strCertificateStoreName)
        {
            Protocol = strProtocol;
            BindingInformation = strBindingInformation;
            CertificateHash = certificateHash;
            CertificateStoreName = strCertificateStoreName;
        }

        public string Protocol { get; set; }
        public string BindingInformation { get; private set; }
        public byte[] CertificateHash { get; private set; }
        public string CertificateStoreName { get; private set; }

        /// <summary>The address and port of "address:port:host" ("*" is any address).</summary>
        public IPEndPoint EndPoint
        {
            get
            {
                string[] parts = BindingInformation.Split(':');
                IPAddress address = parts[0] == "*" ? IPAddress.Any : IPAddress.Parse(parts[0]);
                return new IPEndPoint(address, int.Parse(parts[1]));
            }
        }

        public override string ToString()
        {
            string strHash = CertificateHash == null ? "" : string.Concat(CertificateHash.Select(b => b.ToString("x2")));
            return Protocol + "," + BindingInformation + "," + strHash + "," + CertificateStoreName;
        }
    }
}
