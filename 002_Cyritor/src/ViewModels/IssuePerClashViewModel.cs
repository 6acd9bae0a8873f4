/*
 * Turns the clashes picked in the report into one issue each: the title is the clash name, the
 * viewpoints and components are the clash's own. The settings chosen here apply to all of them;
 * CreateCommand then hands the issues to DefineIssueSettingWindow, which uploads them and closes
 * everything through CloseAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Descriptors;
using Cyritor.Views;

namespace Cyritor.ViewModels
{
    public class IssuePerClashViewModel : BaseViewModel
    {
        private readonly ReportViewModel m_parent;
        private DefineIssueSettingWindow m_settingWnd;

        /// <summary>
        /// Offers the lists of statuses, types, priorities and collaborators.
        /// </summary>
        public IssuePageViewModel PageModel { get; }
        public List<Issue> Issues { get; }
        public LabelDto SelectedStatus { get; set; }
        public LabelDto SelectedType { get; set; }
        public LabelDto SelectedPriority { get; set; }
        public CollaboratorDto SelectedAssignee { get; set; }
        public string Description { get; set; }
        public DateTime? StartingDate { get; set; }
        public DateTime? DueDate { get; set; }
        public ICommand CreateCommand { get; }

        public IssuePerClashViewModel(IssuePageViewModel pageModel, List<ClashViewpoint> viewpoints, ReportViewModel parent)
        {
            PageModel = pageModel;
            m_parent = parent;
            Issues = viewpoints.Select(c => new Issue
            {
                Title = c.ClashName,
                Source = pageModel.AppMain.Source,
                Viewpoints = c.Viewpoints,
                Components = c.Components
            }).ToList();
            CreateCommand = new RelayCommand<object>(CreateIssues);
        }

        /// <summary>
        /// Closes the upload dialog, this window and the report.
        /// </summary>
        public void CloseAll()
        {
            m_settingWnd?.Close();
            // ReportViewModel.CloseAll closes this window and then the page's report window.
            m_parent.CloseAll();
        }

        private void CreateIssues(object obj)
        {
            foreach (var issue in Issues)
            {
                issue.Description = Description;
                issue.IssueStatus = SelectedStatus?.Id;
                issue.IssueType = SelectedType?.Id;
                issue.IssuePriority = SelectedPriority?.Id;
                issue.StartingDate = StartingDate;
                issue.DueDate = DueDate;
                issue.AssignedCollaboratorIds = SelectedAssignee == null ? new List<string>() : new List<string> { SelectedAssignee.Id };
            }

            m_settingWnd = new DefineIssueSettingWindow(Issues, PageModel.IssueController, this);
            m_settingWnd.ShowDialog();
        }
    }
}
