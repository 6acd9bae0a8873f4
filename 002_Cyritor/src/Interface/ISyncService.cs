/*
 * Declares a sync service that holds the current user, project and controller, sets up the user
 * and project asynchronously, and reconnects the project hub.
 */
using System.Threading.Tasks;
using Cyritor.Controller;
using Cyritor.Shared;

namespace Cyritor.Interface
{
    public interface ISyncService
    {
        UserDto CurrentUser { get; set; }
        ProjectDto CurrentProject { get; set; }
        CyritorController Controller { get; set; }

        Task SetCurrentProjectAsync(ProjectDto project);
        Task InitUserAsync();
        void ReconnectProjectRelatedHub();
    }
}
