/*
 * One issue read-only: its fields with the descriptor ids turned into names, its viewpoints (shown
 * in the host one at a time) and its components (highlighted in the host).
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.Interfaces.Services;

namespace Cyritor.ViewModels
{
    public class IssueDetailViewModel : BaseViewModel
    {
        private readonly IssuePageViewModel m_parent;

        public Issue Issue { get; }
        public string Status { get; }
        public string Type { get; }
        public string Priority { get; }
        public string Assignees { get; }
        public string Tags { get; }
        public string Disciplines { get; }
        public string Buildings { get; }
        public string Floors { get; }
        public string CreateAuthor { get; }
        public string EditAuthor { get; }

        public ICommand ShowViewpointCommand { get; }
        public ICommand HighlightCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand BackCommand { get; }

        public IssueDetailViewModel(IssuePageViewModel parent, IApiService apiService, IAppMain appMain, Issue issue, UserDto user, CollaboratorDto currentCollaborator) : base(appMain)
        {
            m_parent = parent;
            Issue = issue;
            // Single ids are wrapped in arrays so the same helper handles both single and multiple
            // ids. All names are computed once here and do not follow later changes to the page's
            // lists; lists that are still empty give empty text.
            Status = Names(parent.Statuses, new[] { issue.IssueStatus });
            Type = Names(parent.Types, new[] { issue.IssueType });
            Priority = Names(parent.Priorities, new[] { issue.IssuePriority });
            Assignees = CollaboratorNames(parent.Collaborators, issue.AssignedCollaboratorIds);
            CreateAuthor = CollaboratorNames(parent.Collaborators, new[] { issue.CreateAuthorId });
            EditAuthor = CollaboratorNames(parent.Collaborators, new[] { issue.EditAuthorId });
            Tags = Names(parent.Tags, issue.Tags);
            Disciplines = Names(parent.Disciplines, issue.Disciplines);
            Buildings = Names(parent.Buildings, issue.Buildings);
            Floors = Names(parent.Floors, issue.Floors);

            // The command parameter is the clicked viewpoint, and the issue title is sent to the
            // host along with it.
            ShowViewpointCommand = new RelayCommand<Viewpoint>(v => m_appMain.ShowViewpoint(v, Issue.Title));
            // Sends the host one IfcGuid per component of the issue.
            HighlightCommand = new RelayCommand<object>(o => m_appMain.HighlightComponents(Issue.Components.Select(c => c.IfcGuid).ToList()));
            EditCommand = new RelayCommand<object>(o => m_parent.ShowIssueEdit(Issue));
            BackCommand = new RelayCommand<object>(o => m_parent.ShowIssueList());
        }

        internal static string Names(IEnumerable<LabelDto> labels, IEnumerable<string> ids)
        {
            // Names follow the label list's order, not the order of the ids, and ids without a
            // matching label are dropped: labels Open(1) and Closed(2) with ids [2, 1, 9] give
            // "Open, Closed".
            return string.Join(", ", labels.Where(l => ids.Contains(l.Id)).Select(l => l.Name));
        }

        internal static string CollaboratorNames(IEnumerable<CollaboratorDto> collaborators, IEnumerable<string> ids)
        {
            // Follows the same rule for collaborators, using their display names.
            return string.Join(", ", collaborators.Where(c => ids.Contains(c.Id)).Select(c => c.DisplayName));
        }
    }
}
