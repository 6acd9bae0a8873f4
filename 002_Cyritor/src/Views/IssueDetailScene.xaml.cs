/*
 * Hosts an issue's detail view: the page loads its XAML and the shared language resources, then
 * binds an IssueDetailViewModel that holds the parent page model, API service, app host, issue,
 * user and current collaborator.
 */
using System.Windows;
using System.Windows.Controls;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.ViewModels;
using Cyritor.Shared;
using Cyritor.Shared.Interfaces.Services;

namespace Cyritor.Views
{
    /// <summary>
    /// IssueDetailScene.xaml 的交互逻辑
    /// </summary>
    public partial class IssueDetailScene : Page
    {
        public IssueDetailScene(IssuePageViewModel parent, IApiService apiService, IAppMain appMain, Issue issue, UserDto user, CollaboratorDto currentCollaborator)
        {
            this.InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new IssueDetailViewModel(parent, apiService, appMain, issue, user, currentCollaborator);
        }
    }
}
