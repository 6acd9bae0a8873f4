/*
 * Keeps the signed-in user, the open project and the controller pages use, and connects a SignalR
 * hub with the ApiService token. Four hub messages are mapped to .NET events or to reloading the
 * user. InitUserAsync fetches the user and starts the hub, so it must run before
 * SetCurrentProjectAsync, whose JoinProject call needs a connected hub. ReconnectProjectRelatedHub
 * restarts the hub if it is disconnected and rejoins CurrentProject.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyritor.Controller;
using Cyritor.Events;
using Cyritor.Interface;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.DocumentVersion;
using Microsoft.AspNetCore.SignalR.Client;

namespace Cyritor.Services
{
    /// <summary>
    /// Holds the signed-in user and the open project and passes the sync hub's messages on as
    /// events, raised on the hub's thread.
    /// </summary>
    public class SyncService : ISyncService
    {
        private readonly ApiService m_apiService;
        private readonly HubConnection m_hub;

        public UserDto CurrentUser { get; set; }
        public ProjectDto CurrentProject { get; set; }
        public CyritorController Controller { get; set; }
        /// <summary>
        /// This is null if Controller is set to an object that is not an IssueController.
        /// </summary>
        public IssueController IssueController => Controller as IssueController;
        public CollaboratorDto CurrentCollaborator { get; set; }

        public event EventHandler<UserUpdateEventArgs> CurrentUserUpdated;
        public event EventHandler<UpdateModelEventArgs> ModelUpdated;
        public event EventHandler FolderUpdated;
        public event EventHandler<UpdateDocumentVersionEventArgs> DocumentVersionUpdated;

        public SyncService(ApiService apiService, string syncUrl)
        {
            m_apiService = apiService;
            Controller = new IssueController(apiService);
            m_hub = new HubConnectionBuilder()
                .WithUrl(syncUrl, options => options.AccessTokenProvider = () => Task.FromResult(m_apiService.Token))
                .Build();
            // The handlers are registered before any StartAsync, so no message is missed once the
            // hub is connected.
            m_hub.On<List<ModelFilePreviewDto>>("ModelUpdated", models => ModelUpdated?.Invoke(this, new UpdateModelEventArgs(models)));
            m_hub.On<object>("FolderUpdated", _ => FolderUpdated?.Invoke(this, EventArgs.Empty));
            m_hub.On<List<DocumentVersionDto>>("DocumentVersionUpdated", versions => DocumentVersionUpdated?.Invoke(this, new UpdateDocumentVersionEventArgs(versions)));
            // A "UserUpdated" message reloads the user and raises CurrentUserUpdated again. The
            // hub is already connected, so it is not restarted.
            m_hub.On<object>("UserUpdated", _ => InitUserAsync());
        }

        public async Task InitUserAsync()
        {
            // If this GET throws, the hub is not started and CurrentUserUpdated is not raised.
            CurrentUser = await m_apiService.GetDtoByEndpointAsync<UserDto>("user/me");
            // The start is guarded, so repeated calls, such as one from "UserUpdated", do not
            // start the hub twice.
            if (m_hub.State == HubConnectionState.Disconnected)
            {
                await m_hub.StartAsync();
            }
            CurrentUserUpdated?.Invoke(this, new UserUpdateEventArgs());
        }

        public async Task SetCurrentProjectAsync(ProjectDto project)
        {
            // The project is stored before the join. If JoinProject fails, CurrentProject still
            // holds the new project.
            CurrentProject = project;
            await m_hub.InvokeAsync("JoinProject", project.Id);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Every failure, including a null
        /// CurrentProject, is caught and logged instead.
        /// </summary>
        public async void ReconnectProjectRelatedHub()
        {
            try
            {
                if (m_hub.State == HubConnectionState.Disconnected)
                {
                    await m_hub.StartAsync();
                }
                await m_hub.InvokeAsync("JoinProject", CurrentProject.Id);
            }
            catch (Exception ex)
            {
                Log.Error("rejoining the project's sync group failed", ex);
            }
        }
    }
}
