// TEMPORARY, on the shell branch only: the empty 026 interfaces that issue 4 (config) adds, so the
// remote shell's Register(IEnvironment) compiles before that lands. Delete with its csproj line.
namespace VeltaLio.Device.Sys
{
    public interface IDisplayAdapters { }
    public interface IDisplayMonitors { }
    public interface IKeyboards { }
    public interface INetworkAdapters { }
    public interface IProcessors { }
    public interface IWiFi { }
    public interface IBluetooth { }
}
