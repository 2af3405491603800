// Stand-in for the rest of the Windows Firewall type library (NetFwTypeLib, hnetcfg.dll) that
// pmintsrv's CFwRuleManager uses beside INetFwMgr: plain declarations of only the members it calls.
// On Windows these are COM interfaces; here the firewall COM objects cannot be created, so
// CFwRuleManager's calls fail and are logged, as they are wherever the firewall is missing.
using System.Collections;

namespace NetFwTypeLib
{
    public enum NET_FW_IP_PROTOCOL_ { NET_FW_IP_PROTOCOL_TCP = 6, NET_FW_IP_PROTOCOL_UDP = 17 }
    public enum NET_FW_ACTION_ { NET_FW_ACTION_BLOCK = 0, NET_FW_ACTION_ALLOW = 1 }
    public enum NET_FW_SCOPE_ { NET_FW_SCOPE_ALL = 0 }
    public enum NET_FW_RULE_DIRECTION_ { NET_FW_RULE_DIR_IN = 1 }
    public enum NET_FW_IP_VERSION_ { NET_FW_IP_VERSION_ANY = 2 }

    public interface INetFwPolicy { INetFwProfile CurrentProfile { get; } }

    public interface INetFwProfile
    {
        INetFwOpenPorts GloballyOpenPorts { get; }
        bool ExceptionsNotAllowed { get; set; }
    }

    public interface INetFwOpenPort
    {
        string Name { get; set; }
        int Port { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
    }

    public interface INetFwOpenPorts : IEnumerable
    {
        INetFwOpenPort Item(int iPort, NET_FW_IP_PROTOCOL_ ipProtocol);
        void Add(INetFwOpenPort port);
        void Remove(int iPort, NET_FW_IP_PROTOCOL_ ipProtocol);
    }

    public interface INetFwRule
    {
        NET_FW_ACTION_ Action { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        bool Enabled { get; set; }
        string InterfaceTypes { get; set; }
        string Name { get; set; }
        int Protocol { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        int Profiles { get; set; }
        string LocalPorts { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
        INetFwRule Item(string strName);
        void Add(INetFwRule rule);
        void Remove(string strName);
    }

    public interface INetFwPolicy2 { INetFwRules Rules { get; } }
}
