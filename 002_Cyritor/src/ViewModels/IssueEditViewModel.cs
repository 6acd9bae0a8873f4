/*
 * Creates or edits one issue. While it is shown the host passes its selection in as the issue's
 * components; viewpoints come from the host's current view or from clashes and are created on
 * the server when the issue is saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;

namespace Cyritor.ViewModels
{
    public class IssueEditViewModel : BaseViewModel
    {
        private readonly IssuePageViewModel m_parent;
        /// <summary>
        /// Viewpoints added here, created on the server when the issue is saved.
        /// </summary>
        private readonly List<Viewpoint> m_newViewpoints = new List<Viewpoint>();

        public Issue Issue { get; }
        public IReadOnlyList<LabelDto> Statuses => m_parent.Statuses;
        public IReadOnlyList<LabelDto> Types => m_parent.Types;
        public IReadOnlyList<LabelDto> Priorities => m_parent.Priorities;
        public List<CheckItem> Assignees { get; }
        public List<CheckItem> Tags { get; }
        public List<CheckItem> Disciplines { get; }
        public List<CheckItem> Buildings { get; }
        public List<CheckItem> Floors { get; }
        public ObservableCollection<Component> Components { get; }
        public ObservableCollection<Viewpoint> Viewpoints { get; }

        public ICommand AddViewpointCommand { get; }
        public ICommand AddComponentsCommand { get; }
        public ICommand ClashCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        public IssueEditViewModel(Issue issue, IAppMain appMain, IssuePageViewModel parent) : base(appMain)
        {
            m_parent = parent;
            Issue = issue;
            // Assignees are built from the page's collaborators directly, because CheckItem.Create
            // takes labels; a row is checked when the issue already lists that collaborator's id.
            Assignees = parent.Collaborators.Select(c => new CheckItem { Id = c.Id, Name = c.DisplayName, IsChecked = issue.AssignedCollaboratorIds.Contains(c.Id) }).ToList();
            Tags = CheckItem.Create(parent.Tags, issue.Tags);
            Disciplines = CheckItem.Create(parent.Disciplines, issue.Disciplines);
            Buildings = CheckItem.Create(parent.Buildings, issue.Buildings);
            Floors = CheckItem.Create(parent.Floors, issue.Floors);
            // These are new collections, so changes here do not reach the issue's lists until Save
            // writes the components back; viewpoints reach the server only through
            // m_newViewpoints.
            Components = new ObservableCollection<Component>(issue.Components);
            Viewpoints = new ObservableCollection<Viewpoint>(issue.Viewpoints);

            AddViewpointCommand = new RelayCommand<object>(AddViewpoint);
            // The host's components (Revit picks them, Navisworks gives its selection) are added
            // to the issue's.
            AddComponentsCommand = new RelayCommand<object>(o => AddViewpoints(new Viewpoint[0], m_appMain.GetComponents()));
            ClashCommand = new RelayCommand<object>(o => m_parent.OpenReport(false));
            SaveCommand = new RelayCommand<object>(Save);
            CancelCommand = new RelayCommand<object>(o => m_parent.ShowIssueList());

            // The host now passes its selection to SetComponents; the page unregisters this when
            // another scene is shown.
            m_appMain.SetEditViewModel(this);
        }

        /// <summary>
        /// Nothing else in this class copies check states into the issue, so the view must call
        /// these Set methods after the checks change.
        /// </summary>
        public void SetAssignedUsersValue()
        {
            Issue.AssignedCollaboratorIds = CheckItem.CheckedIds(Assignees);
        }

        public void SetTagInfosValue()
        {
            Issue.Tags = CheckItem.CheckedIds(Tags);
        }

        public void SetDiscipline()
        {
            Issue.Disciplines = CheckItem.CheckedIds(Disciplines);
        }

        public void SetBuilding()
        {
            Issue.Buildings = CheckItem.CheckedIds(Buildings);
        }

        public void SetFloor()
        {
            Issue.Floors = CheckItem.CheckedIds(Floors);
        }

        /// <summary>
        /// The host's selection (names already set by the host) becomes the issue's components.
        /// </summary>
        public void SetComponents(HashSet<Component> components)
        {
            // Replaces the list rather than merging, because the host's current selection is the
            // complete component list.
            Components.Clear();
            foreach (var component in components)
            {
                Components.Add(component);
            }
        }

        /// <summary>
        /// Adds viewpoints and components from clashes.
        /// </summary>
        public void AddViewpoints(IEnumerable<Viewpoint> viewpoints, IEnumerable<Component> components)
        {
            // Each viewpoint is both shown and queued for creation on save.
            foreach (var viewpoint in viewpoints)
            {
                Viewpoints.Add(viewpoint);
                m_newViewpoints.Add(viewpoint);
            }
            // Components already present are skipped, by the component type's own equality. The
            // check runs before the loop adds anything, so duplicates within the given set are not
            // filtered against each other.
            foreach (var component in components.Where(c => !Components.Contains(c)).ToList())
            {
                Components.Add(component);
            }
        }

        private void AddViewpoint(object obj)
        {
            // A null viewpoint from the host adds nothing.
            var viewpoint = m_appMain.GetViewpoint();
            if (viewpoint != null)
            {
                AddViewpoints(new[] { viewpoint }, new Component[0]);
            }
        }

        private async void Save(object obj)
        {
            // Components are written back first so that both create and update send the edited
            // list.
            Issue.Components = Components.ToList();
            try
            {
                var issue = Issue;
                // A null IssueId marks a new issue. It gets the host's source, and the server's
                // returned copy supplies the id that the viewpoints need.
                if (Issue.IssueId == null)
                {
                    Issue.Source = m_appMain.Source;
                    issue = await m_parent.IssueController.CreateIssueAsync(Issue);
                }
                else
                {
                    await m_parent.IssueController.UpdateIssueAsync(Issue);
                }
                // Viewpoints are created one at a time, and only after the issue exists, because
                // each one needs the issue's id and project id.
                foreach (var viewpoint in m_newViewpoints)
                {
                    await m_parent.IssueController.CreateViewpointAsync(viewpoint, issue.IssueId, issue.ProjectId);
                }
                // Reached only when every call succeeds. On failure the edit scene and its data
                // stay, and the error is logged and passed to the host's EvsazoMessage.
                m_parent.ShowIssueList();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                m_appMain.EvsazoMessage(CyritorViewModel.LanguageResource["Error"] as string, CyritorViewModel.LanguageResource["SaveFailed"] as string);
            }
        }
    }
}
