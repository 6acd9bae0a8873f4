/*
 * The project's issues, newest edit first, under the page's filter and keyword; the next page
 * is loaded when the list is scrolled down at its bottom.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Helper;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Classes;

namespace Cyritor.ViewModels
{
    /// <summary>
    /// A row of the issue list with what its cells show.
    /// </summary>
    public class IssueListItem
    {
        public Issue Issue { get; set; }
        public string Status { get; set; }
        public List<CollaboratorDto> Assignees { get; set; }
    }

    public class IssueListViewModel : BaseViewModel
    {
        private const int PAGESIZE = 30;

        private readonly IssuePageViewModel m_parent;
        private bool m_isLoading;
        /// <summary>
        /// Set when a page came back shorter than PAGESIZE: there is nothing more to load.
        /// </summary>
        private bool m_isComplete;

        public ObservableCollection<IssueListItem> Issues { get; } = new ObservableCollection<IssueListItem>();

        public string Keyword
        {
            get => m_parent.Keyword;
            set => m_parent.Keyword = value;
        }

        public ICommand SearchCommand { get; }
        public ICommand OpenIssueCommand { get; }
        public ICommand CreateCommand { get; }
        public ICommand FilterCommand { get; }
        public ICommand ReportCommand { get; }

        public IssueListViewModel(IssuePageViewModel parent, IAppMain appMain) : base(appMain)
        {
            m_parent = parent;
            // A search shows a new list under the current keyword.
            SearchCommand = new RelayCommand<object>(o => m_parent.ShowIssueList());
            OpenIssueCommand = new RelayCommand<IssueListItem>(OpenIssue);
            CreateCommand = new RelayCommand<object>(o => m_parent.ShowIssueEdit(new Issue()));
            FilterCommand = new RelayCommand<object>(o => m_parent.ShowIssueFilter());
            ReportCommand = new RelayCommand<object>(o => m_parent.OpenReport(true));

            // Not awaited; rows are added when the first page arrives.
            LoadNextPageAsync();
        }

        public void ListenScrollEvent(bool down, ScrollViewer scrollViewer)
        {
            var position = scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight ? ScrollPosition.Bottom : ScrollPosition.None;
            if (down && position == ScrollPosition.Bottom)
            {
                LoadNextPageAsync();
            }
        }

        private void OpenIssue(IssueListItem item)
        {
            if (item != null)
            {
                m_parent.ShowIssueDetail(item.Issue);
            }
        }

        private async Task LoadNextPageAsync()
        {
            if (m_isLoading || m_isComplete)
                return;

            m_isLoading = true;
            try
            {
                var endpoint = ODataHelper.GetEndpointForIssue(m_parent.Filter, m_parent.Keyword, PAGESIZE, Issues.Count);
                var issues = await m_parent.IssueController.GetIssuesAsync(endpoint);
                m_isComplete = issues.Count < PAGESIZE;
                foreach (var issue in issues)
                {
                    Issues.Add(new IssueListItem
                    {
                        Issue = issue,
                        Status = m_parent.Statuses.FirstOrDefault(s => s.Id == issue.IssueStatus)?.Name,
                        Assignees = m_parent.Collaborators.Where(c => issue.AssignedCollaboratorIds.Contains(c.Id)).ToList()
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                m_appMain.EvsazoMessage(CyritorViewModel.LanguageResource["Error"] as string, CyritorViewModel.LanguageResource["IssueLoadFailed"] as string);
            }
            m_isLoading = false;
        }
    }
}
