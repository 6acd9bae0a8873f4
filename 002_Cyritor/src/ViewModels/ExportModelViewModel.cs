/*
 * Drives an export panel that turns the Revit files of the current project into IFC exports. It
 * keeps a per-project export history in a text file, builds one ExportDocData per Revit file for
 * the selected IFC configuration, runs a naming precheck upload, and shows the export control only
 * when every precheck passes. Label lists must be loaded before a configuration is chosen, because
 * building the document list reads their first entries. History is read in the constructor and
 * written back by Dispose, which also removes the ViewActivated handler the constructor adds.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Controller;
using Cyritor.Models;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.DocumentVersion;
using Cyritor.Shared.Classes;

namespace Cyritor.ViewModels
{
    public class ExportModelViewModel : BaseViewModel
    {
        private readonly ContainerPageViewModel m_parent;
        private readonly SyncService m_syncService;
        private readonly IssueController m_controller;
        /// <summary>
        /// Source list for the history; Models is rebuilt as a new collection copied from it after
        /// each change, so entries must be added here, not to Models.
        /// </summary>
        private List<ExportHistory> m_histories;
        private ObservableCollection<ExportHistory> m_models;
        private bool m_onlyViewCheck;
        private bool m_presetCheck;
        private string m_filePath;
        /// <summary>
        /// Starts Collapsed so the export control stays hidden until an upload check succeeds.
        /// </summary>
        private Visibility m_isExportEnable = Visibility.Collapsed;
        private string m_firstName;
        private string m_middleName;
        private string m_lastName;
        private string m_revitProjectName;
        private ObservableCollection<IfcConfigInfo> m_configurations;
        private IfcConfigInfo m_configuration;
        private ObservableCollection<ExportDocData> m_exportDocs;
        private ObservableCollection<NamingCheckInfo> m_nameCheckInfos;
        public string ModelName { get; private set; }
        public ICommand ExportModelCommand { get; }
        public ICommand UploadCheckCommand { get; }
        public IReadOnlyList<LabelDto> Disciplines { get; private set; }
        public IReadOnlyList<LabelDto> Buildings { get; private set; }
        public IReadOnlyList<LabelDto> Floors { get; private set; }
        public ICommand OpenFileCommand { get; }
        public string DefinedFilePath { get; private set; }

        #region Binding Properties
        public ObservableCollection<ExportHistory> Models
        {
            get { return m_models; }
            private set
            {
                m_models = value;
                OnPropertyChanged("Models");
            }
        }
        public bool OnlyViewCheck
        {
            get { return m_onlyViewCheck; }
            set
            {
                m_onlyViewCheck = value;
                OnPropertyChanged("OnlyViewCheck");
            }
        }
        /// <summary>
        /// The setter also pushes the value to CyritorViewModel.SetEnableUserDefined, so the
        /// constructor's assignment writes the stored setting back unchanged.
        /// </summary>
        public bool PresetCheck
        {
            get { return m_presetCheck; }
            set
            {
                m_presetCheck = value;
                CyritorViewModel.SetEnableUserDefined(value);
                OnPropertyChanged("PresetCheck");
            }
        }
        public string FilePath
        {
            get { return m_filePath; }
            set
            {
                m_filePath = value;
                OnPropertyChanged("FilePath");
            }
        }
        public Visibility IsExportEnable
        {
            get { return m_isExportEnable; }
            private set
            {
                m_isExportEnable = value;
                OnPropertyChanged("IsExportEnable");
            }
        }
        public string FirstName
        {
            get { return m_firstName; }
            set
            {
                m_firstName = value;
                OnPropertyChanged("FirstName");
            }
        }
        public string MiddleName
        {
            get { return m_middleName; }
            set
            {
                m_middleName = value;
                OnPropertyChanged("MiddleName");
            }
        }
        public string LastName
        {
            get { return m_lastName; }
            set
            {
                m_lastName = value;
                OnPropertyChanged("LastName");
            }
        }
        public string RevitProjectName
        {
            get { return m_revitProjectName; }
            private set
            {
                m_revitProjectName = value;
                OnPropertyChanged("RevitProjectName");
            }
        }
        public ObservableCollection<IfcConfigInfo> Configurations
        {
            get { return m_configurations; }
            set
            {
                m_configurations = value;
                OnPropertyChanged("Configurations");
            }
        }
        /// <summary>
        /// Assigning a configuration rebuilds ExportDocs from scratch, so any discipline, building
        /// or floor chosen per document is lost when the configuration changes.
        /// </summary>
        public IfcConfigInfo Configuration
        {
            get { return m_configuration; }
            set
            {
                m_configuration = value;
                RetrieveExportDocs();
                OnPropertyChanged("Configuration");
            }
        }
        public ObservableCollection<ExportDocData> ExportDocs
        {
            get { return m_exportDocs; }
            private set
            {
                m_exportDocs = value;
                OnPropertyChanged("ExportDocs");
            }
        }
        public ObservableCollection<NamingCheckInfo> NameCheckInfos
        {
            get { return m_nameCheckInfos; }
            private set
            {
                m_nameCheckInfos = value;
                OnPropertyChanged("NameCheckInfos");
            }
        }
        #endregion

        /// <summary>
        /// Order matters here: GetLabelDtos must run before Configuration is assigned, since
        /// RetrieveExportDocs reads Disciplines[0], Buildings[0] and Floors[0]. SetRevitProjectName
        /// runs while ExportDocs is still null, so it only sets the name.
        /// </summary>
        public ExportModelViewModel(ContainerPageViewModel parent)
        {
            ExportModelCommand = new RelayCommand<object>(OnExportModel);
            UploadCheckCommand = new RelayCommand<object>(OnUploadCheckAsync);
            OpenFileCommand = new RelayCommand<object>(OnOpenFile);

            m_parent = parent;
            m_syncService = parent.SyncService;
            m_controller = parent.SyncService.IssueController;

            RetrieveHistory();

            // DefinedFilePath keeps the full path for the file dialog, while FilePath holds just
            // the file name for display.
            DefinedFilePath = CyritorViewModel.UserDefinedFilePath;
            PresetCheck = CyritorViewModel.EnableUserDefined;
            FilePath = Path.GetFileName(DefinedFilePath);

            GetLabelDtos();

            SetRevitProjectName();

            Configurations = new ObservableCollection<IfcConfigInfo>(CyritorViewModel.AppMain.GetIFCExportConfigurationInfos());
            Configuration = Configurations.FirstOrDefault();

            CyritorViewModel.AppMain.ViewActivated += OnViewActivated;
        }

        /// <summary>
        /// WriteHistory rewrites the whole history file from m_histories, including entries read at
        /// construction.
        /// </summary>
        public void Dispose()
        {
            WriteHistory();
            CyritorViewModel.AppMain.ViewActivated -= OnViewActivated;
        }

        /// <summary>
        /// Documents are exported one after another; an exception stops the remaining ones and is
        /// logged and shown. The parent is re-enabled in both cases, and the naming check is
        /// cleared, so another upload check is needed before the next export.
        /// </summary>
        public async void ExportIFCModel(string filePath)
        {
            m_parent.IsEnabled = false;
            try
            {
                foreach (var item in ExportDocs)
                {
                    await item.ExportDocAsync(filePath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                CyritorViewModel.AppMain.EvsazoMessage("CYRITOR", ex.Message);
            }
            m_parent.IsEnabled = true;

            ResetNameCheckResult();
        }

        private void OnViewActivated(object sender, EventArgs e)
        {
            SetRevitProjectName();
        }

        /// <summary>
        /// File names are reset only when the project name actually changes, so activating another
        /// view of the same project keeps the current names.
        /// </summary>
        private void SetRevitProjectName()
        {
            var projectName = CyritorViewModel.AppMain.GetProjectName();
            if (RevitProjectName != projectName)
            {
                RevitProjectName = projectName;
                if (ExportDocs != null)
                {
                    foreach (var doc in ExportDocs)
                    {
                        doc.ResetFileName();
                    }
                }
            }
        }

        /// <summary>
        /// The dialog opens at the stored path; cancelling leaves everything unchanged, and
        /// confirming persists the new path through SetUserDefinedFile.
        /// </summary>
        private void OnOpenFile(object obj)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "txt files(*.txt)|*.txt";
            dlg.RestoreDirectory = true;
            dlg.FileName = DefinedFilePath;
            if (dlg.ShowDialog() == true)
            {
                FilePath = Path.GetFileName(dlg.FileName);
                DefinedFilePath = dlg.FileName;
                CyritorViewModel.SetUserDefinedFile(DefinedFilePath);
            }
        }

        /// <summary>
        /// The permission check runs first; only when both export actions are allowed is this view
        /// model handed to AppMain.SaveIfcFile.
        /// </summary>
        private async void OnExportModel(object obj)
        {
            if (!await CanExportAsync())
            {
                var message = CyritorViewModel.LanguageResource["CantExportIfc"] as string;
                CyritorViewModel.AppMain.EvsazoMessage("CYRITOR", message);
                return;
            }

            CyritorViewModel.AppMain.SaveIfcFile(this);
        }

        /// <summary>
        /// Uploads each document for a precheck in order, then builds one NamingCheckInfo per
        /// document from its PrecheckResult and FileName.
        /// </summary>
        private async void OnUploadCheckAsync(object obj)
        {
            if (!await CanExportAsync())
            {
                var message = CyritorViewModel.LanguageResource["CantExportIfc"] as string;
                CyritorViewModel.AppMain.EvsazoMessage("CYRITOR", message);
                return;
            }

            try
            {
                foreach (var item in ExportDocs)
                {
                    await item.UploadCheckAsync();
                }

                var result = ExportDocs.Select(doc =>
                {
                    return new NamingCheckInfo(doc.PrecheckResult, doc.FileName);
                }).ToList();

                NameCheckInfos = new ObservableCollection<NamingCheckInfo>(result);

                // Export becomes visible only if no result has AllSuccess false; with an empty
                // ExportDocs there are no failures, so it is shown.
                var findFail = result.Where(r => r.AllSuccess == false);

                SetIsExportEnable(!findFail.Any());
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                // Any failure during the check hides export and clears earlier results, so stale
                // successes cannot enable it.
                ResetNameCheckResult();
                CyritorViewModel.AppMain.EvsazoMessage("CYRITOR", ex.Message);
            }
        }

        /// <summary>
        /// A null role definition counts as not allowed; otherwise both Edit_Access_ExportIFC and
        /// EPM5_Option_ExportIFC must be permitted.
        /// </summary>
        private async Task<bool> CanExportAsync()
        {
            var roleDefinitions = await GetRoleDefinitionDto();
            if (roleDefinitions is null)
                return false;

            return CyritorViewModel.IsActionAllowed(roleDefinitions, RoleAction.Edit_Access_ExportIFC) &&
                   CyritorViewModel.IsActionAllowed(roleDefinitions, RoleAction.EPM5_Option_ExportIFC);
        }

        /// <summary>
        /// Fetches the collaborator's role definitions from the "collaborator-permissions" endpoint
        /// through the parent's API service.
        /// </summary>
        private async Task<CollaboratorRoleDefinitionDto> GetRoleDefinitionDto()
        {
            return await m_parent.SyncService.IssueController.m_apiService.GetDtoByEndpointAsync<CollaboratorRoleDefinitionDto>("collaborator-permissions");
        }

        /// <summary>
        /// Records the uploaded document's name and version number with the current time, then
        /// refreshes Models so the list shows it.
        /// </summary>
        internal void SetNewExportHistory(DocumentVersionDto document)
        {
            m_histories.Add(new ExportHistory
            {
                Name = document.Name,
                Version = document.VersionNumber,
                ExportedDate = DateTime.Now.ToLocalTime()
            });
            Models = new ObservableCollection<ExportHistory>(m_histories);
        }

        private void SetIsExportEnable(bool visible)
        {
            IsExportEnable = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void GetLabelDtos()
        {
            Disciplines = m_parent.DisciplineDtos;
            Buildings = m_parent.BuildingDtos;
            Floors = m_parent.FloorDtos;
        }

        /// <summary>
        /// Hides the export control and empties the result list; called after an export and when a
        /// check fails.
        /// </summary>
        internal void ResetNameCheckResult()
        {
            SetIsExportEnable(false);
            NameCheckInfos = new ObservableCollection<NamingCheckInfo>();
        }

        /// <summary>
        /// Each line is read as name:version:ticks. Lines with fewer than three parts are skipped,
        /// an unparsable version becomes 0, and unparsable ticks fall back to the current time; for
        /// example "Tower:3:100" gives name Tower, version 3 and a date 100 ticks after
        /// DateTime.MinValue.
        /// </summary>
        private void RetrieveHistory()
        {
            m_histories = new List<ExportHistory>();

            var path = GetHistoryFile();
            if (File.Exists(path))
            {
                var line = string.Empty;
                using (var reader = new StreamReader(path))
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        var split = line.Split(':');
                        if (split.Length > 2)
                        {
                            var name = split[0];
                            if (!int.TryParse(split[1], out int version))
                            {
                                version = 0;
                            }
                            var lastModified = DateTime.Now;
                            if (long.TryParse(split[2], out long ticks))
                            {
                                lastModified = new DateTime(ticks);
                            }

                            m_histories.Add(new ExportHistory
                            {
                                Name = name,
                                Version = version,
                                ExportedDate = lastModified
                            });
                        }
                    }
                }
            }
            // Models is set even when no file exists, so the view always binds to a collection.
            Models = new ObservableCollection<ExportHistory>(m_histories);
        }

        /// <summary>
        /// StreamWriter with a path overwrites the file, writing the same colon format
        /// RetrieveHistory reads; storing raw ticks keeps the exact DateTime value.
        /// </summary>
        private void WriteHistory()
        {
            using (var writer = new StreamWriter(GetHistoryFile()))
            {
                foreach (var item in m_histories)
                {
                    writer.WriteLine($"{item.Name}:{item.Version}:{item.ExportedDate.Ticks}");
                }
            }
        }

        private string GetHistoryFile()
        {
            // The folder is created on demand so both reading and writing find it; each project
            // gets its own file named by its Id.
            var folder = Path.Combine(CyritorViewModel.AppMain.AppPath, "Export Model History");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, m_parent.Project.Id);
        }

        /// <summary>
        /// ExportLinkedFiles decides whether linked Revit files are included. Every new document
        /// starts with the first discipline, building and floor, so those lists must not be empty.
        /// </summary>
        private void RetrieveExportDocs()
        {
            var revitDocs = CyritorViewModel.AppMain.GetRevitFileInfosInProject(Configuration.ExportLinkedFiles);
            var files = revitDocs.Select(rvt =>
            {
                return new ExportDocData(rvt, m_parent.FolderDatas, m_syncService, this)
                {
                    Discipline = Disciplines[0],
                    Building = Buildings[0],
                    Floor = Floors[0]
                };
            });
            ExportDocs = new ObservableCollection<ExportDocData>(files);
        }
    }

    /// <summary>
    /// Holds a file name together with discipline, building and floor ids as plain strings.
    /// </summary>
    class FileData
    {
        public string Name { get; set; }
        public string DisciplineId { get; set; }
        public string BuildingId { get; set; }
        public string FloorId { get; set; }
    }
}
