/*
 * Handles a Revit external event that opens a saved issue viewpoint as a named 3D view and can
 * then restyle the elements in that view. Execute reads the camera type of SelectedViewpoint and
 * builds a view name from the type prefix and the cleaned IssueTitle. It then finds a 3D view with
 * that name or creates one inside a transaction, sets its orientation and makes it the active
 * view. When the static CurrentViewpointVisualMode is Custom and the viewpoint carries
 * VisualStates, the view is reset and then given color, transparency, hide or isolate, and
 * highlight steps, each in its own transaction. SelectedViewpoint and IssueTitle must be set
 * before the event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Cyritor.Models;
using Cyritor.Revit.Entry;
using Cyritor.Revit.General;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.ViewModels;

namespace Cyritor.Revit.ExternalEventHandler;
public class ShowViewpointEventHandler : IExternalEventHandler
{
    /// <summary>
    /// Upper bound applied to the generated view name; longer names are cut to this many
    /// characters.
    /// </summary>
    private const int MaxViewNameLength = 128;
    /// <summary>
    /// The two Open texts name the transactions, and the two View texts are the prefixes that tell
    /// perspective and orthogonal views apart by name.
    /// </summary>
    private static string EvsazoOpenPerspectiveView => "Open Cyritor perspective view";
    private static string EvsazoOpenOrthogonalView => "Open Cyritor orthogonal view";
    private static string EvsazoOrthogonalView => "EvsazoOrthogonalView";
    private static string EvsazoPerspectiveView => "EvsazoPerspectiveView";
    /// <summary>
    /// Static, so one mode setting is shared by every handler instance.
    /// </summary>
    public static ViewpointVisualMode CurrentViewpointVisualMode { get; set; }
    public Viewpoint? SelectedViewpoint { get; set; }
    public string? IssueTitle { get; set; }
    /// <summary>
    /// Revit calls this when the external event is raised; it returns quietly when no document is
    /// active.
    /// </summary>
    public void Execute(UIApplication app)
    {
        UIDocument? uiDoc = app.ActiveUIDocument;
        if (uiDoc == null)
            return;

        // Get type of camera
        var isPerspectiveView = SelectedViewpoint!.CameraType == CameraType.Perspective;
        // Show viewpoint
        ShowViewpoint(uiDoc, isPerspectiveView);
        // Update view
        if (CurrentViewpointVisualMode == ViewpointVisualMode.Custom && SelectedViewpoint.VisualStates != null)
            ShowElements(app);
        // Runs after the optional restyling, so the views are redrawn with both the new camera and
        // the overrides.
        uiDoc.UpdateAllOpenViews();
    }
    /// <summary>
    /// Gives Revit the name of this external event handler.
    /// </summary>
    public string GetName()
    {
        return "Show viewpoint.";
    }

    #region ShowViewpoint

    /// <summary>
    /// Builds the view name and passes it to the camera-specific method. For example, the title
    /// "Wall #3 crack!" becomes "Wall#3crack" and gives "EvsazoPerspectiveView-Wall#3crack". The
    /// same issue and camera type therefore reuse one view.
    /// </summary>
    private void ShowViewpoint(UIDocument uiDoc, bool isPerspectiveView)
    {
        var viewName = isPerspectiveView ? EvsazoPerspectiveView : EvsazoOrthogonalView;
        viewName += "-" + ReplaceSpecialChar(IssueTitle!).TrimEnd();
        // Restrict to max. view name length
        if (viewName.Length > MaxViewNameLength)
            viewName = viewName[..MaxViewNameLength].TrimEnd();

        if (isPerspectiveView)
            ShowPerspectiveViewpoint(uiDoc, viewName);
        else
            ShowOrthogonalViewpoint(uiDoc, viewName);
    }
    /// <summary>
    /// Opens or creates an isometric 3D view for a parallel camera, orients it, activates it and
    /// zooms it to the viewpoint's camera factor.
    /// </summary>
    private void ShowOrthogonalViewpoint(UIDocument uiDoc, string viewName)
    {
        var doc = uiDoc.Document;

        // Convert into revit coordinates
        var direction = SelectedViewpoint!.CameraDirection.GetRevitXYZ();
        var up = SelectedViewpoint.CameraUpVector.GetRevitXYZ();
        var viewPoint = SelectedViewpoint.CameraViewpoint.GetRevitXYZ();
        ViewOrientation3D? viewOrientation3D = null;
        try
        {
            // Only the two Revit argument exceptions are turned into the localized dialog; any
            // other exception from the conversion is not caught here.
            viewOrientation3D = RevitConverter.ConvertBasePoint(doc, viewPoint, direction, up);
        }
        catch (Exception ex) when (ex is Autodesk.Revit.Exceptions.ArgumentOutOfRangeException
            or Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
        {
            var title = CyritorViewModel.LanguageResource["Error"] as string;
            var msg = CyritorViewModel.LanguageResource["InvalidViewpoint"] as string;
            TaskDialog.Show(title, msg);
            return;
        }

        View3D? evsazoView = null;
        var views = Get3DViews(doc);
        // The name match ignores case, so a title that differs only in case reuses the same view.
        if (views.Any(o => o.Name.Equals(viewName, StringComparison.InvariantCultureIgnoreCase)))
        {
            evsazoView = views.First(o => o.Name.Equals(viewName, StringComparison.InvariantCultureIgnoreCase));
        }

        using (var trans = new Transaction(doc))
        {
            // All view changes share one transaction, so a failure leaves neither a new view nor a
            // half-set orientation behind.
            trans.Start(EvsazoOpenOrthogonalView);
            try
            {
                if (evsazoView == null)
                {
                    // Create view family element
                    evsazoView = View3D.CreateIsometric(doc, GetFamilyViews(doc).First().Id);
                    evsazoView.Name = viewName;
                }
                else
                {
                    // Clears any temporary hide or isolate left on a reused view, so an earlier
                    // viewpoint's state does not carry over.
                    evsazoView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                }

                evsazoView.SetOrientation(viewOrientation3D);

                evsazoView.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).Set(4);

                trans.Commit();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                trans.RollBack();
                // Returning here means the view is never activated or zoomed after a failed
                // transaction.
                return;
            }
        }
        //Open View
        uiDoc.ActiveView = evsazoView;

        // Calculate point one and two for zooming
        var factor = SelectedViewpoint.CameraFactor.ToFeet();
        // Builds a square of side 2 × factor around the view origin: point1 is factor up and
        // factor left, and point2 is factor down and factor right. With a factor of 10 ft, the
        // corners lie 10 ft from the origin along each axis.
        var point1 = uiDoc.ActiveView.Origin.Add(uiDoc.ActiveView.UpDirection.Multiply(factor))
            .Subtract(uiDoc.ActiveView.RightDirection.Multiply(factor));
        var point2 = uiDoc.ActiveView.Origin.Subtract(uiDoc.ActiveView.UpDirection.Multiply(factor))
            .Add(uiDoc.ActiveView.RightDirection.Multiply(factor));

        // Only an open UI view with the new view's id is zoomed; if none is found, the
        // null-conditional skips the zoom.
        uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == evsazoView.Id)?.ZoomAndCenterRectangle(point1, point2);

        uiDoc.UpdateAllOpenViews();
    }
    /// <summary>
    /// Works like the orthogonal path but creates a perspective view. It also sets the
    /// field-of-view parameter where present and turns the crop box off, and it does no zoom step.
    /// </summary>
    private void ShowPerspectiveViewpoint(UIDocument uiDoc, string viewName)
    {
        var doc = uiDoc.Document;

        // Convert into revit coordinates
        var direction = SelectedViewpoint!.CameraDirection.GetRevitXYZ();
        var up = SelectedViewpoint.CameraUpVector.GetRevitXYZ();
        var viewPoint = SelectedViewpoint.CameraViewpoint.GetRevitXYZ();
        ViewOrientation3D? viewOrientation3D = null;
        try
        {
            viewOrientation3D = RevitConverter.ConvertBasePoint(doc, viewPoint, direction, up);
        }
        catch (Exception ex) when (ex is Autodesk.Revit.Exceptions.ArgumentOutOfRangeException
            or Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
        {
            var title = CyritorViewModel.LanguageResource["Error"] as string;
            var msg = CyritorViewModel.LanguageResource["InvalidViewpoint"] as string;
            TaskDialog.Show(title, msg);
            return;
        }

        View3D? evsazoView = null;
        var views = Get3DViews(doc);
        if (views.Any(o => o.Name.Equals(viewName, StringComparison.InvariantCultureIgnoreCase)))
        {
            evsazoView = views.First(o => o.Name.Equals(viewName, StringComparison.InvariantCultureIgnoreCase));
        }

        using (var trans = new Transaction(doc))
        {
            trans.Start(EvsazoOpenPerspectiveView);
            // Any exception from creation, naming or parameter setting rolls back this
            // transaction, and the view is then not activated.
            try
            {
                if (evsazoView == null)
                {
                    // Create view family element
                    evsazoView = View3D.CreatePerspective(doc, GetFamilyViews(doc).First().Id);
                    evsazoView.Name = viewName;
                }
                else
                {
                    evsazoView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                }

                // Set camera
                evsazoView.SetOrientation(viewOrientation3D);

                // Set field of view
                if (evsazoView.get_Parameter(BuiltInParameter.VIEWER_PERSPECTIVE_FIELD_OF_VIEW).HasValue)
                    evsazoView.get_Parameter(BuiltInParameter.VIEWER_PERSPECTIVE_FIELD_OF_VIEW)
                        .Set(0);

                // Set clipping
                evsazoView.CropBoxActive = false;
                evsazoView.CropBoxVisible = false;

                // Level of Detail
                evsazoView.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).Set(4);

                trans.Commit();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                trans.RollBack();
                return;
            }
        }
        //Open View
        uiDoc.ActiveView = evsazoView;
    }

    #endregion ShowViewpoint

    #region Helper

    /// <summary>
    /// Runs against the document's active view, which ShowViewpoint has just switched to when it
    /// succeeded. The steps run in order: reset, colors, transparency, visibility, and finally
    /// highlighting. Each step commits or rolls back on its own, so one failing step does not stop
    /// the later ones.
    /// </summary>
    private void ShowElements(UIApplication app)
    {
        // Initialize view
        InitializeView(app);

        // Set colors
        SetElementColors(SelectedViewpoint!.VisualStates.ColorGroups, app);
        // Set transparent
        SetTransparentOfElements(SelectedViewpoint!.VisualStates.TransparentGlobalIds, app);
        // Set visibility
        if (SelectedViewpoint.Visibility)
            HideElements(SelectedViewpoint.VisualStates.VisbilityExceptionGlobalIds, app);
        else
            ShowElements(SelectedViewpoint.VisualStates.VisbilityExceptionGlobalIds, app);
        // Highlight elements
        RevitGetter.HighlightComponents(SelectedViewpoint.VisualStates.SelectedGlobalIds.ToList(), app);
    }
    /// <summary>
    /// Resets the selection and unhides everything before any override is applied.
    /// </summary>
    private void InitializeView(UIApplication app)
    {
        // Clear selection
        ClearSelection(app);
        // Show all
        ShowAllElements(app.ActiveUIDocument.Document);
    }
    private void ShowAllElements(Document doc)
    {
        var view = doc.ActiveView;
        // Collects every non-type, view-independent element, so elements hidden in this view by a
        // previous viewpoint become visible again.
        var ids = new FilteredElementCollector(doc)
            .WhereElementIsNotElementType()
            .WhereElementIsViewIndependent()
            .ToElementIds();

        using (var trans = new Transaction(doc))
        {
            trans.Start("ShowAllElements");
            try
            {
                view.UnhideElements(ids);
                trans.Commit();
            }
            catch (Exception)
            {
                trans.RollBack();
            }
        }
    }
    /// <summary>
    /// Replaces the current selection with a list that holds only InvalidElementId.
    /// </summary>
    private void ClearSelection(UIApplication app)
    {
        var uiDoc = app.ActiveUIDocument;
        var ids = new List<ElementId>();
        ids.Add(ElementId.InvalidElementId);
        uiDoc.Selection.SetElementIds(ids);
    }
    /// <summary>
    /// Gives each group's elements a solid surface foreground pattern in the group's color in the
    /// active view. Null or empty groups are skipped.
    /// </summary>
    private void SetElementColors(IReadOnlyList<ComponentsColorGroup>? colorGroups, UIApplication app)
    {
        if (colorGroups == null || !colorGroups.Any())
            return;

        var doc = app.ActiveUIDocument.Document;
        var view = doc.ActiveView;

        var fillPatterns = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement));

        using (var trans = new Transaction(doc))
        {
            trans.Start("SetElementColor");

            try
            {
                // The solid fill pattern is looked up by its displayed name, which depends on the
                // add-in language. If no pattern matches, First() throws, the catch rolls back,
                // and no colors are applied.
                var solidFillName = AppMain.Instance.Language == Language.English
                    ? "<Solid fill>"
                    : "<Flächenfüllung>";
                var solidFillPattern = fillPatterns.Cast<FillPatternElement>().First(x =>
                    x.GetFillPattern().Name.Equals(solidFillName, StringComparison.InvariantCultureIgnoreCase));

                foreach (var colorGroup in colorGroups)
                {
                    if (colorGroup.ComponentGlobalIds == null || !colorGroup.ComponentGlobalIds.Any())
                        continue;
                    // The null-forgiving operator assumes every non-empty group carries a color; a
                    // null color throws, and the whole color transaction is rolled back.
                    var revitColor = colorGroup.Color!.GetRevitColor();
                    // Get element ids
                    var elementIds = RevitGetter.GetElementIds(colorGroup.ComponentGlobalIds.ToList(), app.ActiveUIDocument.Document);
                    foreach (var elementId in elementIds)
                    {
                        var overrideGraphicSettings = new OverrideGraphicSettings();
                        overrideGraphicSettings.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                        overrideGraphicSettings.SetSurfaceForegroundPatternColor(revitColor);
                        view.SetElementOverrides(elementId, overrideGraphicSettings);
                    }
                }

                trans.Commit();
            }
            catch (Exception)
            {
                trans.RollBack();
            }
        }
    }
    /// <summary>
    /// Sets a surface transparency of 70 on Revit's 0–100 scale for each element matched by global
    /// id in the active view.
    /// </summary>
    private void SetTransparentOfElements(IReadOnlyList<string>? globalIds, UIApplication app)
    {
        if (globalIds == null || !globalIds.Any())
            return;

        var doc = app.ActiveUIDocument.Document;

        using (var trans = new Transaction(doc))
        {
            trans.Start("SetTransparentOfElements");

            try
            {
                // Get element ids
                var elementIds = RevitGetter.GetElementIds(globalIds.ToList(), app.ActiveUIDocument.Document);
                foreach (var elementId in elementIds)
                {
                    var overrideGraphicSettings = new OverrideGraphicSettings();
                    overrideGraphicSettings.SetSurfaceTransparency(70);
                    doc.ActiveView.SetElementOverrides(elementId, overrideGraphicSettings);
                }
                trans.Commit();
            }
            catch (Exception)
            {
                trans.RollBack();
            }
        }
    }
    /// <summary>
    /// Hides the matched elements only temporarily, so DisableTemporaryViewMode on a later reuse of
    /// the view brings them back.
    /// </summary>
    private void HideElements(IReadOnlyList<string>? globalIds, UIApplication app)
    {
        if (globalIds == null || !globalIds.Any())
            return;

        var doc = app.ActiveUIDocument.Document;

        using (var trans = new Transaction(doc))
        {
            trans.Start("HideElements");

            try
            {
                // Get element ids
                var elementIds = RevitGetter.GetElementIds(globalIds.ToList(), app.ActiveUIDocument.Document);
                doc.ActiveView.HideElementsTemporary(elementIds);
                trans.Commit();
            }
            catch (Exception)
            {
                trans.RollBack();
            }
        }
    }
    /// <summary>
    /// This overload takes a list of ids. It isolates the matched elements temporarily, leaving
    /// every other element in the active view hidden until the temporary mode is cleared.
    /// </summary>
    private void ShowElements(IReadOnlyList<string>? globalIds, UIApplication app)
    {
        if (globalIds == null || !globalIds.Any())
            return;

        var doc = app.ActiveUIDocument.Document;

        using (var trans = new Transaction(doc))
        {
            trans.Start("ShowElements");

            try
            {
                // Get element ids
                var elementIds = RevitGetter.GetElementIds(globalIds.ToList(), app.ActiveUIDocument.Document);
                doc.ActiveView.IsolateElementsTemporary(elementIds);
                trans.Commit();
            }
            catch (Exception)
            {
                trans.RollBack();
            }
        }
    }

    /// <summary>
    /// The collector is lazy, so the Any and First calls on the result each scan the document
    /// again.
    /// </summary>
    private IEnumerable<View3D> Get3DViews(Document doc)
    {
        return new FilteredElementCollector(doc)
           .OfClass(typeof(View3D))
           .Select(element => element as View3D);
    }
    /// <summary>
    /// Restricts view family types to the three-dimensional family; the first such type is used
    /// when a new 3D view is created.
    /// </summary>
    private IEnumerable<ViewFamilyType> GetFamilyViews(Document doc)
    {
        return new FilteredElementCollector(doc)
           .OfClass(typeof(ViewFamilyType))
           .Select(element => element as ViewFamilyType)
           .Where(type => type!.ViewFamily == ViewFamily.ThreeDimensional);
    }
    private string ReplaceSpecialChar(string origin)
    {
        // Keeps only ASCII letters, digits, '#' and '_', and drops everything else, including
        // spaces and accented letters.
        return Regex.Replace(origin, @"[^0-9a-zA-Z\#_]", string.Empty);
    }

    #endregion Helper
}
