// Stand-in for the Revit API (Autodesk.Revit.UI) used by the CyritorRevit add-in; in memory, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler m_handler;

        private ExternalEvent(IExternalEventHandler handler) { m_handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);

        // Revit runs the handler when it is idle; the stand-in runs it at once.
        public void Raise() => m_handler.Execute(UIApplication.Current);
    }

    public class UIApplication
    {
        private UIDocument m_activeUIDocument;

        public UIApplication(Application application) { Application = application; }

        // The session the host runs; external events run their handlers with it.
        public static UIApplication Current { get; set; }

        public Application Application { get; }

        /// <summary>
        /// Revit exposes this property as read-only. Here, setting it links the document to this
        /// application and raises ViewActivated at once.
        /// </summary>
        public UIDocument ActiveUIDocument
        {
            get => m_activeUIDocument;
            set
            {
                m_activeUIDocument = value;
                if (value == null)
                    return;
                value.Application = this;
                OnViewActivated(value);
            }
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        public UIDocument OpenAndActivateDocument(string modelPath) =>
            ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(modelPath));

        // The stand-in keeps no other projects open that a posted command could close.
        public void PostCommand(RevitCommandId commandId) { }

        internal void OnViewActivated(UIDocument uiDocument) =>
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(uiDocument.Document, uiDocument.ActiveView));
    }

    public class UIControlledApplication
    {
        private readonly UIApplication m_application;
        private readonly Dictionary<Guid, DockablePane> m_panes = new();

        public UIControlledApplication(UIApplication application) { m_application = application; }

        public ControlledApplication ControlledApplication { get; } = new();

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => m_application.ViewActivated += value;
            remove => m_application.ViewActivated -= value;
        }

        /// <summary>
        /// The title is dropped here, while Revit shows it as the pane's caption.
        /// </summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            provider.SetupDockablePane(new DockablePaneProviderData());
            m_panes[id.Guid] = new DockablePane();
        }

        public DockablePane GetDockablePane(DockablePaneId id) => m_panes[id.Guid];
    }

    public class UIDocument
    {
        private readonly List<UIView> m_uiViews = new();

        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }
        public UIApplication Application { get; internal set; }
        public Selection.Selection Selection { get; } = new();

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                Document.ActiveView = value;
                Application?.OnViewActivated(this);
            }
        }

        /// <summary>
        /// Revit makes the change only after the current API call returns. This stub switches the
        /// view and raises ViewActivated at once.
        /// </summary>
        public void RequestViewChange(View view) => ActiveView = view;

        // A view gets its window when it is first active.
        public IList<UIView> GetOpenUIViews()
        {
            if (!m_uiViews.Any(v => v.ViewId == ActiveView.Id))
                m_uiViews.Add(new UIView(ActiveView));
            return m_uiViews;
        }

        /// <summary>
        /// Revit redraws the views in these calls; these stub bodies do nothing.
        /// </summary>
        public void RefreshActiveView() { }
        public void UpdateAllOpenViews() { }
    }

    public class UIView
    {
        private IList<XYZ> m_zoomCorners;

        internal UIView(View view)
        {
            ViewId = view.Id;
            XYZ diagonal = view.RightDirection + view.UpDirection;
            m_zoomCorners = new List<XYZ> { view.Origin - diagonal, view.Origin + diagonal };
        }

        public ElementId ViewId { get; }

        public IList<XYZ> GetZoomCorners() => m_zoomCorners;
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) => m_zoomCorners = new List<XYZ> { viewCorner1, viewCorner2 };
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid value) { Guid = value; }

        public Guid Guid { get; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneProviderData
    {
        public System.Windows.FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
    }

    public enum DockPosition { Top, Bottom, Left, Right, Floating, Tabbed }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
    }

    public class DockablePane
    {
        private bool m_shown;

        public void Show() => m_shown = true;
        public void Hide() => m_shown = false;
        public bool IsShown() => m_shown;
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Revit shows a modal dialog and waits until it is closed; this stub writes one console
        /// line and returns.
        /// </summary>
        public static void Show(string title, string mainInstruction) => Console.WriteLine(title + ": " + mainInstruction);
    }

    public enum PostableCommand { CloseInactiveProject }

    public class RevitCommandId
    {
        /// <summary>
        /// The argument is ignored and a bare id comes back, whereas Revit returns the id of the
        /// given command.
        /// </summary>
        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, View currentActiveView)
        {
            Document = document;
            CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }
        public View CurrentActiveView { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public class Selection
    {
        private List<ElementId> m_ids = new();

        public ICollection<ElementId> GetElementIds() => m_ids.ToList();

        // Setting the invalid id alone clears the selection.
        public void SetElementIds(ICollection<ElementId> elementIds) =>
            m_ids = elementIds.Where(i => i != ElementId.InvalidElementId).ToList();

        // The stand-in picks what is selected.
        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) =>
            m_ids.Select(i => new Reference(i)).ToList();
    }
}
