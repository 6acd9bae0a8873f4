using Cyritor.Class;

namespace Cyritor.Services
{
    /// <summary>
    /// Builds the client's services from the settings, for the client and for tests alike.
    /// </summary>
    public static class ServiceFactory
    {
        public static (ApiService api, AuthService auth, StorageService storage, SyncService sync) Create(Setting setting)
        {
            var api = new ApiService(setting.ApiUrl);
            return (api, new AuthService(api), new StorageService(setting), new SyncService(api, setting.SyncUrl));
        }
    }
}
