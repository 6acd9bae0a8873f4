/*
 * Builds the rows in which a user picks models for one project by discipline, building, floor and
 * creation date, then downloads the chosen files and passes them to the viewer. Label lists load
 * once at start and create the first row. Each change to a row's choice looks up dates and file
 * data in the parent's model list. Importing filters and de-duplicates the rows, reuses cached
 * files or downloads and unpacks them into a versioned cache path. It then hands the paths to a
 * one-shot dispatcher timer that loads them. The sync service's update event refreshes the dates
 * of matching rows.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Cyritor.Commands;
using Cyritor.Controller;
using Cyritor.Events;
using Cyritor.Interface;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;

namespace Cyritor.ViewModels
{
    /// <summary>
    /// ViewModel NavisWorks in der Dcoking Anwendung
    /// </summary>
    public class ModelListViewModel_NW : INotifyPropertyChanged
    {
        private readonly CyritorController m_controller;
        private readonly ProjectDto m_project;
        private readonly IAppMain m_appMain;
        private readonly SyncService m_syncService;
        private readonly ContainerPageViewModel m_parent;
        /// <summary>
        /// Rows shown to the user; each row's Index is 1-based and must equal its position plus
        /// one, which OnRemoveModel relies on.
        /// </summary>
        private ObservableCollection<ImportModelData> m_models;
        /// <summary>
        /// One-shot timer that defers the hand-off of downloaded files to the viewer until the
        /// dispatcher runs its tick.
        /// </summary>
        private DispatcherTimer m_timer;
        /// <summary>
        /// Hand-off from ImportModels(List) to OnTimeEvent: set just before the timer starts and
        /// read on its tick.
        /// </summary>
        private List<string> m_fileNames;

        /// <summary>
        /// Die Kommandos für den Datenaustausch zwischen Client und Viewobjekt im Docking Modus:
        /// </summary>
        public ICommand ImportModelCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        public IReadOnlyList<LabelDto> Disciplines { get; private set; }
        public IReadOnlyList<LabelDto> Buildings { get; private set; }
        public IReadOnlyList<LabelDto> Floors { get; private set; }

        /// <summary>
        /// das erste Command des Datenaustausches. Optionsauswahl
        /// </summary>
        public ICommand SelectionChangedCommand { get; }

        /// <summary>
        /// Kommando zum Anlegen neuer Model mit eindeutigem Namen
        /// </summary>
        public ICommand AddModelCommand { get; }
        /// <summary>
        /// Kommando zum Entfernen von Model aus den zum Import ausgewählten
        /// </summary>
        public ICommand RemoveModelCommand { get; }

        public ICommand VersionChangedCommand { get; }

        /// <summary>
        /// Liste der anzuzeigenden Modelle
        /// </summary>
        public ObservableCollection<ImportModelData> Models
        {
            get => m_models;
            private set
            {
                m_models = value;
                OnPropertyChanged(nameof(Models));
            }
        }

        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public ModelListViewModel_NW(ContainerPageViewModel parent, ISyncService syncService,
            ProjectDto project, IAppMain appMain)
        {
            m_parent = parent;
            m_syncService = syncService as SyncService;
            m_controller = syncService.Controller;
            m_project = project;
            m_appMain = appMain;

            ImportModelCommand = new RelayCommand<object>(ImportModels);
            SelectionChangedCommand = new RelayCommand<ImportModelData>(OnChangedMetaData);
            AddModelCommand = new RelayCommand<object>(OnAddModel);
            RemoveModelCommand = new RelayCommand<ImportModelData>(OnRemoveModel);
            VersionChangedCommand = new RelayCommand<ImportModelData>(OnChangeVersion);
            // From here on, model updates from the sync service refresh the creation dates of
            // matching rows.
            m_syncService.ModelUpdated += OnModelUpdated;

            // The timer must exist before any import can call m_timer.Start.
            SetTimer();

            // Not awaited; the constructor returns before the label lists and the first row exist.
            Initialize();
        }

        /// <summary>
        /// Initialisierung der Anzeige
        /// </summary>
        private async void Initialize()
        {
            // Ensures the shared unpack folder for zipped models exists before any import extracts
            // into it.
            CreateIfcZipFolder();

            // The continuation scheduler is captured when this line runs, so InsertModel runs on
            // the calling thread's context after all three label lists are set; if a list fails
            // to load, the failure is logged and no row is inserted.
            await GetLabelDtosAsync()
                .ContinueWith(r =>
                {
                    if (r.IsFaulted)
                    {
                        Log.Error(r.Exception.ToString());
                        return;
                    }
                    InsertModel();
                }, TaskScheduler.FromCurrentSynchronizationContext())
                .ConfigureAwait(false);
        }

        /// <summary>
        /// erstellen eines Ordners für ifczip Dateien im Resource auf dem Client
        /// </summary>
        private void CreateIfcZipFolder()
        {
            var path = Path.Combine(m_appMain.AppPath, "cache", "resources", "ifczip");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Prüfen, ob selektiertes Projektmodel von einem Model neuerer Version ausgetauscht wurde
        /// </summary>
        private void OnModelUpdated(object sender, UpdateModelEventArgs e)
        {
            // An empty or missing list means nothing to refresh.
            if (e.Models == null || !e.Models.Any())
            {
                return;
            }

            // Only the first updated model's discipline, building and floor are used; all rows of
            // that kind get the refreshed date list.
            var filePreview = e.Models[0];
            var disciplineId = filePreview.Discipline;
            var buildingId = filePreview.Building;
            var floorId = filePreview.Floor;

            Models?.ToList().ForEach(model =>
            {
                // The row's selected CreationDate is left as is; only the offered dates change
                // and, for a complete row, the update marker turns visible.
                if (model.IsSameKind(disciplineId, buildingId, floorId))
                {
                    model.CreationDates = new ObservableCollection<DateTime>(
                        GetCreationDates(disciplineId, buildingId, floorId));
                    if (model.IsAddable())
                    {
                        model.UpdatedVisibility = Visibility.Visible;
                    }
                }
            });
        }

        /// <summary>
        /// erstellt eine eindeutige Liste von Modelinfo's und importiert diese in NW
        /// </summary>
        private async void ImportModels(object obj)
        {
            try
            {
                // Keeps only complete rows with a resolved name that are not ifcxml, and counts
                // rows with the same FileId once, compared case-insensitively.
                var uniqueModels = Models
                    .Where(m => m.IsAddable() && !string.IsNullOrEmpty(m.Name)
                                              && !m.FileExtension.Contains("ifcxml"))
                    .Distinct(new ModelComparer());
                if (!uniqueModels.Any())
                {
                    var message = CyritorViewModel.LanguageResource["NoSelectedModels"] as string;
                    m_appMain.EvsazoMessage("Cyritor", message);
                    return;
                }

                // The parent page is disabled while files are checked and downloaded and enabled
                // again after the loop.
                m_parent.IsEnabled = false;
                var files = new List<string>();
                var failedModels = new List<string>();
                foreach (var modelFile in uniqueModels)
                {
                    var id = modelFile.FileId;
                    if (string.IsNullOrEmpty(id))
                    {
                        continue;
                    }

                    // Rows whose id equals the string form of ObjectId.Empty carry no file and are
                    // skipped without being reported as failed.
                    if (string.Equals(id, ObjectId.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // The cache path carries the version, so a file already cached for this name
                    // and version is reused without downloading.
                    var filePath = GetModelPath(modelFile);
                    if (File.Exists(filePath))
                    {
                        files.Add(filePath);
                        continue;
                    }

                    try
                    {
                        var downloadedFilePath = await m_controller.GetModelPathAsync(id, modelFile.FileUrl);
                        // The downloaded file is moved, or for ifczip unpacked, to the cache path;
                        // false means nothing usable arrived and the name is reported.
                        if (MoveDownloadedFile(filePath, downloadedFilePath, modelFile))
                        {
                            files.Add(filePath);
                            continue;
                        }

                        failedModels.Add(modelFile.Name);
                    }
                    catch (Exception ex)
                    {
                        // A failing download is logged and listed, and the loop goes on with the
                        // remaining rows.
                        Log.Error($"downloading model {modelFile.Name} ({id}) failed: {ex}");
                        failedModels.Add(modelFile.Name);
                    }
                }

                m_parent.IsEnabled = true;
                // Either message is shown, and the files that did arrive are imported even when
                // others failed.
                if (failedModels.Any())
                {
                    ShowImportFailedFeedback(failedModels);
                }
                else
                {
                    ShowUserFeedback();
                }
                // Calls the List overload, which returns at once when no file arrived.
                ImportModels(files);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Anzeige einer Benutzerrückmeldung nach erfolgreichem Laden
        /// </summary>
        private void ShowUserFeedback()
        {
            var message = CyritorViewModel.LanguageResource["ModelImportFeedback"] as string;
            m_appMain.EvsazoMessage("Cyritor", message);
        }

        /// <summary>
        /// Anzeige einer Benutzerrückmeldung nach erfolglosem Laden und fehlgeschlagenem Datenimport
        /// </summary>
        private void ShowImportFailedFeedback(List<string> failedModels)
        {
            var message = CyritorViewModel.LanguageResource["ModelImportFailed"] as string;
            m_appMain.EvsazoMessage("Cyritor", message + "\n" + string.Join("\n", failedModels));
        }

        /// <summary>
        /// Puts a downloaded file at dest and returns whether it is there; source must exist, or
        /// the result is false.
        /// </summary>
        private bool MoveDownloadedFile(string dest, string source, ImportModelData modelFile)
        {
            if (!File.Exists(source))
            {
                return false;
            }

            // Zipped models are unpacked into a folder of their own in the ifczip folder, and only
            // the entry named after the model plus ".ifc" is kept, moved to the versioned name
            // dest; the folder is removed afterwards.
            if (modelFile.FileExtension.Contains("ifczip"))
            {
                var extractFolder = Path.Combine(m_appMain.AppPath, "cache", "resources", "ifczip", Path.GetFileName(source));

                ZipFile.ExtractToDirectory(source, extractFolder);
                var ifcFile = Path.Combine(extractFolder, modelFile.Name + ".ifc");
                try
                {
                    if (File.Exists(ifcFile))
                    {
                        File.Move(ifcFile, dest);
                        return true;
                    }

                    return false;
                }
                finally
                {
                    Directory.Delete(extractFolder, true);
                }
            }

            // Other files are moved, not copied, so the downloaded file no longer sits at source
            // afterwards.
            File.Move(source, dest);
            return true;
        }

        /// <summary>
        /// ruft die ImportModel Methode auf, die die Modelle in NW viewer's Komponente importiert
        /// </summary>
        /// <param name="filePaths"></param>
        private void ImportModels(List<string> filePaths)
        {
            if (!filePaths.Any())
            {
                return;
            }

            // The paths are kept for the timer tick, which loads them about 100 ms later on the
            // dispatcher.
            m_fileNames = filePaths;
            m_timer.Start();
        }

        /// <summary>
        /// ermittelt zu einem Model den Pfad auf dem Client
        /// </summary>
        /// <param name="file">Modelinformationen</param>
        /// <returns>den Pfad zum Model auf dem Client</returns>
        private string GetModelPath(ImportModelData file)
        {
            // Example: Name "Wall" and Version 3 give "Wall_V3.ifc" under cache/resources, or
            // under cache/resources/ifczip for zipped models.
            var name = $"{file.Name}_V{file.Version}.ifc";

            if (!file.FileExtension.Contains("ifczip"))
            {
                return Path.Combine(m_appMain.AppPath, "cache", "resources", name);
            }

            return Path.Combine(m_appMain.AppPath, "cache", "resources", "ifczip", name);

        }

        /// <summary>
        /// lädt die vom Server zurück gegebene Informationsinformation zur Auswahl der Modelle
        /// </summary>
        /// <returns></returns>
        private async Task GetLabelDtosAsync()
        {
            // Three requests run one after another; each list is set when its request finishes.
            var pid = m_project.Id;
            Disciplines = await m_controller.GetLabelDtoByProjectIdAsync(LabelType.Discipline, pid)
                .ConfigureAwait(false);

            Buildings = await m_controller.GetLabelDtoByProjectIdAsync(LabelType.Building, pid)
                .ConfigureAwait(false);

            Floors = await m_controller.GetLabelDtoByProjectIdAsync(LabelType.Floor, pid)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// neues Element in die anzuzeigende Elementliste einfügen
        /// </summary>
        private void InsertModel()
        {
            if (Models == null)
            {
                Models = new ObservableCollection<ImportModelData>();
            }

            // Index is the new row's 1-based position in Models.
            var model = new ImportModelData(Models.Count + 1);
            // A list with exactly one entry is preselected, and the row is flagged for it; the
            // same holds for buildings and floors.
            if (Disciplines.Count == 1)
            {
                model.IsDisciplineAlone = true;
                model.Discipline = Disciplines[0];
            }
            if (Buildings.Count == 1)
            {
                model.IsBuildingAlone = true;
                model.Building = Buildings[0];
            }
            if (Floors.Count == 1)
            {
                model.IsFloorAlone = true;
                model.Floor = Floors[0];
            }

            // Dates and file data are resolved before the row is shown, so a row with all three
            // choices preset arrives complete.
            OnChangedMetaData(model);
            Models.Add(model);
        }

        /// <summary>
        /// ein Metadatum wurde geändert, laden der entsprechenden Model mit Erstdatum
        /// </summary>
        private void OnChangedMetaData(ImportModelData model)
        {
            // Rows that are not yet addable keep their old dates and file data.
            if (!model.IsAddable())
            {
                return;
            }

            model.CreationDates = new ObservableCollection<DateTime>(
                GetCreationDates(model.Discipline.Id, model.Building.Id, model.Floor.Id));
            // With no model of this kind the name is cleared, which ImportModels and OnAddModel
            // treat as an unfinished row.
            if (!model.CreationDates.Any())
            {
                model.Name = string.Empty;
                return;
            }

            // Dates are sorted newest first, so the newest model of this kind is preselected.
            model.CreationDate = model.CreationDates[0];
            OnChangeVersion(model);
        }

        /// <summary>
        /// findet zu 3er Tupel alle mögliche Erstellungdatum
        /// </summary>
        private List<DateTime> GetCreationDates(string disciplineId, string buildingId, string floorId)
        {
            var creationDates = new List<DateTime>();
            // Collects the creation date of every project model whose discipline, building and
            // floor match, duplicates included.
            m_parent.Models.ForEach(model =>
            {
                if (model.IsSameKind(disciplineId, buildingId, floorId))
                {
                    creationDates.Add(model.CreationDate);
                }
            });

            // Descending sort: of a later and an earlier date, the later one comes first.
            creationDates.Sort((a, b) => b.CompareTo(a));
            return creationDates;
        }

        /// <summary>
        /// neue Modelzeile einfügen
        /// </summary>
        private void OnAddModel(object obj)
        {
            // A new row is added only when the list is empty or the last row is complete and has a
            // resolved name; otherwise the user is told to finish it.
            if (Models.Any())
            {
                var lastModel = Models.Last();
                if (lastModel.IsAddable() && !string.IsNullOrEmpty(lastModel.Name))
                {
                    // The last row gets the same three flags that InsertModel sets for
                    // single-entry lists before the next row is added.
                    lastModel.IsDisciplineAlone = true;
                    lastModel.IsBuildingAlone = true;
                    lastModel.IsFloorAlone = true;
                    InsertModel();
                    return;
                }

                var message = CyritorViewModel.LanguageResource["ModelSelectFeedback"] as string;
                m_appMain.EvsazoMessage("Cyritor", message);
                return;
            }

            InsertModel();
        }

        /// <summary>
        /// entfernt selektiertes Model aus Modelliste
        /// </summary>
        /// <param name="model">selektierte Zeile</param>
        private void OnRemoveModel(ImportModelData model)
        {
            // Example: rows with Index 1, 2, 3 and row 2 removed: the loop starts at position 2,
            // turning Index 3 into 2, then position 1 is removed, leaving Index 1 and 2.
            for (var i = model.Index; i < Models.Count; i++)
            {
                Models[i].Index--;
            }

            Models.RemoveAt(model.Index - 1);
        }

        /// <summary>
        /// ermittel Modeldaten für Selektion in Zeile
        /// </summary>
        /// <param name="model"></param>
        private void OnChangeVersion(ImportModelData model)
        {
            // eindeutige Feststellung für ausgewählte Model
            var file = m_parent.Models.SingleOrDefault(f => model.IsSameKind(f.Discipline, f.Building, f.Floor)
                                                                && model.CreationDate == f.CreationDate);
            // SingleOrDefault throws when more than one project model matches kind and date; with
            // no match the row keeps its previous file data.
            if (file != null)
            {
                model.Name = file.Name;
                model.FileId = file.FileId;
                model.FileUrl = file.FileUrl;
                // The stored extension is lower-case with its dot, such as ".ifczip", which the
                // Contains checks elsewhere match.
                model.FileExtension = GetFileExtension(file.FileName);
                model.CreationDate = file.CreationDate;
                model.Version = file.VersionNumber;

                // The row keeps its ifcxml selection, but ImportModels later leaves it out.
                if (model.FileExtension.Contains("ifcxml"))
                {
                    var message = CyritorViewModel.LanguageResource["DontOpenIfcXml"] as string;
                    m_appMain.EvsazoMessage("CYRITOR", message);
                }
            }
        }

        /// <summary>
        /// liefert die Extension einer Datei
        /// </summary>
        /// <param name="fileName">Dateiname</param>
        /// <returns>Extension in Kleinbuchstaben</returns>
        private string GetFileExtension(string fileName)
        {
            var file = new FileInfo(fileName);
            return file.Extension.ToLower();
        }

        /// <summary>
        /// erstellt einen timer der die Selektierten Model in NW ladet
        /// </summary>
        private void SetTimer()
        {
            // Ticks every 100 ms once started; OnTimeEvent stops it after the first tick.
            m_timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            m_timer.Tick += OnTimeEvent;
        }

        /// <summary>
        /// benutz uns um die Dateien in NW ladet
        /// </summary>
        private void OnTimeEvent(object sender, EventArgs e)
        {
            // Loads the stored files, switches the parent to its issue page and stops the timer,
            // so each Start gives exactly one import.
            m_appMain.ImportModels(m_fileNames);
            m_parent.OpenIssuePage(null);
            m_timer.Stop();
        }

        /// <summary>
        /// Eigenschaftsänderung auslösen
        /// </summary>
        /// <param name="propertyName">Name der Eigenschaft</param>
        private void OnPropertyChanged(string propertyName)
        {

            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// Klasse zur Ermittlung eindeutiger Model in einer Liste
    /// </summary>
    internal class ModelComparer : IEqualityComparer<ImportModelData>
    {
        public bool Equals(ImportModelData x, ImportModelData y)
        {
            // Two rows count as the same model when their FileId matches regardless of case.
            return x.FileId.Equals(y.FileId, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(ImportModelData obj)
        {
            return obj.FileId.GetHashCode();
        }
    }
}
