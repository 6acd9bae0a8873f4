/*
 * Starts the Revit add-in and serves the client as its host. OnStartup fixes the language and data
 * folder, creates the external events and registers the dockable pane. Showing a viewpoint and
 * linking IFC files are handed to handlers and raised as external events, so Revit runs them
 * later, in a context where the model may be changed. The UIApplication that the other calls read
 * is only known after the first ViewActivated event; before that, Source gives null,
 * IsExistanceModel gives false, and the calls that reach ActiveUIDocument directly throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Cyritor.Class;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Revit.ExternalEventHandler;
using Cyritor.Revit.General;
using Cyritor.ViewModels;

namespace Cyritor.Revit.Entry
{
    /// <summary>
    /// The add-in's start: registers the Cyritor pane and the external events, and is the client's host.
    /// </summary>
    public class AppMain : IExternalApplication, IAppMain
    {
        /// <summary>
        /// A fixed id, so that the registration in OnStartup and later lookups of the pane, such as
        /// GetDockablePane, refer to the same pane.
        /// </summary>
        public static readonly DockablePaneId PaneId = new DockablePaneId(new Guid("79fd7d5a-27ba-4bc8-a4e7-4babc6a1fabc"));

        /// <summary>
        /// Set only in OnViewActivated, and null until a view has been activated.
        /// </summary>
        private UIApplication m_uiApp;
        /// <summary>
        /// Each handler holds the data for its next run; the external event created from it is what
        /// makes Revit call it.
        /// </summary>
        private ShowViewpointEventHandler m_showViewpointHandler;
        private ExternalEvent m_showViewpointEvent;
        private LinkIfcEventHandler m_linkIfcHandler;
        private ExternalEvent m_linkIfcEvent;

        /// <summary>
        /// Set once, in OnStartup, to the running add-in.
        /// </summary>
        public static AppMain Instance { get; private set; }

        public Language Language { get; private set; }

        public string AppPath { get; private set; }

        public string Source => m_uiApp?.Application.VersionName;

        public event EventHandler ViewActivated;

        public Result OnStartup(UIControlledApplication application)
        {
            Instance = this;
            // Only German Revit gives German; every other Revit language, English_USA among them,
            // falls back to English.
            Language = application.ControlledApplication.Language == LanguageType.German ? Language.German : Language.English;
            AppPath = GetRootDirectory();

            // The handlers must exist before the pane is registered, because CyritorPane receives
            // the IFC handler here and later sets its SyncService on it.
            m_showViewpointHandler = new ShowViewpointEventHandler();
            m_showViewpointEvent = ExternalEvent.Create(m_showViewpointHandler);
            m_linkIfcHandler = new LinkIfcEventHandler();
            m_linkIfcEvent = ExternalEvent.Create(m_linkIfcHandler);

            // This subscription is the only place m_uiApp gets its value.
            application.ViewActivated += OnViewActivated;
            application.RegisterDockablePane(PaneId, "Cyritor", new CyritorPane(this, m_linkIfcHandler));
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        public Viewpoint GetViewpoint()
        {
            return RevitGetter.GetViewpoint(m_uiApp);
        }

        public void ShowViewpoint(Viewpoint viewpoint, string title)
        {
            // The values are stored on the handler before Raise, and the handler reads them only
            // when Revit runs the event, so a second call before then overwrites both.
            m_showViewpointHandler.SelectedViewpoint = viewpoint;
            m_showViewpointHandler.IssueTitle = title;
            m_showViewpointEvent.Raise();
        }

        public void HighlightComponents(IList<string> componentIds)
        {
            RevitGetter.HighlightComponents(componentIds, m_uiApp);
        }

        public List<string> GetSelectedComponentIds()
        {
            return RevitGetter.GetSelectedComponentIds(m_uiApp);
        }

        public IReadOnlyList<Component> GetComponents()
        {
            return RevitGetter.PickComponents(m_uiApp);
        }

        public void SetComponentNames(HashSet<Component> components)
        {
            // Needs an open document, since ActiveUIDocument is dereferenced without a check.
            RevitGetter.SetComponentNames(components, m_uiApp.ActiveUIDocument.Document);
        }

        // Revit watches no selection for the issue being edited: its components are picked (GetComponents).
        public void SetEditViewModel(IssueEditViewModel model)
        {
        }

        public void ImportModels(List<string> filePaths)
        {
            // An empty list raises no event, so the handler never runs with nothing to link.
            if (!filePaths.Any())
            {
                return;
            }

            m_linkIfcHandler.IfcFiles = filePaths;
            m_linkIfcEvent.Raise();
        }

        public void EvsazoMessage(string title, string description)
        {
            // TaskDialog.Show blocks until the user closes the dialog.
            TaskDialog.Show(title, description);
        }

        public bool IsExistanceModel()
        {
            // False both before any view activation, when m_uiApp is null, and when no document is
            // open.
            return m_uiApp?.ActiveUIDocument != null;
        }

        public IReadOnlyList<IfcConfigInfo> GetIFCExportConfigurationInfos()
        {
            return RevitGetter.GetIFCExportConfigurationInfos();
        }

        public IReadOnlyList<RevitDocInfo> GetRevitFileInfosInProject(bool includeLinked)
        {
            Document doc = m_uiApp.ActiveUIDocument.Document;
            // The open project always comes first and is the only entry marked IsProject; linked
            // files follow only when includeLinked is true.
            var infos = new List<RevitDocInfo> { new RevitDocInfo { Name = doc.Title, IsProject = true } };
            if (includeLinked)
            {
                infos.AddRange(RevitGetter.GetLinkedFileInfos(doc));
            }
            return infos;
        }

        public string CreatePlan(ExportFormat format)
        {
            Document doc = m_uiApp.ActiveUIDocument.Document;
            // Any format other than PNG, PDF and DWG, DXF included, gives a DXF file.
            return format switch
            {
                ExportFormat.PNG => RevitGetter.GetPNGFileFromCurrentView(doc),
                ExportFormat.PDF => RevitGetter.GetPDFFileFromCurrentView(doc),
                ExportFormat.DWG => RevitGetter.GetDWGFileFromCurrentView(doc),
                _ => RevitGetter.GetDXFFileFromCurrentView(doc)
            };
        }

        public string GetProjectName()
        {
            return m_uiApp.ActiveUIDocument.Document.Title;
        }

        public void SaveIfcFile(ExportModelViewModel model)
        {
            throw new NotSupportedException();
        }

        public void OpenIssueWindow(Issue issue, IssuePageViewModel parent)
        {
            throw new NotSupportedException();
        }

        public void CloseIssueWindow()
        {
            throw new NotSupportedException();
        }

        // Revit has no clash tests: the report opens with none to pick.
        public List<UniqueData> GetTestNames()
        {
            return new List<UniqueData>();
        }

        public List<ClashResultItem> GetClashResults(Guid testGuid)
        {
            throw new NotSupportedException();
        }

        public List<ClashViewpoint> GetViewpointsFromClash(Guid testGuid, IEnumerable<Guid> resultGuids)
        {
            throw new NotSupportedException();
        }

        public bool IsSettedHideOther()
        {
            throw new NotSupportedException();
        }

        // Revit sends its UIApplication with the event; the client's calls use it.
        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            m_uiApp = (UIApplication)sender;
            // m_uiApp is set before the event is passed on, so subscribers that call back into
            // this class already see the new application.
            ViewActivated?.Invoke(this, e);
        }

        private string GetRootDirectory()
        {
            // For example, this gives the folder Cyritor\Revit under the user's local application
            // data.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Cyritor", "Revit");
            // CreateDirectory does nothing when the folder already exists, so every start may call
            // it.
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
