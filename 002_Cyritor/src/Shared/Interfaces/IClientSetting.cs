/*
 * Read-only contracts for client settings (server, web-client and sync addresses, cache folder and
 * cache version data) and for the application path.
 */
namespace Cyritor.Shared.Interfaces
{
    public interface IClientSetting
    {
        string ApiUrl { get; }
        string WebclientUrl { get; }
        string SyncUrl { get; }
        string CacheFolder { get; }
        string CacheVersion { get; }
        string CacheVersionFileName { get; }
    }

    public interface IClientConfiguration
    {
        string AppPath { get; }
    }
}
