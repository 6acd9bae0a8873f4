/*
 * Lists the signed-in user's projects, lets the user open one or log out, and reloads the list
 * when the current user changes. Loading first tells the storage service about the login, then
 * fetches the "project" endpoint. An unauthorized answer sends the user back to the login page.
 * Opening a project runs server login, storage switch, sync update and collaborator lookup in that
 * order before the container page opens. Any failure in that chain stops before navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Cyritor.Commands;
using Cyritor.Events;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Interfaces.Services;
using Cyritor.Shared.Services;

namespace Cyritor.ViewModels
{
    /// <summary>
    /// DataContext für die ProjectListeViewModel.xaml
    /// </summary>
    public class ProjectListViewModel : INotifyPropertyChanged
    {
        private readonly CyritorViewModel m_parent;
        private readonly IApiService m_apiService;
        private readonly IAuthService m_authService;
        private readonly BaseStorageService m_storageService;
        private readonly SyncService m_syncService;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand ProjectSelectionCommand { get; }
        public ICommand LogoutCommand { get; }

        private IReadOnlyList<ProjectDto> m_projects;
        /// <summary>
        /// Liste aller Projekte für den eingeloggten Nutzer
        /// </summary>
        public IReadOnlyList<ProjectDto> Projects
        {
            get => m_projects;
            private set
            {
                m_projects = value;
                OnPropertyChanged(nameof(Projects));
            }
        }

        /// <summary>
        /// Dispatcher of the thread that builds this object, used to run navigation on that thread
        /// after an await.
        /// </summary>
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public ProjectListViewModel(CyritorViewModel parent)
        {
            m_parent = parent;
            m_apiService = parent.ApiService;
            m_authService = parent.AuthService;
            m_storageService = parent.StorageService as BaseStorageService;
            m_syncService = parent.SyncService as SyncService;
            // Until Dispose runs, every change of the current user reloads the project list.
            m_syncService.CurrentUserUpdated += OnUserUpdated;

            ProjectSelectionCommand = new RelayCommand<ProjectDto>(SelectProject);
            LogoutCommand = new RelayCommand<object>(Logout);

            // Zurücksetzen alter Projektdaten im Server
            m_apiService.TryLogoutProjectAsync();

            // Not awaited; Projects stays unset until the request finishes.
            LoadProjectsAsync();

        }

        /// <summary>
        /// Removes the handler subscribed in the constructor, so user changes no longer reload this
        /// list.
        /// </summary>
        public void Dispose()
        {
            m_syncService.CurrentUserUpdated -= OnUserUpdated;
        }

        private void OnUserUpdated(object sender, UserUpdateEventArgs e)
        {
            LoadProjectsAsync();
        }


        /// <summary>
        /// lädt alle Projekte des angemeldeten Nutzers
        /// </summary>
        /// <returns></returns>
        private async Task LoadProjectsAsync()
        {
            var user = m_syncService.CurrentUser;
            // Without a signed-in user nothing is loaded and Projects keeps its value.
            if (user == null)
            {
                return;
            }

            try
            {
                // The storage service is told about the login before the project request is sent.
                await m_storageService.OnLoginAsync(user.Id);

                Projects = await m_apiService.GetDataByEndpointAsync<ProjectDto>("project");
            }
            catch (ApiRequestException ex)
            {
                Log.Error(ex.ToString());
                // An unauthorized answer means the session expired: the user is told and sent back
                // to the login page on the dispatcher's thread.
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    ShowLoadError("SessionExpired");
                    m_dispatcher.Invoke(m_parent.GotoLoginPage);
                }
                else
                {
                    // Other failures leave the previous project list in place and only show a
                    // message.
                    ShowLoadError("ProjectListLoadFailed");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                ShowLoadError("ProjectListLoadFailed");
            }
        }

        /// <summary>
        /// Anzeige einer Fehlermeldung in der Benutzeroberfläche
        /// </summary>
        private void ShowLoadError(string resource)
        {
            // Looks up the text for the given resource key and shows it as a message.
            var message = CyritorViewModel.LanguageResource[resource] as string;
            CyritorViewModel.AppMain.EvsazoMessage("Cyritor", message);
        }

        /// <summary>
        /// ein Projekt wird aus der Projektliste ausgewählt um auf das Projekt zu wechseln
        /// </summary>
        /// <param name="project">selektiertes Projekt</param>
        private async void SelectProject(ProjectDto project)
        {
            if (project == null)
            {
                return;
            }

            // Projects whose trial has expired are not opened; only a message is shown.
            if (project.TrialExpired)
            {
                var message = CyritorViewModel.LanguageResource["ExpiredProject"] as string;
                CyritorViewModel.AppMain.EvsazoMessage("Cyritor", message);
                return;
            }
            try
            {
                // Each step must succeed before the next; the container page opens only after all
                // four.
                await m_apiService.LoginProjectAsync(project.Id);
                await m_storageService.OnProjectChangedAsync(project.Id);
                await m_syncService.SetCurrentProjectAsync(project);
                m_syncService.CurrentCollaborator = await m_apiService.GetCurrentCollaboratorAsync();

                // Container mit alle Aktionen
                m_parent.GotoContainerPage(project);
            }
            catch (ApiRequestException apiEx)
            {
                var header = CyritorViewModel.LanguageResource["Error"] as string;
                var message = CyritorViewModel.LanguageResource["ErrorMessage"] as string;
                // For API errors the exception's own message is shown instead of the generic error
                // text.
                CyritorViewModel.AppMain.EvsazoMessage(header, apiEx.Message.ToString());

                Log.Error(apiEx.ToString());
            }
            catch (Exception ex)
            {
                var header = CyritorViewModel.LanguageResource["Error"] as string;
                var message = CyritorViewModel.LanguageResource["ErrorMessage"] as string;
                CyritorViewModel.AppMain.EvsazoMessage(header, message);

                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// der eingeloggte Nutzer hat seine Anwendung beendet.
        /// </summary>
        private void Logout(object obj)
        {
            // Bestätigen beim Login, im Server
            m_authService.LogoutAsync();

            // The logout request is not awaited, so the login page opens without waiting for the
            // server.
            m_parent.GotoLoginPage();
        }

        /// <summary>
        /// Eigenschaftsänderung auslösen
        /// </summary>
        /// <param name="propertyName">Name der Eigenschaft</param>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
