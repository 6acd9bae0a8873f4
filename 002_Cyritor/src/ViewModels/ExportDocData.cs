/*
 * Holds the export settings for one Revit document (target file name, upload folder, label
 * choices) and runs the server check and upload for it. At construction it copies the folder tree,
 * preselects the top-level folder named "Shared", and loads the names of documents already in that
 * folder. The names are loaded again whenever SelectedFolder changes. A folder update from the
 * sync service rebuilds the tree from the server. UploadCheckAsync asks the server whether the
 * name fits the selected folder. ExportDocAsync finds the exported IFC file on disk, renames it to
 * FileName, uploads it, may patch import labels, and reports the new document to the parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Controller;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.DocumentVersion;
using Cyritor.Shared.Folder;
using Cyritor.Shared.PersistDto;
using Cyritor.Services;

namespace Cyritor.ViewModels
{
    /// <summary>
    /// 导出模型/文件的设定信息
    /// </summary>
    public class ExportDocData : BaseViewModel
    {
        public ExportDocData(RevitDocInfo rvt, List<FolderData> folderDatas, SyncService syncService, ExportModelViewModel parent)
        {
            m_controller = syncService.IssueController;
            m_project = syncService.CurrentProject;

            this.m_linkedName = rvt.Name;
            // m_parent must be set before FileName is assigned below, because the FileName setter
            // calls back into the parent.
            m_parent = parent;

            FolderDatas = new ObservableCollection<FolderData>(folderDatas);
            // Only the top-level list is searched. If no folder is named "Shared" the result is
            // null, and the setter then leaves FileNames empty. SingleOrDefault throws if two
            // top-level folders share that name.
            SelectedFolder = FolderDatas.SingleOrDefault(f => f.Name == "Shared");

            FileName = rvt.Name;
            IsProject = rvt.IsProject;

            SelectCommand = new RelayCommand<FolderData>(OnSelectData);

            // Each folder update replaces FolderDatas with a tree freshly fetched from the server.
            syncService.FolderUpdated += OnFolderUpdated; // 更新 Folder
        }

        #region 属性和交互逻辑

        /// <summary>
        /// 获取上传检查后的结果
        /// </summary>
        public DocumentUploadPrecheckResultDto PrecheckResult { get; private set; }

        /// <summary>
        /// 判断是否是Project文档
        /// </summary>
        public bool IsProject { get; }

        /// <summary>
        /// 导出的文件名称
        /// </summary>
        public string FileName
        {
            get => m_fileName;
            set
            {
                m_fileName = value;
                // Any edit to the name invalidates the parent's earlier name check, so that check
                // has to run again.
                m_parent.ResetNameCheckResult();
                OnPropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// 判断是否自动导入
        /// </summary>
        public bool IsAutoImported
        {
            get => m_isAutoImported;
            set
            {
                m_isAutoImported = value;
                OnPropertyChanged(nameof(IsAutoImported));
            }
        }

        /// <summary>
        /// 专业
        /// </summary>
        public LabelDto Discipline
        {
            get => m_discipline;
            set
            {
                m_discipline = value;
                OnPropertyChanged(nameof(Discipline));
            }
        }

        /// <summary>
        /// 楼栋
        /// </summary>
        public LabelDto Building
        {
            get => m_building;
            set
            {
                m_building = value;
                OnPropertyChanged(nameof(Building));
            }
        }

        /// <summary>
        /// 楼层
        /// </summary>
        public LabelDto Floor
        {
            get => m_floor;
            set
            {
                m_floor = value;
                OnPropertyChanged(nameof(Floor));
            }
        }

        public ObservableCollection<FolderData> FolderDatas
        {
            get => m_folderDatas;
            private set
            {
                m_folderDatas = value;
                OnPropertyChanged(nameof(FolderDatas));
            }
        }

        public FolderData SelectedFolder
        {
            get => m_selectedFolder;
            set
            {
                m_selectedFolder = value;
                // The method is async void, so SelectedFolder is announced at once and FileNames
                // arrives later, when the request completes.
                GetFileNamesInFolder();
                OnPropertyChanged(nameof(SelectedFolder));
            }
        }

        public ObservableCollection<string> FileNames
        {
            get => m_fileNames;
            private set
            {
                m_fileNames = value;
                OnPropertyChanged(nameof(FileNames));
            }
        }

        public ICommand SelectCommand { get; }
        private void OnSelectData(FolderData data)
        {
            SelectedFolder = data;
        }
        private async void GetFileNamesInFolder()
        {
            if (SelectedFolder != null)
            {
                try
                {
                    // Lists the document versions whose folderId equals the selected folder's Id.
                    var documentDtos = await m_controller.GetDtoByEndpointAsync<IEnumerable<DocumentVersionDto>>($"documentVersion?filter=folderId eq '{SelectedFolder.Id}'");
                    // Extensions are stripped and duplicates removed. For example, "A.ifc" and
                    // "A.ifczip" both become the single entry "A".
                    var fileNames = documentDtos.Select(d => Path.GetFileNameWithoutExtension(d.Name)).ToHashSet();
                    FileNames = new ObservableCollection<string>(fileNames); // 更新
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    // On failure, and when no folder is selected, the list is replaced with an
                    // empty one so names from a previous folder do not linger.
                    FileNames = new ObservableCollection<string>();
                }

            }
            else
            {
                FileNames = new ObservableCollection<string>();
            }
        }

        /// <summary>
        /// 更新 ExportDocData 的 FolderDatas
        /// </summary>
        private async void OnFolderUpdated(object sender, EventArgs e)
        {
            var folderDatas = new List<FolderData>();
            try
            {
                // Asks for the top-level folders with their descendants included, so one call
                // returns the whole tree.
                var endPoint = $"folder?includeDescendants=true&$filter=isTopLevel eq true";
                // ConfigureAwait(false) lets the rest of this method, including the FolderDatas
                // assignment, run off the UI thread.
                var topFolders = await m_controller.GetDtoByEndpointAsync<IReadOnlyList<FolderDto>>(endPoint).ConfigureAwait(false);
                foreach (var folder in topFolders)
                {
                    folderDatas.Add(GenerateFolderDatas(folder));
                }

                // SelectedFolder is not changed here, so it may still refer to a FolderData from
                // the replaced tree.
                FolderDatas = new ObservableCollection<FolderData>(folderDatas); // Update the FolderDatas only at the root level
            }
            catch (Exception ex)
            {
                // On failure the previous folder tree is kept.
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// 生成 Folder 信息
        /// </summary>
        private FolderData GenerateFolderDatas(FolderDto folder)
        {
            // Recursive copy of the server tree. Children is assigned only when a folder has child
            // folders, so leaf folders keep whatever default FolderData gives it.
            var folderData = new FolderData
            {
                Id = folder.Id,
                Name = folder.Name,
            };

            if (folder.ChildFolders != null && folder.ChildFolders.Any())
            {
                folderData.Children = new List<FolderData>();

                foreach (var child in folder.ChildFolders)
                {
                    folderData.Children.Add(GenerateFolderDatas(child));
                }
            }

            return folderData;
        }
        #endregion

        /// <summary>
        /// 模型上传检查
        /// </summary>
        public async Task UploadCheckAsync()
        {
            // Requires SelectedFolder to be set. The server checks a single name, FileName with
            // ".ifc" appended, for example "Tower" becomes "Tower.ifc".
            var endPoint = $"document/check?folderId={SelectedFolder.Id}";
            PrecheckResult = await m_controller.PostByEndpointAsync<DocumentUploadPrecheckResultDto, IEnumerable<string>>(endPoint, new[] { FileName + ".ifc" }).ConfigureAwait(false);
        }

        /// <summary>
        /// 导出模型并上传
        /// </summary>
        public async Task ExportDocAsync(string folder)
        {
            // Project documents are searched by the possibly edited FileName, linked documents by
            // the name they had at construction.
            var exportedFileName = IsProject ? FileName : this.m_linkedName;
            // Searches only the top level of folder. The extension test ignores case and accepts
            // .ifc, .ifcxml and .ifczip. The name test is a substring match on the full path, so
            // "Wall" also matches "Wall_B.ifc", and the first match is taken.
            var oldFile = Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly)
                                    .Where(s => s.ToLower().EndsWith(".ifc") || s.ToLower().EndsWith(".ifcxml") || s.ToLower().EndsWith(".ifczip"))
                                    .Where(path => path.Contains(exportedFileName))
                                    .FirstOrDefault();

            // If no exported file is found, the method returns without uploading or reporting
            // anything.
            if (string.IsNullOrEmpty(oldFile)) return;

            // 重新命名文件
            var newFile = Path.Combine(folder, FileName + Path.GetExtension(oldFile));
            if (oldFile != newFile)
                File.Move(oldFile, newFile);

            var (statusCode, list) = await m_controller.UploadDocumentAsync(newFile, m_project.Id, SelectedFolder.Id).ConfigureAwait(false);
            // Any status other than Ok ends the method silently, with no labels patched and no
            // history entry.
            if (statusCode == NetError.Ok)
            {
                var document = list.FirstOrDefault();
                // A successful upload must return at least one document; the first one is used.
                if (document is null)
                    throw new ArgumentNullException();

                // With auto-import on, Discipline, Building and Floor must all be chosen, since
                // their Id is read here.
                if (IsAutoImported)
                {
                    var dto = new PersistDocumentVersionDto()
                    {
                        Id = document.Id,
                        Discipline = Discipline.Id,
                        Building = Building.Id,
                        Floor = Floor.Id
                    };
                    await m_controller.PatchByEndpoint<DocumentVersionDto, PersistDocumentVersionDto>("documentVersion/import", dto).ConfigureAwait(false);
                }

                // The history entry is recorded whether or not the import patch ran.
                m_parent.SetNewExportHistory(document);
            }
        }

        /// <summary>
        /// 重置文件名（避免命名的更新的弹窗）
        /// </summary>
        internal void ResetFileName() => FileName = m_linkedName;

        private readonly IssueController m_controller;
        private readonly ProjectDto m_project;

        private readonly string m_linkedName;
        private readonly ExportModelViewModel m_parent;

        private string m_fileName;
        private bool m_isAutoImported;

        private LabelDto m_discipline;
        private LabelDto m_building;
        private LabelDto m_floor;

        private ObservableCollection<FolderData> m_folderDatas;
        private FolderData m_selectedFolder;
        private ObservableCollection<string> m_fileNames;
    }
}
