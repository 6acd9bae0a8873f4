/*
 * Builds the screen that exports a plan from the host application and uploads it into a server
 * folder. The constructor loads this project's export history from a local file, fills the folder
 * tree and subscribes to the sync service's folder and document-version events. The user creates a
 * plan file in a chosen format and picks a folder, which loads the names already in it. An
 * optional precheck asks the server whether the name fits its naming schemes and splits the name
 * around the failing part. Export renames the plan file, uploads it, then waits for a matching
 * document-version event before adding a history entry that Dispose writes back to disk.
 */
using Cyritor.Class;
using Cyritor.Commands;
using Cyritor.Controller;
using Cyritor.Events;
using Cyritor.Models;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.DocumentVersion;
using Cyritor.Shared.Enums;
using Cyritor.Shared.Filters;
using Cyritor.Shared.Folder;
using Cyritor.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyritor.ViewModels
{
  public class ExportOtherViewModel : BaseViewModel
  {
    /// <summary>
    /// Both brushes are shared by every instance; CheckState switches the name and folder colours
    /// to the red notice brush when a required value is missing.
    /// </summary>
    private static SolidColorBrush s_normalBrush = new SolidColorBrush(Color.FromRgb(102, 102, 102));
    private static SolidColorBrush s_noticeBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
    private SolidColorBrush m_exportNameColor = s_normalBrush;
    private SolidColorBrush m_exportFolderColor = s_normalBrush;
    /// <summary>
    /// Stays collapsed until a precheck succeeds, and any edit of ExportFileName collapses it
    /// again.
    /// </summary>
    private Visibility m_isExportEnable = Visibility.Collapsed;

    private readonly ContainerPageViewModel m_parent;
    private readonly IssueController m_controller = null;
    private readonly SyncService m_syncService = null;
    /// <summary>
    /// True from a successful CreatePlan until the upload finishes or the plan is deleted, and
    /// ExportCommand refuses to run while it is false.
    /// </summary>
    private bool m_isCreated = false;
    private string m_exportFileName;
    private string m_exportFormat;
    /// <summary>
    /// Holds the path of the plan file returned by CreatePlan, which RenameExportFile later moves
    /// to the final export name.
    /// </summary>
    private string m_filePath = string.Empty;
    private FolderData m_selectedFolder;
    private ObservableCollection<string> m_fileNames;
    private ExportHistory m_selectdeFile;
    /// <summary>
    /// m_plans is the list that gets written to disk; Histories is rebuilt as a new collection from
    /// it each time it changes, so the view never holds the list itself.
    /// </summary>
    private ObservableCollection<ExportHistory> m_histories = new ObservableCollection<ExportHistory>();
    private List<ExportHistory> m_plans = new List<ExportHistory>();
    /// <summary>
    /// Id of the last uploaded version, set by AlertSucceedMessage and cleared once
    /// OnUpdateDocumentVersion has matched it, so each upload is recorded at most once.
    /// </summary>
    private string m_tempVersionId;
    private ObservableCollection<FolderData> m_folderDatas;
    private string m_checkResult;
    /// <summary>
    /// FirstName, MiddleName and LastName hold the export name split around a naming error, so the
    /// view can mark the failing segment.
    /// </summary>
    private string m_firstName;
    private string m_middleName;
    private string m_lastName;

    public ICommand CreateCommand { get; }
    public ICommand ExportCommand { get; }
    public ICommand SelectCommand { get; }
    public ICommand DeleteCommand { get; }
    public ICommand UploadCheckCommand { get; }

    public IReadOnlyList<string> Formats { get; }

    public ObservableCollection<FolderData> FolderDatas
    {
      get => m_folderDatas;
      private set
      {
        m_folderDatas = value;
        OnPropertyChanged(nameof(FolderDatas));
      }
    }

    public bool IsCreated
    {
      get => m_isCreated;
      private set
      {
        m_isCreated = value;
        OnPropertyChanged(nameof(IsCreated));
      }
    }

    public string ExportFileName
    {
      get { return m_exportFileName; }
      // Any change makes an earlier precheck stale, so the export button is hidden and the split
      // name and message are cleared.
      set
      {
        m_exportFileName = value;
        SetIsExportEnable(false);
        ClearCheckResult();
        OnPropertyChanged(nameof(ExportFileName));
      }
    }
    public string ExportFormat
    {
      get { return m_exportFormat; }
      set
      {
        m_exportFormat = value;
        OnPropertyChanged(nameof(ExportFormat));
      }
    }

    public FolderData SelectedFolder
    {
      get => m_selectedFolder;
      // Setting a folder starts an asynchronous load of its file names, and the setter returns
      // before that load finishes.
      set
      {
        m_selectedFolder = value;
        GetFileNamesInFolder();
        OnPropertyChanged(nameof(SelectedFolder));
      }
    }

    public SolidColorBrush ExportNameColor
    {
      get => m_exportNameColor;
      private set
      {
        m_exportNameColor = value;
        OnPropertyChanged(nameof(ExportNameColor));
      }
    }

    public SolidColorBrush ExportFolderColor
    {
      get => m_exportFolderColor;
      private set
      {
        m_exportFolderColor = value;
        OnPropertyChanged(nameof(ExportFolderColor));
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
    
    public ExportHistory SelectedFile
    {
      get => m_selectdeFile;
      // Choosing a history entry copies its name without extension into ExportFileName, which also
      // resets the precheck; null leaves the current name as it is.
      set
      {
        m_selectdeFile = value;
        if (value != null)
        {
          ExportFileName = Path.GetFileNameWithoutExtension(m_selectdeFile.Name);
        }
        OnPropertyChanged(nameof(SelectedFile));
      }
    }
    
    public ObservableCollection<ExportHistory> Histories
    {
      get => m_histories;
      private set
      {
        m_histories = value;
        OnPropertyChanged(nameof(Histories));
      }
    }

    public Visibility IsExportEnable
    {
      get => m_isExportEnable;
      private set
      {
        m_isExportEnable = value;
        OnPropertyChanged(nameof(IsExportEnable));
      }
    }

    public string CheckResult
    {
      get => m_checkResult;
      private set
      {
        m_checkResult = value;
        OnPropertyChanged(nameof(CheckResult));
      }
    }

    public string FirstName
    {
      get => m_firstName;
      set
      {
        m_firstName = value;
        OnPropertyChanged(nameof(FirstName));
      }
    }
    public string MiddleName
    {
      get => m_middleName;
      set
      {
        m_middleName = value;
        OnPropertyChanged(nameof(MiddleName));
      }
    }
    public string LastName
    {
      get => m_lastName;
      set
      {
        m_lastName = value;
        OnPropertyChanged(nameof(LastName));
      }
    }


    /// <summary>
    /// The parent must supply a sync service and a project, because the history file path is built
    /// from the project id while RetrieveHistory runs here.
    /// </summary>
    public ExportOtherViewModel(ContainerPageViewModel parent)
    {
      m_parent = parent;
      m_controller = parent.SyncService.IssueController;
      m_syncService = parent.SyncService;
      RetrieveHistory();
      CreateCommand = new RelayCommand<object>(OnCreateCommand);
      ExportCommand = new RelayCommand<object>(OnExportCommand);
      SelectCommand = new RelayCommand<FolderData>(OnSelectData);
      DeleteCommand = new RelayCommand<object>(OnDeleteCommand);
      UploadCheckCommand = new RelayCommand<object>(OnUploadCheckAsync);

      // ExportFormat has to stay one of these enum names, because OnCreateCommand converts it back
      // with Enum.Parse, which throws for any other text.
      Formats = Enum.GetNames(typeof(ExportFormat)).ToList();
      ExportFormat = Enum.GetName(typeof(ExportFormat), Class.ExportFormat.DWG);
      m_syncService.DocumentVersionUpdated += OnUpdateDocumentVersion;
      m_syncService.FolderUpdated += OnUpdateFolder;
      Initialize();
    }

    /// <summary>
    /// Saves the history, then detaches both handlers; otherwise the sync service's events keep a
    /// reference to this instance and would keep calling it.
    /// </summary>
    public void Dispose()
    {
      WriteHistory();
      m_syncService.DocumentVersionUpdated -= OnUpdateDocumentVersion;
      m_syncService.FolderUpdated -= OnUpdateFolder;
    }

    /// <summary>
    /// When the folder load fails, the error is only logged and FolderDatas can be left unset.
    /// </summary>
    private void Initialize()
    {
      try
      {
        GetFolderDatas(m_parent.FolderDatas);
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
    }

    /// <summary>
    /// Checks permission first, then sends one name built as name plus lowercase format, for
    /// example "A-101" with DWG becoming "A-101.dwg". Only the first precheck result is used, and
    /// when there is none the view is left unchanged.
    /// </summary>
    private async void OnUploadCheckAsync(object obj)
    {
      if(!await CanExportAsync())
      {
        string msg_permission = CyritorViewModel.LanguageResource["CantExportDocument"] as string;
        CyritorViewModel.AppMain.EvsazoMessage("CYRITOR", msg_permission);
        return;
      }

      try
      { 
        string url = $"document/check?folderId={SelectedFolder.Id}";
        var res = await m_syncService.IssueController.PostByEndpointAsync<DocumentUploadPrecheckResultDto, IEnumerable<string>>(url, new List<string>() { $"{ExportFileName}.{ExportFormat.ToLower()}" }).ConfigureAwait(false);
        var result = res.PrecheckResults.FirstOrDefault();
        if(result != null)
        {
          if(result.Success)
          {
            SetIsExportEnable(true);
            // Wraps the top-level success fields in a NamingSchemeResult so that SetCheckResult
            // handles success and failure the same way.
            SetCheckResult(new DocumentUploadPrecheckResultDto.NamingSchemeResult() { CleanFileName = result.FileName, PredictedVersion = result.PredictedVersion, NamingSchemeName = result.PredictedNamingScheme, Success = true });
          }
          else if(result.NamingSchemeResults.Any())
          {
            // Shows the first failing scheme; if every scheme succeeded this is null, and
            // SetCheckResult then shows the NoNamingScheme text.
            var namingScheme = result.NamingSchemeResults.FirstOrDefault(nsr => !nsr.Success);
            SetIsExportEnable(false);
            SetCheckResult(namingScheme);
          }
          else
          {
            SetIsExportEnable(false);
            SetCheckResult(null);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
        // On any error the whole name and the NoNamingScheme text are shown, and the export
        // visibility is left as it was.
        SetCheckResult(null);
      }
    }

    /// <summary>
    /// Both ReadDocument and PerformDocumentCheck must be allowed, and a missing role definition
    /// denies the action.
    /// </summary>
    private async Task<bool> CanExportAsync()
    {
      var definitionDto = await GetRoleDefinitionDto();
      if (definitionDto == null)
        return false;
      return CyritorViewModel.IsActionAllowed(definitionDto, RoleAction.ReadDocument)
        && CyritorViewModel.IsActionAllowed(definitionDto, RoleAction.PerformDocumentCheck);
    }

    private async Task<CollaboratorRoleDefinitionDto> GetRoleDefinitionDto()
    {
      // The permission set is requested on every call, with no cancellation.
      return await m_parent.SyncService.IssueController.m_apiService.GetDtoByEndpointAsync<CollaboratorRoleDefinitionDto>("collaborator-permissions", CancellationToken.None);
    }

    private void ClearCheckResult()
    {
      SetOnlyFirstName(string.Empty);
      CheckResult = string.Empty;
    }
    /// <summary>
    /// Puts the whole text in FirstName and empties the other parts, so the view shows the name
    /// with nothing marked.
    /// </summary>
    private void SetOnlyFirstName(string firstName)
    {
      FirstName = firstName;
      MiddleName = string.Empty;
      LastName = string.Empty;
    }

    private void SetIsExportEnable(bool visible)
    {
      IsExportEnable = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// A null result means no scheme applied: the name is shown undivided with the NoNamingScheme
    /// message. Otherwise the name is split and a success or failure text is chosen.
    /// </summary>
    private void SetCheckResult(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
    {
      if (result != null)
      {
        SetCheckNameResult(result);
        CheckResult = result.Success ? GetSuccessText(result) : GetFailedText(result);
      }
      else
      {
        SetOnlyFirstName(ExportFileName);
        CheckResult = CyritorViewModel.LanguageResource["NoNamingScheme"] as string;
      }
    }

    /// <summary>
    /// Fills the {{versionNumber}} and {{fileName}} placeholders, for example version 3 and
    /// "A-101". When a scheme name is given, its localized text is added in front followed by a
    /// colon.
    /// </summary>
    private string GetSuccessText(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
    {
      var resultText = CyritorViewModel.LanguageResource["NameValidSuccess"] as string;
      resultText = resultText.Replace("{{versionNumber}}", result.PredictedVersion.ToString());
      resultText = resultText.Replace("{{fileName}}", result.CleanFileName);

      return result.NamingSchemeName == null ? resultText : $"{CyritorViewModel.LanguageResource[result.NamingSchemeName]}: {resultText}";
    }

    private string GetFailedText(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
    {
      // This error type fills {{group}} and {{namingSchema}} with the raw values. Any other error
      // is shown as the localized scheme name and the localized error type, and both are looked up
      // as resource keys.
      if (result.ErrorType == "NamingSchemaValidationFailed")
      {
        return (CyritorViewModel.LanguageResource[result.ErrorType] as string)
          .Replace("{{group}}", result.FailedGroupName)
          .Replace("{{namingSchema}}", result.NamingSchemeName);
      }
      else
      {
        return $"{CyritorViewModel.LanguageResource[result.NamingSchemeName]}: {CyritorViewModel.LanguageResource[result.ErrorType]}";
      }
    }

    /// <summary>
    /// Splits at the error, for example "AB123CD" with position 2 and length 3 gives "AB", "123"
    /// and "CD" (7 - 2 - 3 = 2 characters left). ErrorLength must be set whenever ErrorPosition is,
    /// and both must lie inside the name, or Substring throws.
    /// </summary>
    private void SetCheckNameResult(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
    {
      if (result.Success)
      {
        SetOnlyFirstName(ExportFileName);
      }
      else if (result.ErrorPosition != null)
      {
        FirstName = ExportFileName.Substring(0, result.ErrorPosition.Value);
        MiddleName = ExportFileName.Substring(result.ErrorPosition.Value, result.ErrorLength.Value);
        LastName = ExportFileName.Substring(result.ErrorPosition.Value + result.ErrorLength.Value, ExportFileName.Length - result.ErrorPosition.Value - result.ErrorLength.Value);
      }
      else
      {
        SetOnlyFirstName(ExportFileName);
      }
    }

    /// <summary>
    /// Lists the versions in the selected folder, strips the extensions and removes duplicates. The
    /// first name enumerated becomes the export name, which also resets the precheck. On an error
    /// or with no folder the list is empty.
    /// </summary>
    private async void GetFileNamesInFolder()
    {
      if (SelectedFolder != null)
      {
        try
        {
          var docVersions = await m_controller.GetDtoByEndpointAsync<IEnumerable<DocumentVersionDto>>($"documentVersion?filter=folderId eq '{SelectedFolder.Id}'");
          var fileNames = docVersions.Select(d => Path.GetFileNameWithoutExtension(d.Name)).ToHashSet();

          FileNames = new ObservableCollection<string>(fileNames);

          if (fileNames.Any())
          {
            ExportFileName = fileNames.First();
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex.Message);
          FileNames = new ObservableCollection<string>();
        }
      }
      else
      {
        FileNames = new ObservableCollection<string>();
      }
    }

    /// <summary>
    /// Keeps only supported file types, newest first, and looks for the id remembered after the
    /// last upload. A match adds one history entry stamped with the local time.
    /// </summary>
    private void OnUpdateDocumentVersion(object sender, UpdateDocumentVersionEventArgs e)
    {
      if (e.DocumentVersion == null || !e.DocumentVersion.Any())
      {
        return;
      }

      var docDatas = GetDocDatas(e.DocumentVersion.ToList());

      if (!docDatas.Any())
      {
        return;
      }

      var doc = docDatas.FirstOrDefault(d => d.Id == m_tempVersionId);

      if (doc != null)
      {
        ExportHistory history = new ExportHistory() { Name = doc.Name, Version = doc.VersionNumber, ExportedDate = DateTime.Now.ToLocalTime() };
        m_plans.Add(history);
        m_tempVersionId = null;

        Histories = new ObservableCollection<ExportHistory>(m_plans);
      }
    }

    /// <summary>
    /// Requests the top-level folders with all their descendants and replaces the whole tree.
    /// SelectedFolder is not reset, and on an error the old tree is kept.
    /// </summary>
    private async void OnUpdateFolder(object sender, EventArgs e)
    {
      var folderDatas = new List<FolderData>();
      try
      {
        var url = $"folder?includeDescendants=true&$filter=isTopLevel eq true"; 
        foreach (var folder in await m_controller.GetDtoByEndpointAsync<IReadOnlyList<FolderDto>>(url).ConfigureAwait(false))
        {
          folderDatas.Add(GenerateFolderDatas(folder));
        }

        FolderDatas = new ObservableCollection<FolderData>(folderDatas);
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
    }

    /// <summary>
    /// Recursive. When ChildFolders is null, Children stays unassigned instead of becoming an empty
    /// list.
    /// </summary>
    private FolderData GenerateFolderDatas(FolderDto folder)
    {
      FolderData folderData = new FolderData();

      folderData.Id = folder.Id;
      folderData.Name = folder.Name;

      if (folder.ChildFolders != null)
      {
        folderData.Children = new List<FolderData>();

        foreach (var childFolder in folder.ChildFolders)
        {
          folderData.Children.Add(GenerateFolderDatas(childFolder));
        }
      }

      return folderData;
    }

    /// <summary>
    /// The returned sequence is lazy, so the filter, projection and sort run again each time it is
    /// enumerated; OnUpdateDocumentVersion enumerates it twice.
    /// </summary>
    private IEnumerable<DocData> GetDocDatas(List<DocumentVersionDto> docVersions)
    {
      return docVersions.Where(doc => doc.FileType == FileType.Image
                                   || doc.FileType == FileType.Pdf
                                   || doc.FileType == FileType.Dwg
                                   || doc.FileType == FileType.Dxf)
                                       .Select(doc => new DocData
                                       {
                                         Id = doc.Id,
                                         Name = doc.Name,
                                         VersionNumber = doc.VersionNumber,
                                         CreationDate = doc.CreationDate,
                                       })
                                       .OrderByDescending(d => d.CreationDate);
    }

    private async Task<IReadOnlyList<DocumentVersionDto>> GetRevitDocVersions()
    {
      // Asks for all versions newest first, and passes the filter to the four supported file types
      // separately in the filtering settings.
      string documentQuery = $"documentVersion?$orderby=creationDate desc";
      var filteringSettings = new DocumentVersionFilteringSettingsDto
      {
        DocumentQuery = "$filter = ((fileType eq 'Image') or (fileType eq 'Pdf') or (fileType eq 'DWG') or (fileType eq 'DXF'))",
      };

      return await m_controller.GetDocumentVersionDtosAsync(documentQuery, filteringSettings).ConfigureAwait(false);
    }

    /// <summary>
    /// Picks the folder named exactly "Shared"; none gives a null selection, while more than one
    /// throws from SingleOrDefault, which Initialize logs.
    /// </summary>
    private void GetFolderDatas(List<FolderData> folderDatas)
    {
      FolderDatas = new ObservableCollection<FolderData>(folderDatas);

      if (folderDatas.Any())
      {
        SelectedFolder = FolderDatas.SingleOrDefault(f => f.Name == "Shared");
      }
    }

    private void OnCreateCommand(object obj)
    {
      // Converts the chosen format name back to the enum. An empty result from CreatePlan shows a
      // failure message and leaves the earlier plan state untouched.
      ExportFormat format = (ExportFormat)Enum.Parse(typeof(ExportFormat), ExportFormat);
      string result = CyritorViewModel.AppMain.CreatePlan(format);

      if (string.IsNullOrEmpty(result))
      {
        string msg_failCreatePlan = CyritorViewModel.LanguageResource["FaileCreatePlan"] as string;
        CyritorViewModel.AppMain.EvsazoMessage("Cyritor", msg_failCreatePlan);

        return;
      }

      m_filePath = result;
      IsCreated = true;
    }

    /// <summary>
    /// The gates run in order: permission, created plan, name and folder, then the rename. Any of
    /// them that fails stops the export before the parent is disabled.
    /// </summary>
    private async void OnExportCommand(object obj)
    {
      if (!await CanExportAsync())
      {
        string msg_permission = CyritorViewModel.LanguageResource["CantExportDocument"] as string;
        CyritorViewModel.AppMain.EvsazoMessage("CYRITOR", msg_permission);
        return;
      }

      if (!IsCreated || string.IsNullOrEmpty(m_filePath))
      {
        string fail = CyritorViewModel.LanguageResource["DontCreatePlan"] as string;
        CyritorViewModel.AppMain.EvsazoMessage("Cyritor", fail);

        return;
      }

      if (!CheckState())
      {
        return;
      }

      string exportFilePath = RenameExportFile();

      if (string.IsNullOrEmpty(exportFilePath))
      {
        return;
      }

      m_parent.IsEnabled = false;
      var uploadDlg = new ProgressWnd(CyritorViewModel.LanguageResource["Export2DPlan"] as string, m_controller);
      uploadDlg.Show();
      
      // The continuation is scheduled on the captured synchronization context, so closing the
      // window, resetting the plan state and re-enabling the parent happen on the UI thread.
      await m_controller.UploadDocumentAsync(exportFilePath, m_parent.Project.Id, m_selectedFolder.Id)
        .ContinueWith(
          r =>
          {
            uploadDlg.Close();
            m_filePath = string.Empty;
            IsCreated = false;
            SelectedFile = null;
            AlertSucceedMessage(r.Result.Item1, r.Result.Item2);
            m_parent.IsEnabled = true;
          }, TaskScheduler.FromCurrentSynchronizationContext()).ConfigureAwait(false);
    }

    /// <summary>
    /// Only forgets the created plan and clears the selection; the plan file itself is not removed
    /// from disk.
    /// </summary>
    private void OnDeleteCommand(object obj)
    {
      m_filePath = string.Empty;
      IsCreated = false;
      SelectedFile = null;
    }

    /// <summary>
    /// ApiError, HttpError and Other each swap in their own failure text, and any other value
    /// counts as success.
    /// </summary>
    private void AlertSucceedMessage(NetError result, IReadOnlyList<DocumentVersionDto> documents)
    {
      string succeedMsg = CyritorViewModel.LanguageResource["SucceedExport2D"] as string;

      if (result == NetError.ApiError)
      {
        succeedMsg = CyritorViewModel.LanguageResource["Export2dFailFeedback"] as string;
      }
      else if (result == NetError.HttpError)
      {
        succeedMsg = CyritorViewModel.LanguageResource["HttpConnectionError"] as string;
      }
      else if (result == NetError.Other)
      {
        succeedMsg = CyritorViewModel.LanguageResource["Export2dFailOther"] as string;
      }
      else if (documents.Any())
      {
        // Set temp id to match document name that is added in histories.
        m_tempVersionId = documents.Last().Id;
      }

      CyritorViewModel.AppMain.EvsazoMessage("Cyritor", succeedMsg);
    }

    /// <summary>
    /// Both checks always run so both fields get their colour, and a field that is valid is set
    /// back to the normal brush.
    /// </summary>
    private bool CheckState()
    {
      bool ret = true;

      if (string.IsNullOrWhiteSpace(ExportFileName))
      {
        ret = false;
        ExportNameColor = s_noticeBrush;
      }
      else
      {
        ExportNameColor = s_normalBrush;
      }

      if (SelectedFolder == null)
      {
        ret = false;
        ExportFolderColor = s_noticeBrush;

      }
      else
      {
        ExportFolderColor = s_normalBrush;
      }

      return ret;
    }

    /// <summary>
    /// Keeps the directory and extension of the created plan, for example "out\plan.dwg" with name
    /// "A.1" becoming "out\A1.dwg". An existing file with that name is replaced. An IOException
    /// returns an empty path, which stops the export.
    /// </summary>
    private string RenameExportFile()
    {
      string exportPath = string.Empty;

      try
      {
        string name = ReplaceSpecialChar(ExportFileName);
        name = Path.Combine(Path.GetDirectoryName(m_filePath), name + Path.GetExtension(m_filePath));

        if (File.Exists(name))
        {
          File.Delete(name);
        }

        File.Move(m_filePath, name);
        exportPath = name;
      }
      catch (IOException ex)
      {
        Log.Error(ex.Message);
      }

      return exportPath;
    }

    private void OnSelectData(FolderData data)
    {
      SelectedFolder = data;
    }

    /// <summary>
    /// Removes the characters @ . , [ ] { } ` ; ' : and ", so "A.1,B" becomes "A1B".
    /// </summary>
    private string ReplaceSpecialChar(string origin)
    {
      string reg = "[@.,\\[\\]{}`;':\"]";
      return Regex.Replace(origin, reg, string.Empty);
    }

    /// <summary>
    /// Keeps names whose extension contains the format text, ignoring case. Duplicates are removed
    /// on the full names before the extensions are stripped.
    /// </summary>
    private void SearchFileNames(IEnumerable<DocData> docs)
    {
      if (docs == null)
      {
        return;
      }

      IEnumerable<string> fileNames = docs.Select(d => d.Name)
                                          .Where(n => Path.GetExtension(n).ToUpper().Contains(ExportFormat.ToUpper()))
                                          .ToHashSet()
                                          .Select(n => Path.GetFileNameWithoutExtension(n));

      FileNames = new ObservableCollection<string>(fileNames);
    }

    /// <summary>
    /// Each line is "name version ticks"; the name may contain spaces because the last two fields
    /// are taken from the end, so "Plan A 2 100" gives "Plan A", 2 and ticks 100. Lines with fewer
    /// than three fields are skipped, a bad version becomes 0, and bad ticks become the current
    /// time.
    /// </summary>
    private void RetrieveHistory()
    {
      m_plans = new List<ExportHistory>();
      string path = GetHistoryFile();

      if (File.Exists(path))
      {
        string line = string.Empty;

        using (StreamReader sr = new StreamReader(path))
        {
          while ((line = sr.ReadLine()) != null)
          {
            string [] datas = line.Split(' ');

            if (datas.Length > 2)
            {
              string name = string.Join(" ", datas.Take(datas.Length - 2));

              if(!int.TryParse(datas[datas.Length - 2],out int version))
              {
                version = 0;
              }

              DateTime exportedDate = DateTime.Now;

              if(long.TryParse(datas[datas.Length - 1],out long ticks))
              {
                exportedDate = new DateTime(ticks);
              }

              m_plans.Add(new ExportHistory() { Name = name, Version = version, ExportedDate = exportedDate });
            }
          }
        }
      }

      Histories = new ObservableCollection<ExportHistory>(m_plans);
    }

    /// <summary>
    /// Overwrites the whole file with the current entries, in the same format that RetrieveHistory
    /// reads.
    /// </summary>
    private void WriteHistory()
    {
      using (StreamWriter sw = new StreamWriter(GetHistoryFile()))
      {
        foreach (var plan in m_plans)
        {
          sw.WriteLine($"{plan.Name} {plan.Version} {plan.ExportedDate.Ticks}");
        }
      }
    }

    /// <summary>
    /// Creates the "Export Plan History" folder under the application path when needed and names
    /// the file after the project id, so each project keeps its own history.
    /// </summary>
    private string GetHistoryFile()
    {
      string dir = Path.Combine(CyritorViewModel.AppMain.AppPath, "Export Plan History");

      if (!Directory.Exists(dir))
      {
        Directory.CreateDirectory(dir);
      }

      return Path.Combine(dir, m_parent.Project.Id);
    }
  }
}
