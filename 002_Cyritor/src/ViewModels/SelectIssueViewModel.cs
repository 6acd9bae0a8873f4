/*
 * Lets the user pick one of the project's issues, e.g. to add clashes to it. The column headers
 * of the window edit Filter directly (dates and single ids) or through the Selected* properties
 * and the status check boxes (id lists); FilterIssues reloads from the first page, and scrolling
 * down at the bottom of the list loads the next page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Cyritor.Helper;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.Filters;

namespace Cyritor.ViewModels
{
    public class SelectIssueViewModel : BaseViewModel
    {
        private const int PageSize = 50;

        /// <summary>
        /// Number of the newest load; an older load that ends later is dropped.
        /// </summary>
        private int m_loadCount;
        private bool m_isLoading;

        /// <summary>
        /// Offers the lists the filters choose from.
        /// </summary>
        public IssuePageViewModel PageModel { get; }
        public IssueFilterSettingsDto Filter { get; } = new IssueFilterSettingsDto();
        public List<string> Sources { get; }
        public List<CheckItem> StatusItems { get; }
        public LabelDto SelectedDiscipline { get; set; }
        public LabelDto SelectedBuilding { get; set; }
        public LabelDto SelectedFloor { get; set; }
        public LabelDto SelectedTag { get; set; }
        public CollaboratorDto SelectedAssignee { get; set; }
        public ObservableCollection<IssueRow> Issues { get; } = new ObservableCollection<IssueRow>();
        public Issue SelectedIssue { get; set; }

        public SelectIssueViewModel(IssuePageViewModel parent)
        {
            PageModel = parent;
            Sources = new List<string> { parent.AppMain.Source };
            StatusItems = CheckItem.Create(parent.Statuses, null);
            LoadIssues();
        }

        public void SetStatusValue()
        {
            Filter.StatusIds = CheckItem.CheckedIds(StatusItems);
            FilterIssues();
        }

        public void FilterIssues()
        {
            Filter.DisciplineMetaDataIds = Ids(SelectedDiscipline);
            Filter.BuildingMetaDataIds = Ids(SelectedBuilding);
            Filter.FloorMetaDataIds = Ids(SelectedFloor);
            Filter.TagIds = Ids(SelectedTag);
            Filter.AssignedCollaboratorIds = SelectedAssignee == null ? null : new List<string> { SelectedAssignee.Id };

            Issues.Clear();
            LoadIssues();
        }

        public void ListenScrollEvent(bool down, ScrollViewer scrollViewer)
        {
            var position = scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight ? ScrollPosition.Bottom : ScrollPosition.None;
            if (down && position == ScrollPosition.Bottom && !m_isLoading)
                LoadIssues();
        }

        private async void LoadIssues()
        {
            var load = ++m_loadCount;
            m_isLoading = true;
            try
            {
                var endpoint = ODataHelper.GetEndpointForIssue(Filter, null, PageSize, Issues.Count);
                var issues = await PageModel.IssueController.GetIssuesAsync(endpoint);
                if (load != m_loadCount)
                    return;

                foreach (var issue in issues)
                    Issues.Add(new IssueRow(issue, PageModel));
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                if (load == m_loadCount)
                    m_isLoading = false;
            }
        }

        private static List<string> Ids(LabelDto label)
        {
            return label == null ? null : new List<string> { label.Id };
        }

        /// <summary>
        /// An issue with the names of its ids, as the list shows it.
        /// </summary>
        public class IssueRow
        {
            public Issue Issue { get; }
            public string Status { get; }
            public string Labels { get; }
            public string AssignedTo { get; }
            public string TypeAndPriority { get; }

            public IssueRow(Issue issue, IssuePageViewModel page)
            {
                Issue = issue;
                Status = IssueDetailViewModel.Names(page.Statuses, new[] { issue.IssueStatus });
                Labels = IssueDetailViewModel.Names(page.Disciplines.Concat(page.Buildings).Concat(page.Floors).Concat(page.Tags),
                    issue.Disciplines.Concat(issue.Buildings).Concat(issue.Floors).Concat(issue.Tags));
                AssignedTo = IssueDetailViewModel.CollaboratorNames(page.Collaborators, issue.AssignedCollaboratorIds);
                TypeAndPriority = IssueDetailViewModel.Names(page.Types.Concat(page.Priorities), new[] { issue.IssueType, issue.IssuePriority });
            }
        }
    }
}
