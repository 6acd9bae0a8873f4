using System.Threading.Tasks;

namespace Cyritor.Shared.Services
{
    /// <summary>
    /// Local storage of the signed-in user and the open project.
    /// </summary>
    public abstract class BaseStorageService
    {
        public abstract Task OnLoginAsync(string userId);
        public abstract Task OnProjectChangedAsync(string projectId);
    }
}
