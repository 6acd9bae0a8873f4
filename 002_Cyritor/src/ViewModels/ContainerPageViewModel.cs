/*
 * Drives the project screen, which swaps its sub-page between a models view and an issues view; a
 * label and two underline indicators track which view is shown. Construction subscribes to the
 * sync service's model updates and starts loading the project's model revisions. Once that load
 * finishes, the models page is shown whether or not any revisions came back. Both sub-pages are
 * built on first use and then reused, so their state survives switching back and forth. The issues
 * view is refused until the main app reports that a model exists, and navigation to the project
 * list or login is handed to the parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Events;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.Folder;
using Cyritor.Views;

namespace Cyritor.ViewModels
{
    public class ContainerPageViewModel : INotifyPropertyChanged
    {
        private readonly CyritorViewModel            m_parent;
        private readonly SyncService                  m_syncService;
        private          string                       m_containerLabel;
        private          Visibility                   m_modelLine = Visibility.Hidden;
        private          Visibility                   m_issueLine = Visibility.Hidden;
        /// <summary>
        /// Cached sub-pages stay null until first opened and are then reused rather than rebuilt on
        /// every switch.
        /// </summary>
        private          Page                         m_modelPage;
        private          Page                         m_issuePage;
        private          Page                         m_subScene;
        private          bool                         m_isEnabled;
        private          Visibility                   m_loadingVisibility;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public    ProjectDto                    Project         { get; }
        public    List<ModelFilePreviewDto>     Models          { get; private set; } = new List<ModelFilePreviewDto>();
        public    ICommand                      ProjectCommand  { get; }
        public    ICommand                      LogoutCommand   { get; }
        public    ICommand                      ModelCommand    { get; }
        public    ICommand                      IssueCommand    { get; }
        public    SyncService                   SyncService     => m_syncService;
        public    IReadOnlyList<LabelDto>       DisciplineDtos  { get; private set; }
        public    IReadOnlyList<LabelDto>       BuildingDtos    { get; private set; }
        public    IReadOnlyList<LabelDto>       FloorDtos       { get; private set; }
        public    List<FolderData>              FolderDatas     { get; private set; } = new List<FolderData>();

        
        public Visibility ModelLine
        {
            get => m_modelLine;
            private set
            {
                m_modelLine = value;
                OnPropertyChanged(nameof(ModelLine));
            }
        }

        public Visibility IssueLine
        {
            get => m_issueLine;
            private set
            {
                m_issueLine = value;
                OnPropertyChanged(nameof(IssueLine));
            }
        }
        
        public string ContainerLabel
        {
            get => m_containerLabel;
            private set
            {
                m_containerLabel = value;
                OnPropertyChanged(nameof(ContainerLabel));
            }
        }
        
        public Page SubScene
        {
            get => m_subScene;
            private set
            {
                m_subScene = value;
                OnPropertyChanged(nameof(SubScene));
            }
        }
        
        public bool IsEnabled
        {
            get => m_isEnabled;
            // Every change to IsEnabled recomputes LoadingVisibility, so the loading indicator is
            // visible exactly while the page is disabled.
            set { m_isEnabled = value; SetLoadingVisibility(); OnPropertyChanged(nameof(IsEnabled)); }
        }
        
        public Visibility LoadingVisibility
        {
            get => m_loadingVisibility;
            private set { m_loadingVisibility = value; OnPropertyChanged(nameof(LoadingVisibility)); }
        }

        public ContainerPageViewModel(CyritorViewModel parent, ProjectDto project)
        {
            m_parent        = parent;
            m_syncService   = parent.SyncService as SyncService;
            Project         = project;
            ProjectCommand  = new RelayCommand<object>(GotoProjectPage);
            LogoutCommand   = new RelayCommand<object>(Logout);
            ModelCommand    = new RelayCommand<object>(OpenModelPage);
            IssueCommand    = new RelayCommand<object>(OpenIssuePage);
            // Going through the setter makes LoadingVisibility start as Collapsed; left alone it
            // would hold the enum default, Visible.
            IsEnabled       = true;

            // Subscribing before the load starts means updates raised during the load are already
            // appended to Models.
            m_syncService.ModelUpdated += OnModelUpdated;

            // Not awaited, so the constructor returns at once and the models page appears only
            // when the request completes.
            LoadModelFiles();
            LoadLabelsAndFolders();
        }
        
        public void OpenModelPage(object obj)
        {
            // The page is built once with this view model as its owner; later calls only re-show
            // it.
            if (m_modelPage == null)
            {
                m_modelPage = new ModelPage_NW(this, m_syncService, Project, CyritorViewModel.AppMain);
            }
            SetLine();
            SetContainerLabel();
            
            SubScene = m_modelPage;
        }
        
        public void OpenIssuePage(object obj)
        {
            // With no model in the app, a localized warning is shown and SubScene, the label and
            // the indicators stay as they were.
            if (!CyritorViewModel.AppMain.IsExistanceModel()){
                string header = CyritorViewModel.LanguageResource["Warning"] as string;
                string content = CyritorViewModel.LanguageResource["NoExistModel"] as string;
                CyritorViewModel.AppMain.EvsazoMessage(header, content);
                return;
            }
            
            if (m_issuePage == null)
            {
                m_issuePage = new IssuePage(m_parent);
            }
            SetLine(false);
            SetContainerLabel(false);

            SubScene = m_issuePage;
        }

        private void OnModelUpdated(object sender, UpdateModelEventArgs e)
        {
            // Null or empty updates are ignored; others are appended, so Models grows across
            // updates without raising a change notification.
            if (e.Models == null || !e.Models.Any())
            {
                return;
            }

            this.Models.AddRange(e.Models);
        }

        private void GotoProjectPage(object obj)
        {
            m_parent.GotoProjectPage();
        }
        
        private void Logout(object obj)
        {
            m_parent.GotoLoginPage();
        }

        private void SetLine(bool model = true)
        {
            // Keeps the two indicators mutually exclusive: true, the default, shows ModelLine and
            // hides IssueLine, and false does the reverse. Hidden rather than Collapsed keeps
            // their layout space.
            ModelLine = model ? Visibility.Visible : Visibility.Hidden;
            IssueLine = model ? Visibility.Hidden : Visibility.Visible;
        }

        private void SetContainerLabel(bool model = true)
        {
            ContainerLabel = model
                ? CyritorViewModel.LanguageResource["Models"] as string
                : CyritorViewModel.LanguageResource["Issues"] as string;
        }

        private async Task LoadModelFiles()
        {
            try
            {
                // Requests revisions from the "model" endpoint and keeps only each revision's
                // ChangedFile, so Models holds one entry per revision.
                var models = (await m_syncService.Controller.ApiService.GetListAsync<RevisionDto>("model"))
                    .Select(x => x.ChangedFile)
                    .ToList();

                // With no revisions, Models keeps its current contents (the initial empty list plus
                // any updates), and the models page still opens.
                if (models.Count == 0)
                {
                    OpenModelPage(null);
                    return;
                }

                // Entries appended by OnModelUpdated before this point are kept after the loaded
                // ones.
                Models = models.Concat(Models).ToList();
                OpenModelPage(null);
            }
            catch (Exception e)
            {
                // A failure of the request, while assigning or opening the page is logged, and
                // SubScene keeps its previous value.
                Log.Error(e.ToString());
            }
        }
        
        /// <summary>
        /// Loads the project's labels and its top folders with their children for the export view
        /// models; not awaited, like LoadModelFiles.
        /// </summary>
        private async Task LoadLabelsAndFolders()
        {
            try
            {
                var controller = m_syncService.Controller;
                DisciplineDtos = await controller.GetLabelDtoByProjectIdAsync(LabelType.Discipline, Project.Id);
                BuildingDtos = await controller.GetLabelDtoByProjectIdAsync(LabelType.Building, Project.Id);
                FloorDtos = await controller.GetLabelDtoByProjectIdAsync(LabelType.Floor, Project.Id);
                var folders = await controller.GetDtoByEndpointAsync<IReadOnlyList<FolderDto>>("folder?includeDescendants=true&$filter=isTopLevel eq true");
                FolderDatas = folders.Select(ToFolderData).ToList();
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }

        private static FolderData ToFolderData(FolderDto folder)
        {
            return new FolderData { Id = folder.Id, Name = folder.Name, Children = folder.ChildFolders?.Select(ToFolderData).ToList() };
        }

        private void SetLoadingVisibility()
        {
            LoadingVisibility = IsEnabled ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
