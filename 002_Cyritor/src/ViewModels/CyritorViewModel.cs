/*
 * Root of the client: a plug-in's frame creates it with its IAppMain and shows CurrentPage. It holds
 * the host, the language and its texts, and the services, and swaps the page between login,
 * project list and project screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cyritor.Class;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Views;

namespace Cyritor.ViewModels
{
    public class CyritorViewModel : BaseViewModel
    {
        private Page m_currentPage;

        public static IAppMain AppMain { get; private set; }
        public static Language Language { get; private set; }
        public static ResourceDictionary LanguageResource { get; private set; }
        public static string UserDefinedFilePath { get; private set; }
        public static bool EnableUserDefined { get; private set; }

        public ApiService ApiService { get; }
        public AuthService AuthService { get; }
        public StorageService StorageService { get; }
        public SyncService SyncService { get; }

        public Page CurrentPage
        {
            get => m_currentPage;
            private set
            {
                m_currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public CyritorViewModel(IAppMain appMain)
        {
            AppMain = appMain;
            Language = appMain.Language;
            // Same resource as pack://application:,,,/Cyritor;component/Resources/Language/<Language>.xaml;
            // LoadComponent also works in hosts that have no WPF Application.
            LanguageResource = (ResourceDictionary)Application.LoadComponent(
                new Uri($"/Cyritor;component/Resources/Language/{Language}.xaml", UriKind.Relative));
            Log.InitializeFileLogging(appMain.AppPath);

            (ApiService, AuthService, StorageService, SyncService) = ServiceFactory.Create(new Setting(appMain.AppPath, Language));

            GotoLoginPage();
        }

        public static void SetUserDefinedFile(string path)
        {
            UserDefinedFilePath = path;
        }

        public static void SetEnableUserDefined(bool enable)
        {
            EnableUserDefined = enable;
        }

        public static bool IsActionAllowed(CollaboratorRoleDefinitionDto role, RoleAction action)
        {
            return role.AllowedActions.Contains(action);
        }

        public void GotoLoginPage()
        {
            CurrentPage = new LoginPage(this);
        }

        public void GotoProjectPage()
        {
            CurrentPage = new ProjectPage(this);
        }

        public void GotoContainerPage(ProjectDto project)
        {
            CurrentPage = new ContainerPage(this, project);
        }
    }
}
