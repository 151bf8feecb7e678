// Stand-in for NetFwTypeLib, the COM interop of Windows Firewall (FirewallAPI.dll). Mono cannot create COM objects
// by ProgID, so the program creates FwMgr ("HNetCfg.FwMgr") and FWOpenPort ("HNetCfg.FWOpenPort") with new.
// GloballyOpenPorts.Add appends one line per rule, tab-separated: name, port, protocol, scope, enabled,
// to <WindowsHostFolder>/firewall.rules (App.config appSetting, default "WindowsHost").
using System;
using System.Configuration;
using System.IO;

namespace NetFwTypeLib
{
    public enum NET_FW_SCOPE_ { NET_FW_SCOPE_ALL = 0 }
    public enum NET_FW_IP_PROTOCOL_ { NET_FW_IP_PROTOCOL_TCP = 6 }

    public interface INetFwMgr { INetFwPolicy LocalPolicy { get; } }
    public interface INetFwPolicy { INetFwProfile CurrentProfile { get; } }
    public interface INetFwProfile { INetFwOpenPorts GloballyOpenPorts { get; } }
    public interface INetFwOpenPorts { void Add(INetFwOpenPort port); }
    public interface INetFwOpenPort
    {
        NET_FW_SCOPE_ Scope { get; set; }
        bool Enabled { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        string Name { get; set; }
        int Port { get; set; }
    }

    /// <summary>The firewall manager: its local policy, current profile and open-port list are this one object.</summary>
    public class FwMgr : INetFwMgr, INetFwPolicy, INetFwProfile, INetFwOpenPorts
    {
        public INetFwPolicy LocalPolicy => this;
        public INetFwProfile CurrentProfile => this;
        public INetFwOpenPorts GloballyOpenPorts => this;

        public void Add(INetFwOpenPort port)
        {
            if (port.Port < 1 || port.Port > 65535)
                throw new ArgumentException($"Invalid port {port.Port}");
            string folder = Path.GetFullPath(ConfigurationManager.AppSettings["WindowsHostFolder"] ?? "WindowsHost");
            Directory.CreateDirectory(folder);
            string line = string.Join("\t", port.Name, port.Port,
                port.Protocol.ToString().Replace("NET_FW_IP_PROTOCOL_", ""), port.Scope.ToString().Replace("NET_FW_SCOPE_", ""), port.Enabled);
            lock (typeof(FwMgr))
                File.AppendAllText(Path.Combine(folder, "firewall.rules"), line + Environment.NewLine);
        }
    }

    public class FWOpenPort : INetFwOpenPort
    {
        public NET_FW_SCOPE_ Scope { get; set; }
        public bool Enabled { get; set; }
        public NET_FW_IP_PROTOCOL_ Protocol { get; set; } = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
        public string Name { get; set; }
        public int Port { get; set; }
    }
}
