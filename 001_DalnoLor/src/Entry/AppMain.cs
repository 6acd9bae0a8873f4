/*
 * Hosts the Cyritor dock pane inside Navisworks and acts as the IAppMain bridge between the
 * Cyritor view models and the Navisworks document. CreateControlPane runs Initialize, then wraps a
 * MainFrame in an ElementHost. Initialize hooks assembly resolution, reads the language and paths,
 * starts logging, indexes the components of the active document and publishes the instance through
 * the static Instance property. ComponentInfos holds one IFC-guid-to-ModelItem dictionary per
 * model: EventMain rebuilds it through RetrieveComponentInfos and forwards selection changes, and
 * the highlighting and naming methods read it. Several IAppMain members throw
 * NotSupportedException in this host.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DalnoLor.Utils;
using DalnoLor.View;
using Cyritor.Class;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Shared.Classes;
using Cyritor.ViewModels;
using Application = Autodesk.Navisworks.Api.Application;
using Viewpoint = Cyritor.Models.Viewpoint;

namespace DalnoLor.Entry
{
    /// <summary>
    /// The plugin name and developer id here form the record id "DalnoLor.AppMain.Cyritor" that
    /// CmdMain looks up to toggle this pane, so changing either breaks that lookup.
    /// </summary>
    [PluginAttribute("DalnoLor.AppMain", "Cyritor",
        DisplayName = "Cyritor", ToolTip = "Cyritor")]
    [DockPanePluginAttribute(200, 200, FixedSize = false)]
    public class AppMain : DockPanePlugin, IAppMain
    {
        private const string GERMANSYMBOL =  "de-DE";

        private MainFrame m_mainFrame;
        /// <summary>
        /// Set by SetEditViewModel; while it is null, selection changes in the document are
        /// ignored.
        /// </summary>
        private IssueEditViewModel m_editViewmodel;

        /// <summary>
        /// Assigned at the end of Initialize, so it stays null until the pane is first created;
        /// EventMain checks for null before forwarding events.
        /// </summary>
        public static AppMain Instance { get; private set; }

        public Language Language { get; private set; }

        public string AppPath { get; private set; }

        public string Source { get; private set; }

        /// <summary>
        /// One dictionary per model of the document, mapping an IFC guid to the first ModelItem
        /// found with it; RetrieveComponentInfos rebuilds the whole list.
        /// </summary>
        public List<Dictionary<string, ModelItem>> ComponentInfos { get; private set; }

        public override Control CreateControlPane()
        {
            // Initialize must run before MainFrame is built, because it installs the assembly
            // resolver and fills Language, AppPath, Source and ComponentInfos on the instance
            // passed to MainFrame.
            Initialize();
            var host = new ElementHost()
            {
                AutoSize = true,
            };
            m_mainFrame = new MainFrame(this);
            host.Child = m_mainFrame;
            // Creates the host control and its handle before the pane is returned.
            host.CreateControl();

            return host;
        }

        public override void DestroyControlPane(Control pane)
        {
            pane.Dispose();
        }

        public void RetrieveComponentInfos(Document doc)
        {
            // Cleared first so that dictionaries of models no longer in the document do not
            // linger; the rebuild appends one dictionary per current model.
            ComponentInfos.Clear();
            GetComponentInfo(doc);
        }

        public void OnSelectionChanged(Document doc)
        {
            if (m_editViewmodel != null)
            {
                m_editViewmodel.SetComponents(GetSelectedComponents(doc));
            }
        }

        private HashSet<Component> GetSelectedComponents(Document doc)
        {
            // Selected items whose IFC guid comes back null or empty are dropped, so a selection
            // of only non-IFC items yields an empty set.
            var components = doc.CurrentSelection.SelectedItems
                .Select(m => new Component() { IfcGuid = NWGetter.GetIfcGuidFromModelItem(m) })
                .Where(c => !string.IsNullOrEmpty(c.IfcGuid)).ToHashSet();

            SetComponentNames(components);
            return components;
        }
        #region private
        /// <summary>
        /// Retrieves all IFC guids from components of the current document.
        /// Sets the current Component Infos to the retrieved ones.
        /// </summary>
        private void GetComponentInfo(Document doc)
        {
            foreach (var model in doc.Models)
            {
                // Only items with a non-empty InstanceGuid are considered; DescendantsAndSelf
                // walks the whole model tree, including the root.
                var modelItems = model.RootItem.DescendantsAndSelf.Where(i => i.InstanceGuid != Guid.Empty);

                Dictionary<string, ModelItem> items = new Dictionary<string, ModelItem>();

                foreach (var item in modelItems)
                {
                    var id = NWGetter.GetIfcGuidFromModelItem(item);

                    // On duplicate IFC guids within one model, the first item in traversal order
                    // is kept and later ones are skipped, so Add never throws; the same guid can
                    // still appear in the dictionaries of different models.
                    if (!string.IsNullOrEmpty(id) && !items.ContainsKey(id))
                    {
                        items.Add(id, item);
                    }
                }

                ComponentInfos.Add(items);
            }
        }

        private void Initialize()
        {
            // The resolver is hooked before anything else, so that later loads the runtime cannot
            // resolve fall back to the Dependencies folder.
            AddAssemblyResolve();

            Language = GetLanguage();
            Source = Application.Version.RuntimeProductName;
            AppPath = GetRootDirectory();
            InitializeLogging();
            ComponentInfos = new List<Dictionary<string, ModelItem>>();
            // With no open document, ComponentInfos stays empty until a models change event
            // triggers RetrieveComponentInfos.
            if (Application.ActiveDocument != null)
            {
                GetComponentInfo(Application.ActiveDocument);
            }
            // Published last, after all state is filled, so handlers that check Instance only
            // reach an instance whose properties are set.
            AppMain.Instance = this;
        }

        private void InitializeLogging()
        {
            try
            {
                // A logging failure is written to Trace and swallowed, so the pane still opens.
                Log.InitializeFileLogging(AppPath);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Cyritor: failed to initialize logging: {e}");
            }
        }

        private Language GetLanguage()
        {
           // Compared case-insensitively, so "DE-de" selects German, while any other value such as
           // "de-AT" falls back to English.
           return Application.Version.RuntimeLanguage.Equals(GERMANSYMBOL, StringComparison.InvariantCultureIgnoreCase)
                ? Language.German
                : Language.English;
        }

        private string GetRootDirectory()
        {
            // Resolves to the user's local application data folder plus Cyritor\Navisworks;
            // CreateDirectory does nothing when the folder already exists.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Cyritor", "Navisworks");
            Directory.CreateDirectory(dir);
            return dir;
        }

        private void AddAssemblyResolve()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveRequriedAssembly);
        }

        private Assembly ResolveRequriedAssembly(object sender, ResolveEventArgs args)
        {
            // A full name such as "Foo, Culture=neutral" is cut to "Foo", so the lookup is for
            // Dependencies\Foo.dll whatever version was requested.
            string assemblyName = args.Name.Split(',')[0];
            string filename = Path.Combine(GetReferenceAssemblyPath(), (assemblyName + ".dll"));
            if (File.Exists(filename))
            {
                return Assembly.LoadFrom(filename);
            }
            // Returning null leaves the failed load to the runtime's normal handling.
            return null;
        }

        private string GetReferenceAssemblyPath()
        {
            var assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var lastIndex = assemblyDirectory.IndexOf("plugins");
            // Cuts the path just before "plugins" and drops the separator in front of it:
            // C:\Root\plugins\DalnoLor gives C:\Root, and the result is C:\Root\Dependencies.
            return Path.Combine(assemblyDirectory.Substring(0, lastIndex - 1), "Dependencies");
        }

        /// <summary>
        /// This member and the others that throw NotSupportedException are IAppMain operations not
        /// supported in the Navisworks host.
        /// </summary>
        public void CloseIssueWindow()
        {
            throw new NotSupportedException();
        }

        public IReadOnlyList<Component> GetComponents()
        {
            // Builds the same named component list as a selection change does, from the active
            // document's current selection.
            return GetSelectedComponents(Application.ActiveDocument).ToList();
        }

        public event EventHandler ViewActivated
        {
            add => throw new NotSupportedException();
            remove => throw new NotSupportedException();
        }

        public IReadOnlyList<IfcConfigInfo> GetIFCExportConfigurationInfos()
        {
            throw new NotSupportedException();
        }

        public string GetProjectName()
        {
            throw new NotSupportedException();
        }

        public void SaveIfcFile(ExportModelViewModel model)
        {
            throw new NotSupportedException();
        }

        public IReadOnlyList<RevitDocInfo> GetRevitFileInfosInProject(bool includeLinked)
        {
            throw new NotSupportedException();
        }

        public string CreatePlan(ExportFormat format)
        {
            throw new NotSupportedException();
        }

        public List<string> GetSelectedComponentIds()
        {
            return NWGetter.GetSelectedComponentIds(Application.ActiveDocument);
        }

        public Viewpoint GetViewpoint()
        {
           var doc = Application.ActiveDocument;
            if (doc == null)
            {
                return null;
            }
            return NWGetter.GetViewpoint(doc);
        }
        /// <summary>
        /// Highlights the given Components for better identification in the Viewer
        /// </summary>
        public void HighlightComponents(IList<string> componentIds)
        {
            List<ModelItem> modelItems = new List<ModelItem>();

            // Searches every model's dictionary, so an id present in several models highlights
            // each matching item; ids not found are ignored.
            ComponentInfos.ForEach(i =>
            {
                modelItems.AddRange(i.Where(c => componentIds.Contains(c.Key)).Select(s => s.Value));
            });

            // NWView replaces the current selection with these items instead of adding to it.
            NWView.HighlightComponent(modelItems);
        }

        public void OpenIssueWindow(Issue issue, IssuePageViewModel parent)
        {
            throw new NotSupportedException();
        }

        public void SetComponentNames(HashSet<Component> components)
        {
            foreach (var component in components)
            {
                // The first model dictionary that contains the guid supplies the name; components
                // with no match keep their existing Name.
                Dictionary<string, ModelItem> info = ComponentInfos.Find(d =>  d.ContainsKey(component.IfcGuid));

                if (info != null)
                {
                    component.Name = info[component.IfcGuid].DisplayName;
                }

            }
        }

        public void ShowViewpoint(Viewpoint viewpoint, string title)
        {
            // With no active document the call does nothing.
            var doc = Application.ActiveDocument;
            if (doc == null)
            {
                return;
            }

            NWView.ShowViewpoint(doc, viewpoint);
        }

        public void EvsazoMessage(string title, string description)
        {
            MessageBox.Show(description, title);
        }

        public void ImportModels(List<string> filePaths)
        {
            var doc = Application.ActiveDocument;
            // An empty path list returns before NWView clears the document, so the models already
            // loaded stay loaded.
            if (doc == null || !filePaths.Any())
            {
                return;
            }
                
            NWView.OpenFiles(doc, filePaths);
        }

        public List<UniqueData> GetTestNames()
        {
            return NWGetter.GetTestNames();
        }

        public List<ClashResultItem> GetClashResults(Guid testGuid)
        {
            return NWGetter.GetClashResults(testGuid);
        }

        public List<ClashViewpoint> GetViewpointsFromClash(Guid testGuid, IEnumerable<Guid> resultGuids)
        {
            return NWGetter.GetViewpointsFromClash(testGuid, resultGuids);
        }

        public void SetEditViewModel(IssueEditViewModel model)
        {
            m_editViewmodel = model;
        }

        public bool IsExistanceModel()
        {
            var doc = Application.ActiveDocument;
            if (doc == null)
            {
                return false;
            }
            
            // True once the active document has at least one model loaded.
            return doc.Models.Any();
        }

        public bool IsSettedHideOther()
        {
            var res = NWGetter.OptionsToolsClashDisplaySettingsHideOther;
            // When the clash display option is off, a modal feedback window is shown before false
            // is returned, so callers block until it is closed.
            if (!res)
            {
                HideOtherFeedbackWnd wnd = new HideOtherFeedbackWnd();
                wnd.ShowDialog();
            }

            return res;
        }
        #endregion
    }
}
