using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Cyritor.Helper;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.ViewModels;
using Color = Autodesk.Revit.DB.Color;

namespace Cyritor.Revit.General;

public static class RevitGetter
{
  private static readonly Type[] s_nonModelTypes =
  {
      typeof(BasePoint), typeof(DetailCurve), typeof(Dimension), typeof(Family), typeof(GraphicsStyle),
      typeof(Level), typeof(ModelCurve), typeof(Phase), typeof(PrintSetting), typeof(ProjectInfo),
      typeof(ReferencePlane), typeof(Sketch), typeof(SketchPlane), typeof(TextNote), typeof(ViewDrafting),
      typeof(ViewPlan), typeof(ViewSheet), typeof(Viewport), typeof(WallType)
  };

  #region Component methods

  /// <summary>
  /// Picks components in the Revit 3D view.
  /// </summary>
  /// <param name="app"></param>
  /// <returns></returns>
  public static IReadOnlyList<Component> PickComponents(UIApplication app)
  {
    UIDocument uiDoc = app.ActiveUIDocument;

    List<Component> components = new List<Component>();
    try
    {
      IList<Reference> refElements =
        uiDoc.Selection.PickObjects(ObjectType.Element, "Please pick some components.");

      Document doc = uiDoc.Document;
      foreach (Reference refElement in refElements)
      {
        Element element = doc.GetElement(refElement);
        if (s_nonModelTypes.Contains(element.GetType()))
        {
          continue;
        }
        Component component = new()
        {
          Name = element.Name,
          IfcGuid = GetIfcGuid(element)
        };
        components.Add(component);
      }
    }
    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
    {
      return Array.Empty<Component>();
    }
    return components.AsReadOnly();
  }

  /// <summary>
  /// Gets the viewpoint from the active Revit view and its selection state.
  ///
  /// The viewpoint is taken from the active Revit view, if it is a 3D view.
  ///
  /// The visual states are taken from the current selection
  /// </summary>
  /// <param name="app"></param>
  /// <returns></returns>
  public static Viewpoint? GetViewpoint(UIApplication app)
  {
    UIDocument uiDoc = app.ActiveUIDocument;
    if (uiDoc is null)
    {
      return null;
    }

    Document doc = uiDoc.Document;

    // only 3D views are supported
    if (uiDoc.ActiveView.ViewType != ViewType.ThreeD)
    {
      string caption = CyritorViewModel.LanguageResource["Error"] as string;
      string text = CyritorViewModel.LanguageResource["ErrorMessage"] as string;
      TaskDialog.Show(caption, text);
      return null;
    }

    View3D view3D = uiDoc.ActiveView as View3D;

    // get orthogonal or perspective viewpoint
    Viewpoint? viewpoint = view3D.IsPerspective ? GetPerspectiveViewpoint(uiDoc) : GetOrthogonalViewpoint(uiDoc);

    if (viewpoint is null)
    {
      return null;
    }

    // Revit specific import infos
    viewpoint.CreatingTool = app.Application.VersionName;

    List<string> shownComponentIds = GetShownComponentIds(doc);
    List<string> hiddenComponentIds = GetHiddenComponentIds(doc);

    viewpoint.Visibility = shownComponentIds.Count() > hiddenComponentIds.Count();
    viewpoint.VisualStates = new();
    viewpoint.VisualStates.SelectedGlobalIds = GetSelectedComponentIds(app);
    viewpoint.VisualStates.VisbilityExceptionGlobalIds = viewpoint.Visibility ? hiddenComponentIds : shownComponentIds;

    GetRevitSnapshot(doc, ref viewpoint);

    return viewpoint;
  }

  public static List<string> GetShownComponentIds(Document doc)
  {
    return new FilteredElementCollector(doc, doc.ActiveView.Id).WhereElementIsNotElementType()
      .WhereElementIsViewIndependent().Select(e => GetIfcGuid(e)).ToList();
  }

  public static List<string> GetHiddenComponentIds(Document doc)
  {
    return
      new FilteredElementCollector(doc).WhereElementIsNotElementType().WhereElementIsViewIndependent().Where(e =>
          e.IsHidden(doc.ActiveView) || !doc.ActiveView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id))
        .Select(e => GetIfcGuid(e)).ToList();
  }

  /// <summary>
  /// Highlights the components in the Revit 3D view.
  /// </summary>
  /// <param name="componentIds">list of IFC global ids</param>
  /// <param name="app"></param>
  public static void HighlightComponents(IList<string> componentIds, UIApplication app)
  {
    UIDocument uiDoc = app.ActiveUIDocument;

    if (uiDoc == null || componentIds == null ||
        componentIds.Any() == false)
    {
      return;
    }

    ClearSelectedElements(uiDoc);

    List<ElementId> elementIds = GetElementIds(componentIds, uiDoc.Document);
    if (elementIds.Any())
    {
      uiDoc.Selection.SetElementIds(elementIds);
    }
  }

  /// <summary>
  /// Converts IfcGuids of viewpoint components to Revit element ids.
  /// </summary>
  /// <param name="ifcGuids">List of IfcGuids.</param>
  /// <param name="doc"></param>
  /// <returns></returns>
  public static List<ElementId> GetElementIds(IList<string> ifcGuids, Document doc)
  {
    List<ElementId> ids = new();
    var componentDictionary = new FilteredElementCollector(doc).WhereElementIsNotElementType()
      .Where(e => e.Category != null && e.Category.HasMaterialQuantities).ToLookup(e => GetIfcGuid(e))
      .Where(x => x.Key != null).ToDictionary(x => x.Key, x => x.Last());
    foreach (string ifcGuid in ifcGuids)
    {
      if (ifcGuid != null && componentDictionary.ContainsKey(ifcGuid))
      {
        ids.Add(componentDictionary[ifcGuid].Id);
      }
    }
    return ids;
  }

  /// <summary>
  /// Gets IfcGuids of all selected elements in the active Revit view.
  /// </summary>
  /// <param name="app"></param>
  /// <returns></returns>
  public static List<string> GetSelectedComponentIds(UIApplication app)
  {
    UIDocument uiDoc = app.ActiveUIDocument;
    if (uiDoc == null)
    {
      return new List<string>();
    }

    Document doc = uiDoc.Document;
    return uiDoc.Selection.GetElementIds()
      .Select(i => doc.GetElement(i))
      .Where(e => e.Category != null && e.Category.HasMaterialQuantities)
      .Select(e => GetIfcGuid(e))
      .ToList();
  }

  /// <summary>
  /// Changes the current view to the latest isometric camera view.
  /// </summary>
  /// <param name="app"></param>
  public static void SetIsometricView(UIApplication app)
  {
    UIDocument uiDoc = app.ActiveUIDocument;
    if (uiDoc == null)
    {
      return;
    }

    IEnumerable<View3D> views = Get3DViews(uiDoc.Document).Where(v => !v.IsTemplate && !v.IsPerspective);

    if (views.Any())
    {
      uiDoc.RequestViewChange(views.Last());
    }
  }

  #endregion

  #region Geometry methods

  /// <summary>
  /// Gets the Revit color from a color string.
  /// </summary>
  /// <remarks>
  /// The Revit color is needed to highlight a component in the Revit application.
  /// </remarks>
  /// <param name="colorString">Color string, e.g. "#FF00FF"</param>
  /// <returns>Revit color</returns>
  public static Color GetRevitColor(this string colorString)
  {
    if (string.IsNullOrEmpty(colorString))
    {
      return Color.InvalidColorValue;
    }

    byte[] colorBytes = StringToByteArray(colorString.Replace("#", ""));
    if (colorBytes.Length == 3 || colorBytes.Length == 4)
    {
      return new Color(colorBytes[0], colorBytes[1], colorBytes[2]);
    }
    return Color.InvalidColorValue;
  }

  /// <summary>
  /// Converts an hex string to a byte array.
  /// </summary>
  /// <param name="hex">Hex string.</param>
  /// <returns>Byte array.</returns>
  public static byte[] StringToByteArray(string hex)
  {
    return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
  }

  #endregion

  #region Revit methods

  /// <summary>
  /// Closes the Revit model.
  /// </summary>
  public static void CloseDocument(UIApplication app)
  {
    RevitCommandId closeModel =
      RevitCommandId.LookupPostableCommandId(PostableCommand.CloseInactiveProject);
    app.PostCommand(closeModel);
  }

  /// <summary>
  /// Sets the name of the components depending on the ifc guids.
  /// The element has to get its data from the document.
  /// </summary>
  /// <param name="components">Collection of Cyritor.Models.Component.</param>
  /// <param name="doc">The Revit document.</param>
  public static void SetComponentNames(HashSet<Component> components, Document doc)
  {
    var elementsByIfcGuid = new Dictionary<string, Element>();
    Category category = Category.GetCategory(doc, BuiltInCategory.OST_Levels);

    foreach (Element element in new FilteredElementCollector(doc).WhereElementIsNotElementType())
    {
      if (category != null)
      {
        if (element.Category?.Id != null && element.Category.Id == category.Id)
        {
          continue;
        }
      }
      try
      {
        string ifcGuid = GetIfcGuid(element);
        if (!string.IsNullOrEmpty(ifcGuid))
        {
          elementsByIfcGuid[ifcGuid] = element;
        }
      }
      catch (AccessViolationException av)
      {
        Log.Warning($"SetComponentNames: skipped element (AccessViolation): {av.Message}");
      }
      catch (InvalidOperationException io)
      {
        Log.Warning($"SetComponentNames: skipped element (InvalidOperation): {io.Message}");
      }
      catch (ArgumentException ax)
      {
        Log.Warning($"SetComponentNames: skipped element (ArgumentException): {ax.Message}");
      }
      catch (Autodesk.Revit.Exceptions.InternalException ie)
      {
        // IfcGUID parameter is unavailable for this element; skip it gracefully.
        Log.Warning($"SetComponentNames: skipped element (Revit InternalException, IfcGUID unavailable): {ie.Message}");
      }
      catch (Exception e)
      {
        Log.Warning($"SetComponentNames: skipped element (Exception): {e.Message}");
      }
    }

    foreach (Component component in components)
    {
      if (elementsByIfcGuid.TryGetValue(component.IfcGuid, out Element element))
      {
        component.Name = element.Name;
      }
    }
  }

  /// <summary>
  /// Gets the path of a png file created with the Autodesk Revit API.
  /// </summary>
  /// <param name="doc">The current Revit document.</param>
  /// <returns>Path of the png file.</returns>
  public static string GetPNGFileFromCurrentView(Document doc)
  {
    try
    {
      string filePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      filePath = Path.ChangeExtension(filePath, ".png");

      ImageExportOptions imageOptions = new()
      {
        FilePath = filePath,
        HLRandWFViewsFileType = ImageFileType.PNG,
        ShadowViewsFileType = ImageFileType.PNG,
        ExportRange = ExportRange.VisibleRegionOfCurrentView,
        ZoomType = ZoomFitType.FitToPage,
        ImageResolution = ImageResolution.DPI_72,
        PixelSize = 1000
      };
      doc.ExportImage(imageOptions);
      return filePath;
    }
    catch (Exception e)
    {
      string caption = CyritorViewModel.LanguageResource["Error"] as string;
      TaskDialog.Show(caption, "exception: " + e);
      return string.Empty;
    }
  }

  /// <summary>
  /// Gets the path of a pdf file created with the Autodesk Revit API.
  /// </summary>
  /// <param name="doc">The current Revit document.</param>
  /// <returns>Path of the pdf file.</returns>
  public static string GetPDFFileFromCurrentView(Document doc)
  {
    string filePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    filePath = Path.ChangeExtension(filePath, ".pdf");

    PrintManager printManager = doc.PrintManager;
    if (printManager.IsVirtual != VirtualPrinterType.AdobePDF)
    {
      return string.Empty;
    }

    printManager.PrintToFile = true;
    printManager.CombinedFile = true;
    printManager.PrintToFileName = filePath;
    if (printManager.SubmitPrint())
    {
      return filePath;
    }
    return string.Empty;
  }

  /// <summary>
  /// Gets the path of a dwg file created with the Autodesk Revit API.
  /// </summary>
  /// <param name="doc">The current Revit document.</param>
  /// <returns>Path of the dwg file.</returns>
  public static string GetDWGFileFromCurrentView(Document doc)
  {
    try
    {
      string directory = Path.GetTempPath();
      string name = Path.GetRandomFileName();
      name = Path.GetFileNameWithoutExtension(name);

      ElementId[] views = new ElementId[] { doc.ActiveView.Id };
      DWGExportOptions dwgExportOptions = new DWGExportOptions();
      dwgExportOptions.Colors = ExportColorMode.TrueColorPerView;

      if (doc.Export(directory, name, views, dwgExportOptions))
      {
        return Path.Combine(directory, name + ".dwg");
      }
      return string.Empty;
    }
    catch (Exception e)
    {
      string caption = CyritorViewModel.LanguageResource["Error"] as string;
      TaskDialog.Show(caption, "exception: " + e);
      return string.Empty;
    }
  }

  /// <summary>
  /// Gets the path of a dxf file created with the Autodesk Revit API.
  /// </summary>
  /// <param name="doc">The current Revit document.</param>
  /// <returns>Path of the dxf file.</returns>
  public static string GetDXFFileFromCurrentView(Document doc)
  {
    try
    {
      string directory = Path.GetTempPath();
      string name = Path.GetRandomFileName();
      name = Path.GetFileNameWithoutExtension(name);

      ElementId[] views = new ElementId[] { doc.ActiveView.Id };
      if (doc.Export(directory, name, views, new DXFExportOptions()))
      {
        return Path.Combine(directory, name + ".dxf");
      }
      return string.Empty;
    }
    catch (Exception e)
    {
      string caption = CyritorViewModel.LanguageResource["Error"] as string;
      TaskDialog.Show(caption, "exception: " + e);
      return string.Empty;
    }
  }

  /// <summary>
  /// Gets the names and options of the available IFC export configurations.
  /// </summary>
  /// <returns>List of IfcConfigInfo models.</returns>
  public static IReadOnlyList<IfcConfigInfo> GetIFCExportConfigurationInfos()
  {
    List<IfcConfigInfo> ifcConfigInfos = new();
    BIM.IFC.Export.UI.IFCExportConfigurationsMap configurationsMap = new();
    configurationsMap.AddOrReplace(BIM.IFC.Export.UI.IFCExportConfiguration.GetInSession());
    configurationsMap.AddSavedConfigurations();
    configurationsMap.AddBuiltInConfigurations();
    foreach (BIM.IFC.Export.UI.IFCExportConfiguration config in configurationsMap.Values)
    {
      bool exportLinkedFiles = config.ExportLinkedFiles != default;
      ifcConfigInfos.Add(new IfcConfigInfo()
      {
        Name = config.Name,
        ExportLinkedFiles = exportLinkedFiles
      });
    }
    return ifcConfigInfos;
  }

  /// <summary>
  /// Gets the Revit document infos linked with the given Revit model.
  /// </summary>
  /// <param name="doc">Current Revit document.</param>
  /// <returns>List of Revit document Infos</returns>
  public static IReadOnlyList<RevitDocInfo> GetLinkedFileInfos(Document doc)
  {
    List<RevitDocInfo> infos = new();
    using FilteredElementCollector collector = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_RvtLinks)
        .OfClass(typeof(RevitLinkType));
    if (collector.ToElements().Any())
    {
      foreach (RevitLinkType rvtLink in collector.ToElements())
      {
        rvtLink.GetLinkedFileStatus();
        Element link = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_RvtLinks)
            .OfClass(typeof(RevitLinkInstance))
            .Where(x => x.GetTypeId() == rvtLink.Id)
            .FirstOrDefault();
        if (link != null)
        {
          string name = GetLinkedFileName(link.Name);
          if (!string.IsNullOrEmpty(name))
          {
            infos.Add(new RevitDocInfo()
            {
              Name = name,
              IsProject = false
            });
          }
        }
      }
    }
    return infos;
  }
  #endregion

  #region Private methods

  private static string GetLinkedFileName(string origin)
  {
    var split = origin.Split(':');
    if (split.Any())
    {
      return Path.GetFileNameWithoutExtension(split[0].TrimEnd(' '));
    }
    return string.Empty;
  }

  private static IEnumerable<View3D> Get3DViews(Document doc)
  {
    return new FilteredElementCollector(doc).OfClass(typeof(View3D)).Select(element => element as View3D);
  }

  private static string GetRvtFilePath(string modelPath)
  {
    return Path.ChangeExtension(modelPath, ".rvt");
  }

  private static Viewpoint? GetOrthogonalViewpoint(UIDocument uiDoc)
  {
    Document doc = uiDoc.Document;
    View3D view3D = doc.ActiveView as View3D;
    if (view3D is null || view3D.IsPerspective)
    {
      return null;
    }

    UIView uiView = uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == view3D.Id);
    if (uiView is null)
    {
      return null;
    }

    IList<XYZ> zoomCorners = uiView.GetZoomCorners();
    XYZ corner = zoomCorners[0];
    XYZ oppositeCorner = zoomCorners[1];
    XYZ center = (corner + oppositeCorner) / 2;

    XYZ betweenCorners = corner - oppositeCorner;
    double cameraFactor = corner.DistanceTo(oppositeCorner) / 2 * Math.Sin(betweenCorners.AngleTo(view3D.RightDirection));

    ViewOrientation3D orientation = RevitConverter.ConvertBasePoint(doc, center, view3D.ViewDirection,
      view3D.UpDirection, false);

    Viewpoint viewpoint = new()
    {
      CameraType = CameraType.Orthogonal
    };

    if (orientation is not null)
    {
      viewpoint.CameraViewpoint = RevitConverter.GetVectorD3(orientation.EyePosition);
      viewpoint.CameraDirection = Vector3.Normalize(RevitConverter.GetVector(orientation.ForwardDirection.Negate()));
      viewpoint.CameraUpVector = Vector3.Normalize(RevitConverter.GetVector(orientation.UpDirection));
    }

    viewpoint.CameraFactor = RevitConverter.ToMeters(cameraFactor);
    return viewpoint;
  }

  private static Viewpoint? GetPerspectiveViewpoint(UIDocument uiDoc)
  {
    Document doc = uiDoc.Document;
    View3D view3D = doc.ActiveView as View3D;
    if (view3D is null || !view3D.IsPerspective)
    {
      return null;
    }

    ViewOrientation3D orientation = RevitConverter.ConvertBasePoint(doc, view3D.Origin, view3D.ViewDirection,
      view3D.UpDirection, false);

    Viewpoint viewpoint = new()
    {
      CameraType = CameraType.Perspective,
      CameraFactor = 45.0
    };

    if (orientation is not null)
    {
      viewpoint.CameraViewpoint = RevitConverter.GetVectorD3(orientation.EyePosition);
      viewpoint.CameraUpVector = Vector3.Normalize(RevitConverter.GetVector(orientation.UpDirection));
      viewpoint.CameraDirection = Vector3.Normalize(RevitConverter.GetVector(orientation.ForwardDirection.Negate()));
    }

    return viewpoint;
  }

  private static void ClearSelectedElements(UIDocument uiDoc)
  {
    if (uiDoc.Selection.GetElementIds().Any())
    {
      List<ElementId> elementIds = new()
      {
        ElementId.InvalidElementId
      };
      uiDoc.Selection.SetElementIds(elementIds);
    }
  }

  /// <summary>
  /// Exports a png snapshot of the current view and stores its path in the viewpoint.
  /// </summary>
  /// <param name="doc">The current Revit document.</param>
  /// <param name="viewpoint">The viewpoint that receives the snapshot path.</param>
  private static void GetRevitSnapshot(Document doc, ref Viewpoint viewpoint)
  {
    try
    {
      string tempFile = Path.Combine(Path.GetTempPath(), "Cyritor", Path.GetRandomFileName() + ".png");
      Directory.CreateDirectory(Path.GetDirectoryName(tempFile));

      ImageExportOptions imageOptions = new ImageExportOptions()
      {
        FilePath = tempFile,
        HLRandWFViewsFileType = ImageFileType.PNG,
        ShadowViewsFileType = ImageFileType.PNG,
        ExportRange = ExportRange.VisibleRegionOfCurrentView,
        ZoomType = ZoomFitType.FitToPage,
        ImageResolution = ImageResolution.DPI_72,
        PixelSize = 1000
      };
      doc.ExportImage(imageOptions);
      viewpoint.SnapShot = tempFile;
    }
    catch (Exception e)
    {
      string caption = CyritorViewModel.LanguageResource["Error"] as string;
      TaskDialog.Show(caption, "exception: " + e);
    }
  }

  /// <summary>
  /// Gets the IfcGuid from an element
  /// </summary>
  /// <param name="element">Revit element.</param>
  /// <returns>IfcGuid as string.</returns>
  private static string GetIfcGuid(Element element)
  {
    if (element is null)
    {
      return string.Empty;
    }

    Parameter parameter = element.LookupParameter("IfcGUID");
    if (parameter is not null)
    {
      return parameter.AsString();
    }

    Guid exportId = ExportUtils.GetExportId(element.Document, element.Id);
    return IfcGuid.ToIfcGuid(exportId);
  }
  #endregion
}
