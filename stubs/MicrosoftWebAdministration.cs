// Stand-in for Microsoft.Web.Administration, the IIS 7+ administration API (not on NuGet, no meaning
// on Linux): ServerManager, Site, Binding and the binding collection, with only the members pmintsrv's
// IIS7Manager calls. Compiled into pmintsrv. IIS keeps its sites in applicationHost.config; this
// stand-in keeps each site's bindings in the file $BACKEND_VAR/iis/<site name>.bindings (var/ of the
// repository), one "protocol,bindingInformation,certificate hash (hex),certificate store" per line.
// scripts/start-server seeds the product's site; a site without a file does not exist;
// CommitChanges writes the changed bindings back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        internal static string GetSiteFile(string strName)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("BACKEND_VAR") ?? "var", "iis", strName + ".bindings");
        }

        private readonly SiteCollection m_Sites = new SiteCollection();

        public SiteCollection Sites { get { return m_Sites; } }

        public void CommitChanges()
        {
            foreach (Site site in m_Sites.Opened)
                File.WriteAllLines(GetSiteFile(site.Name), site.Bindings.Select(b => b.ToString()));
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
                string strFile = ServerManager.GetSiteFile(strName);
                if (!File.Exists(strFile))
                    return null;
                site = new Site(strName);
                foreach (string strBinding in File.ReadAllLines(strFile).Where(l => l.Length != 0))
                    site.Bindings.Load(strBinding);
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
