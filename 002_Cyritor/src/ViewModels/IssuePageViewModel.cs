/*
 * The issues tab of the project screen: shows one issue scene at a time (list, detail, edit,
 * filter), holds the current filter and keyword, the project's descriptor lists, and the clash
 * report window it opens.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using Cyritor.Controller;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.Filters;
using Cyritor.Views;

namespace Cyritor.ViewModels
{
    public class IssuePageViewModel : BaseViewModel
    {
        /// <summary>
        /// The scene currently shown; only one exists at a time.
        /// </summary>
        private Page m_currentScene;
        private ReportWindow m_reportWindow;
        /// <summary>
        /// View model of the edit scene while it is shown, otherwise null.
        /// </summary>
        private IssueEditViewModel m_editViewModel;

        public IAppMain AppMain => CyritorViewModel.AppMain;
        public IssueController IssueController { get; }
        public SyncService SyncService { get; }
        public ProjectDto Project { get; }

        /// <summary>
        /// The lists start empty rather than null, so name lookups made before loading finishes
        /// find nothing instead of failing.
        /// </summary>
        public IReadOnlyList<LabelDto> Statuses { get; private set; } = new List<LabelDto>();
        public IReadOnlyList<LabelDto> Types { get; private set; } = new List<LabelDto>();
        public IReadOnlyList<LabelDto> Priorities { get; private set; } = new List<LabelDto>();
        public IReadOnlyList<LabelDto> Tags { get; private set; } = new List<LabelDto>();
        public IReadOnlyList<LabelDto> Disciplines { get; private set; } = new List<LabelDto>();
        public IReadOnlyList<LabelDto> Buildings { get; private set; } = new List<LabelDto>();
        public IReadOnlyList<LabelDto> Floors { get; private set; } = new List<LabelDto>();
        public IReadOnlyList<CollaboratorDto> Collaborators { get; private set; } = new List<CollaboratorDto>();

        /// <summary>
        /// The filter scene edits this object in place, and the list scene reads and writes Keyword
        /// through the page.
        /// </summary>
        public IssueFilterSettingsDto Filter { get; set; } = new IssueFilterSettingsDto();
        public string Keyword { get; set; }

        public Page CurrentScene
        {
            get => m_currentScene;
            private set
            {
                m_currentScene = value;
                OnPropertyChanged(nameof(CurrentScene));
            }
        }

        public IssuePageViewModel(CyritorViewModel parent)
        {
            SyncService = parent.SyncService;
            IssueController = SyncService.IssueController;
            // The project is the sync service's current project, and every descriptor list request
            // below uses its id.
            Project = SyncService.CurrentProject;

            // Not awaited; the list scene appears once the lists have arrived.
            LoadListsAsync();
        }

        public void ShowIssueList()
        {
            // Each Show method builds a new scene, so a scene's state is not kept once another
            // scene is shown.
            SetScene(new IssueListScene(this, AppMain));
        }

        public void ShowIssueDetail(Issue issue)
        {
            SetScene(new IssueDetailScene(this, IssueController.ApiService, AppMain, issue, SyncService.CurrentUser, SyncService.CurrentCollaborator));
        }

        public void ShowIssueEdit(Issue issue)
        {
            SetScene(new IssueEditScene(issue, AppMain, this));
        }

        public void ShowIssueFilter()
        {
            // The filter scene gets the page's own filter object, and the host's source is its
            // only source choice.
            SetScene(new IssueFilterScene(Filter, null, this, new[] { AppMain.Source }));
        }

        /// <summary>
        /// Opens the clash report, for a new issue or for the issue being edited.
        /// </summary>
        public void OpenReport(bool isNew)
        {
            // Only one report window is open at a time: an earlier one is closed first.
            CloseAll();
            m_reportWindow = new ReportWindow(this, isNew, AppMain.GetTestNames());
            m_reportWindow.Show();
        }

        public void CloseAll()
        {
            // Only a loaded window is closed; the reference is dropped either way.
            if (m_reportWindow != null && m_reportWindow.IsLoaded)
            {
                m_reportWindow.Close();
            }
            m_reportWindow = null;
        }

        public List<ClashResultItem> GetClashResults(Guid testGuid)
        {
            return AppMain.GetClashResults(testGuid);
        }

        public List<ClashViewpoint> GetViewpointsFromClash(Guid testGuid, IEnumerable<Guid> resultGuids)
        {
            // Clash viewpoints need the host's "hide other" option; the host tells the user when it is off.
            if (!AppMain.IsSettedHideOther())
                return null;

            // Returns null when the host's hide-other option is off, so callers must check for
            // null.
            return AppMain.GetViewpointsFromClash(testGuid, resultGuids);
        }

        public void AddClashViewpoints(List<Viewpoint> viewpoints, string testName, HashSet<Component> components)
        {
            // With no edit scene shown, a new issue titled after the clash test is opened.
            // ShowIssueEdit goes through SetScene, which sets m_editViewModel from the new scene's
            // data context before the clash data is added.
            if (m_editViewModel == null)
            {
                ShowIssueEdit(new Issue { Title = testName });
            }
            // Clash viewpoints and components go to whichever issue is being edited, new or
            // existing.
            m_editViewModel.AddViewpoints(viewpoints, components);
        }

        public void AddToClash(Issue issue)
        {
            ShowIssueDetail(issue);
        }

        private void SetScene(Page scene)
        {
            // Any scene whose data context is not an edit view model clears the reference, so it
            // is non-null only while editing.
            m_editViewModel = scene.DataContext as IssueEditViewModel;
            // The host passes its selection only to the edit scene.
            if (m_editViewModel == null)
            {
                // The edit view model registers itself with the host when it is built, before
                // SetScene runs, so only non-edit scenes clear the registration here.
                AppMain.SetEditViewModel(null);
            }
            CurrentScene = scene;
        }

        private async Task LoadListsAsync()
        {
            try
            {
                // The lists load one after another. If a request fails, that list and every list
                // after it keep their earlier values, empty at first, and the error is logged and
                // passed to EvsazoMessage.
                Statuses = await IssueController.GetLabelDtoByProjectIdAsync(LabelType.IssueStatus, Project.Id);
                Types = await IssueController.GetLabelDtoByProjectIdAsync(LabelType.IssueType, Project.Id);
                Priorities = await IssueController.GetLabelDtoByProjectIdAsync(LabelType.IssuePriority, Project.Id);
                Tags = await IssueController.GetLabelDtoByProjectIdAsync(LabelType.Tag, Project.Id);
                Disciplines = await IssueController.GetLabelDtoByProjectIdAsync(LabelType.Discipline, Project.Id);
                Buildings = await IssueController.GetLabelDtoByProjectIdAsync(LabelType.Building, Project.Id);
                Floors = await IssueController.GetLabelDtoByProjectIdAsync(LabelType.Floor, Project.Id);
                Collaborators = await IssueController.GetCollaboratorsAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                AppMain.EvsazoMessage(CyritorViewModel.LanguageResource["Error"] as string, CyritorViewModel.LanguageResource["IssueLoadFailed"] as string);
            }
            // Runs after success and after failure, so the page gets its list scene either way.
            ShowIssueList();
        }
    }
}
