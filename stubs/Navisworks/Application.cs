// Stand-in for the Navisworks .NET API (Autodesk.Navisworks.Api.*) used by the DalnoLor plug-in; in memory, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Autodesk.Navisworks.Api.Plugins;

namespace Autodesk.Navisworks.Api
{
    public static class Application
    {
        public static ApplicationVersion Version { get; } = new ApplicationVersion();

        /// <summary>
        /// IsAutomated has no setter, so it is always false in this stub; in Navisworks it is true
        /// when the program runs under automation.
        /// </summary>
        public static bool IsAutomated { get; }

        public static ApplicationPlugins Plugins { get; } = new ApplicationPlugins();

        public static Document ActiveDocument { get; private set; }

        public static event EventHandler ActiveDocumentChanged;

        /// <summary>What the host does when it opens or switches a document.</summary>
        public static void SetActiveDocument(Document document)
        {
            ActiveDocument = document;
            ActiveDocumentChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    public class ApplicationVersion
    {
        public string RuntimeProductName { get; set; } = "Navisworks";

        public string RuntimeLanguage { get; set; } = CultureInfo.CurrentUICulture.Name;
    }

    public enum SheetType { ThreeDimensional }

    public enum Units { Meters, Centimeters, Millimeters, Feet, Inches }

    public class Document
    {
        public Document()
        {
            Models = new DocumentModels(this);
            CurrentSelection = new DocumentCurrentSelection(this);
            ActiveView = new View(this);
        }

        public DocumentModels Models { get; }

        public DocumentCurrentSelection CurrentSelection { get; }

        public DocumentCurrentViewpoint CurrentViewpoint { get; } = new DocumentCurrentViewpoint();

        public View ActiveView { get; }

        /// <summary>
        /// The sheet type is always ThreeDimensional in this stub, while Navisworks gives the type
        /// of the sheet that is active.
        /// </summary>
        public SheetType ActiveSheetType => SheetType.ThreeDimensional;

        public Units Units { get; set; }

        public bool IsClear => !Models.Any();

        public void Clear()
        {
            CurrentSelection.Clear();
            Models.Set(new List<Model>());
        }

        /// <summary>Reads each IFC file into a new model; false when a file is missing.</summary>
        public bool TryAppendFiles(IEnumerable<string> fileNames)
        {
            var models = Models.ToList();
            var appended = true;
            foreach (var fileName in fileNames)
            {
                if (File.Exists(fileName))
                {
                    models.Add(IfcReader.Read(fileName));
                }
                else
                {
                    appended = false;
                }
            }
            Models.Set(models);
            return appended;
        }

        // The files are read whole, so no handle stays open.
        public void CloseFileHandles()
        {
        }
    }

    public class DocumentModels : IEnumerable<Model>
    {
        private readonly Document m_document;
        private List<Model> m_models = new List<Model>();

        internal DocumentModels(Document document)
        {
            m_document = document;
        }

        /// <summary>Raised with the document as sender.</summary>
        public event EventHandler CollectionChanged;

        public ModelItemEnumerableCollection RootItems => new ModelItemEnumerableCollection(m_models.Select(m => m.RootItem));

        public void SetHidden(IEnumerable<ModelItem> items, bool hidden)
        {
            foreach (var item in items)
            {
                item.IsHidden = hidden;
            }
        }

        public void ResetAllHidden() => SetHidden(RootItems.SelectMany(r => r.DescendantsAndSelf), false);

        public void OverridePermanentColor(IEnumerable<ModelItem> items, Color color)
        {
            foreach (var geometry in GetGeometries(items))
            {
                geometry.PermanentColor = color;
            }
        }

        public void OverridePermanentTransparency(IEnumerable<ModelItem> items, double transparency)
        {
            foreach (var geometry in GetGeometries(items))
            {
                geometry.PermanentTransparency = transparency;
            }
        }

        public void ResetAllPermanentMaterials()
        {
            foreach (var geometry in GetGeometries(RootItems))
            {
                geometry.PermanentColor = geometry.OriginalColor;
                geometry.PermanentTransparency = geometry.OriginalTransparency;
            }
        }

        // Nothing here sets temporary materials.
        public void ResetAllTemporaryMaterials()
        {
        }

        public IEnumerator<Model> GetEnumerator() => m_models.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Set(List<Model> models)
        {
            m_models = models;
            CollectionChanged?.Invoke(m_document, EventArgs.Empty);
        }

        private static IEnumerable<ModelGeometry> GetGeometries(IEnumerable<ModelItem> items)
        {
            return items.SelectMany(i => i.DescendantsAndSelf).Where(i => i.HasGeometry).Select(i => i.Geometry);
        }
    }

    public class DocumentCurrentSelection
    {
        private readonly Document m_document;

        internal DocumentCurrentSelection(Document document)
        {
            m_document = document;
        }

        /// <summary>Raised with the document as sender.</summary>
        public event EventHandler Changed;

        public ModelItemCollection SelectedItems { get; } = new ModelItemCollection();

        public void Clear() => CopyFrom(new ModelItem[0]);

        public void AddRange(IEnumerable<ModelItem> items) => CopyFrom(SelectedItems.Concat(items).ToList());

        public void CopyFrom(IEnumerable<ModelItem> items)
        {
            var selected = items.ToList();
            SelectedItems.Clear();
            SelectedItems.AddRange(selected);
            Changed?.Invoke(m_document, EventArgs.Empty);
        }
    }

    public class DocumentCurrentViewpoint
    {
        public Viewpoint Value { get; private set; } = new Viewpoint();

        public void CopyFrom(Viewpoint viewpoint) => Value = viewpoint.CreateCopy();
    }

    public enum ImageGenerationStyle { Spartan }

    [Flags]
    public enum ViewRedrawRequests { Render = 1, Overlay = 2 }

    public class View
    {
        private readonly Document m_document;

        internal View(Document document)
        {
            m_document = document;
        }

        /// <summary>
        /// Width and Height are fixed at 800 by 600 pixels here, while Navisworks reports the size
        /// of the view on screen.
        /// </summary>
        public int Width { get; } = 800;

        public int Height { get; } = 600;

        internal InwClippingPlaneColl2 ClipPlanes { get; } = new InwClippingPlaneColl2();

        /// <summary>The clip planes set through the COM bridge, as JSON.</summary>
        public string GetClippingPlanes()
        {
            return new JavaScriptSerializer().Serialize(new
            {
                Enabled = ClipPlanes.Any(p => p.Enabled),
                Planes = ClipPlanes.Where(p => p.Plane != null).Select(p => new
                {
                    p.Enabled,
                    p.Plane.Distance,
                    Normal = new[] { p.Plane.Normal.X, p.Plane.Normal.Y, p.Plane.Normal.Z }
                })
            });
        }

        // Nothing is rendered: the picture is blank.
        public Bitmap GenerateImage(ImageGenerationStyle style, int width, int height, bool useViewAspect) => new Bitmap(width, height);

        // Items have no extents here, so the camera stays where it is.
        public void FocusOnCurrentSelection()
        {
        }

        public void LookFromFrontRightTop()
        {
            var viewpoint = m_document.CurrentViewpoint.Value.CreateCopy();
            viewpoint.AlignUp(new Vector3D(-1, 1, 2));
            viewpoint.AlignDirection(new Vector3D(-1, 1, -1));
            m_document.CurrentViewpoint.CopyFrom(viewpoint);
        }

        /// <summary>
        /// This stub ignores the requests and draws nothing, whereas Navisworks queues a redraw of
        /// the view.
        /// </summary>
        public void RequestDelayedRedraw(ViewRedrawRequests requests)
        {
        }
    }

    public class SavedItem
    {
        public string DisplayName { get; set; }

        public Guid Guid { get; set; } = Guid.NewGuid();
    }

    public class GroupItem : SavedItem
    {
        public List<SavedItem> Children { get; } = new List<SavedItem>();
    }
}
