/*
 * Declares what a host application must provide to the client: language and app path, issue window
 * handling, model components and viewpoints, clash tests and their results, model import, IFC
 * export configuration and saving, Revit document info and plan creation. It also raises
 * ViewActivated when the host view becomes active.
 */
using System.Collections.Generic;
using Cyritor.Class;
using Cyritor.ViewModels;
using Cyritor.Models;

namespace Cyritor.Interface
{
    public interface IAppMain
    {
        Language Language { get; }
        string AppPath { get; }

        void OpenIssueWindow(Issue issue, IssuePageViewModel parent);
        void CloseIssueWindow();

        IReadOnlyList<Component> GetComponents();
        Viewpoint GetViewpoint();
        void SetComponentNames(HashSet<Component> components);
        string Source { get; }
        void EvsazoMessage(string title, string description);
        void HighlightComponents(IList<string> componentIds);
        void ShowViewpoint(Viewpoint viewpoint, string title);
        List<string> GetSelectedComponentIds();
        void ImportModels(List<string> filePaths);
        List<UniqueData> GetTestNames();
        List<ClashResultItem> GetClashResults(System.Guid testGuid);
        /// <summary>
        /// Takes the clash test's guid together with the guids of the chosen results within that
        /// test.
        /// </summary>
        List<ClashViewpoint> GetViewpointsFromClash(System.Guid testGuid, IEnumerable<System.Guid> resultGuids);

        void SetEditViewModel(IssueEditViewModel model);
        bool IsExistanceModel();

        bool IsSettedHideOther();

        IReadOnlyList<IfcConfigInfo> GetIFCExportConfigurationInfos();
        event System.EventHandler ViewActivated;
        string GetProjectName();
        void SaveIfcFile(ExportModelViewModel model);
        IReadOnlyList<RevitDocInfo> GetRevitFileInfosInProject(bool includeLinked);
        string CreatePlan(ExportFormat format);
    }
}
