// Stand-in for the plugin API assembly (namespace rdpguard_plugin_api) that log-based plugin engines
// implement. The assembly is not in the repository; these are the members 002 calls.
namespace rdpguard_plugin_api
{
    public interface IExternalEngine
    {
        string Name { get; }

        string Protocol { get; }
    }

    public interface IExternalLogBasedEngine : IExternalEngine
    {
        string Directory { get; }

        string FileMask { get; }

        bool IsFailedLoginAttempt(string line, out string ipAddress, out string username);
    }
}
