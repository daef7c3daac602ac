// Stand-in for Extensibility.dll: the interface through which an Office host (here stubs/OutlookHost) starts and
// stops a COM add-in. Only the members and values the add-in and its host use.
using System;

namespace Extensibility
{
    public enum ext_ConnectMode
    {
        ext_cm_Startup
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown
    }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
