/*
 * Applies Cyritor viewpoints and selections to the Navisworks document. ShowViewpoint sets the
 * camera through the perspective or the orthographic builder, then applies visual states and
 * section planes when present. Visual states run in a fixed order: reset hidden flags, materials
 * and selection, then recolor, make items transparent, hide items, select, and finally hide
 * openings. Section planes go through the COM API bridge, while everything else uses the .NET API.
 * Model items are found by IFC guid through NWGetter or through AppMain's ComponentInfos.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using Autodesk.Navisworks.Api.Interop.ComApi;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using DalnoLor.Entry;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Viewpoint = Cyritor.Models.Viewpoint;

namespace DalnoLor.Utils
{
    public static class NWView
    {
        public static void ShowViewpoint(Document doc, Viewpoint viewpoint)
        {
            NWConverter.GetUnits(doc);
            // Any camera type other than Perspective is shown orthographically.
            if (viewpoint.CameraType == CameraType.Perspective)
            {
                ShowPerspectiveView(doc, viewpoint);
            }
            else
            {
                ShowOrthogonalView(doc, viewpoint);
            }

            // Visual states and sections are each optional; when one is null, the hidden flags,
            // colors or clipping planes already in the view stay as they are.
            if (viewpoint.VisualStates != null)
            {
                HandleVisualStates(doc, viewpoint);
            }

            if (viewpoint.Sections != null)
            {
                SetSections(viewpoint.Sections);
            }
        }

        public static void HighlightComponent(IEnumerable<ModelItem> modelItems)
        {
            UnselectComponents();
            // Always acts on the active document, and replaces the selection rather than extending
            // it.
            Application.ActiveDocument.CurrentSelection.AddRange(modelItems);
        }

        public static void OpenFiles(Document doc, IEnumerable<string> fileNames)
        {
            // The document is emptied before appending, so the files replace the current models
            // rather than adding to them.
            if (!doc.IsClear)
            {
                doc.Clear();
            }

            if (doc.TryAppendFiles(fileNames))
            {
                // File handles are released only when the append succeeded.
                doc.CloseFileHandles();
            }
        }

        /// <summary>
        /// Turn the viewpoint's sections definitions into Navisworks' clipping planes.
        /// </summary>
        private static void SetSections(IReadOnlyList<SectionDto> sections)
        {
            // Get the current state instance.
            var state = ComApiBridge.State;

            // Check store clipping plane instance.
            var planes = state.CurrentView.ClippingPlanes() as InwClippingPlaneColl2;

            // Drop the sections of the viewpoint shown before.
            planes.Clear();

            // Each section adds one enabled plane. Its normal is negated to match the negated
            // distance from GetDistanceFromSectionDto, and the new plane is fetched as the last
            // entry after CreatePlane appends it at index Count + 1. An empty list leaves the view
            // with no clipping planes after the clear above.
            foreach (var clipPlane in sections)
            {
                // Create vector normal3 instance.
                var normal = state.ObjectFactory(nwEObjectType.eObjectType_nwLUnitVec3f, null, null)
                    as InwLUnitVec3f;

                // Sets the value for the normal
                normal.SetValue(-clipPlane.Normal.X, -clipPlane.Normal.Y, -clipPlane.Normal.Z);

                // Create plane normal3 instance
                var plane = state.ObjectFactory(nwEObjectType.eObjectType_nwLPlane3f, null, null)
                    as InwLPlane3f;

                // Sets the value for the plane
                plane.SetValue(normal, GetDistanceFromSectionDto(clipPlane));

                // Creates a new plane
                planes.CreatePlane(planes.Count + 1);

                //creates new clip plane instance
                var clipUsingPlane = state.CurrentView.ClippingPlanes().Last()
                    as InwOaClipPlane;

                // Assign the created plane to the new clip plane
                clipUsingPlane.Plane = plane;

                // Sets the value for the enable
                clipUsingPlane.Enabled = true;
            }
        }

        /// <summary>
        /// Projects the SectionDto origin vector onto its normal, returning the scalar projection.
        /// Reverses the orientaton since the signed distance hides the section instead of the part signed by that normal.
        /// Lastly it normalizes the distance by normalizing (or in our case dividing) the normal by its length.
        /// </summary>
        /// <param name="section">Section</param>
        /// <returns>Distance in the normals direction</returns>
        private static double GetDistanceFromSectionDto(SectionDto section)
        {
            // Example: normal (0,0,2) and location (0,0,5) give (0,0,-2)·(0,0,5) = -10, and
            // dividing by the length 2 gives -5.
            return (Vector3.Dot(new Vector3(-section.Normal.X, -section.Normal.Y,
                -section.Normal.Z), (Vector3)section.Location) / section.Normal.Length());
        }
        
        private static void UnselectComponents()
        {
            Application.ActiveDocument.CurrentSelection.Clear();
        }

        private static void ShowPerspectiveView(Document doc, Viewpoint viewpoint)
        {
            var view = new Autodesk.Navisworks.Api.Viewpoint();
            // Camera position, up and direction are converted to Navisworks types, while
            // CameraFactor is passed unconverted as the focal distance.
            view.Position = NWConverter.GetNWPoint(viewpoint.CameraViewpoint);
            view.AlignUp(NWConverter.GetNWVector(viewpoint.CameraUpVector));
            view.AlignDirection(NWConverter.GetNWVector(viewpoint.CameraDirection));
            view.Projection = ViewpointProjection.Perspective;
            view.FocalDistance = viewpoint.CameraFactor;
            view.RenderStyle = ViewpointRenderStyle.Shaded;
            // CopyFrom writes the built camera into the document's current viewpoint in one step.
            doc.CurrentViewpoint.CopyFrom(view);
        }

        private static void ShowOrthogonalView(Document doc, Viewpoint viewpoint)  
        {
            var view = new Autodesk.Navisworks.Api.Viewpoint();
            var pos = NWConverter.GetNWPoint(viewpoint.CameraViewpoint);
            var upVector = NWConverter.GetNWVector(viewpoint.CameraUpVector);

            view.Projection = ViewpointProjection.Orthographic;
            view.Position = pos;
            view.AlignUp(upVector);
            view.AlignDirection(NWConverter.GetNWVector(viewpoint.CameraDirection));
            // Focal distance is fixed at 1, so the view size comes only from the extents set
            // below.
            view.FocalDistance = 1;
            var sideLength = NWConverter.ToInternal(viewpoint.CameraFactor);
            // heightUnit is sideLength times the length of the up vector: with a unit up vector
            // and sideLength 10 it is 10, and with an up vector of length 2 it is 20.
            var heightUnit = pos.Add(upVector.Multiply(sideLength)).DistanceTo(pos);
            view.SetExtentsAtFocalDistance(1, heightUnit);
            view.RenderStyle = ViewpointRenderStyle.Shaded;
            doc.CurrentViewpoint.CopyFrom(view);
        }

        private static void HandleVisualStates(Document doc, Viewpoint viewpoint)
        {
            // The resets come first, so colors, transparency and hidden flags from a previously
            // shown viewpoint do not carry over.
            InitializeView(doc);
            SetElementColors(viewpoint.VisualStates.ColorGroups, doc);
            SetElementsTransparent(viewpoint.VisualStates.TransparentGlobalIds, doc);
            ShowElements(viewpoint, doc);
            SelectElements(viewpoint.VisualStates.SelectedGlobalIds);
            // Openings are hidden last, after ShowElements, so they end up hidden whatever the
            // visibility settings are.
            HideOpeningItems(doc);
        }

        private static void HideOpeningItems(Document doc)
        {
            List<ModelItem> openingItems = new List<ModelItem>();

            // Scans every dictionary of AppMain.Instance.ComponentInfos, so only items with an IFC
            // guid can be hidden here, and it relies on Instance being set.
            AppMain.Instance.ComponentInfos.ForEach(i =>
            {
                openingItems.AddRange(i.Values.Where(m => NWGetter.IsOpeningElement(m)));
            });

            doc.Models.SetHidden(openingItems, true);
        }

        private static void InitializeView(Document doc)
        {
            doc.CurrentSelection.Clear();
            doc.Models.ResetAllHidden();
            doc.Models.ResetAllPermanentMaterials();
            doc.Models.ResetAllTemporaryMaterials();
        }

        private static void SetElementColors(IReadOnlyList<ComponentsColorGroup> colorGroups, Document doc)
        {
            if (colorGroups is null || !colorGroups.Any())
            {
                return;
            }

            foreach (var group in colorGroups)
            {
                // Groups with a null or empty id list are skipped without error.
                if (group.ComponentGlobalIds is not null && group.ComponentGlobalIds.Any())
                {
                    double? transparency = null;  // output parameter
                    // transparency is filled only through the ref argument: a value of 40 becomes
                    // 0.4 below, and null leaves transparency untouched.
                    var color = NWGetter.GetNWColor(group.Color, ref transparency);

                    var mItems = NWGetter.GetModelItemsFromIfcGuid(group.ComponentGlobalIds);

                    doc.Models.OverridePermanentColor(mItems, color);

                    if (transparency != null)
                        doc.Models.OverridePermanentTransparency(mItems, (double)transparency / 100); // the host takes 0..1
                }
            }
        }

        private static void SetElementsTransparent(IReadOnlyList<string> globalIds, Document doc)
        {
            if (globalIds is null || !globalIds.Any())
            {
                return;
            }

            var mItems = NWGetter.GetModelItemsFromIfcGuid(globalIds);
            // Listed items get a fixed transparency of 0.7, overriding any group transparency set
            // just before.
            doc.Models.OverridePermanentTransparency(mItems, 0.7);
        }

        private static void ShowElements(Viewpoint viewpoint, Document doc)
        {
            var mItems = NWGetter.GetModelItemsFromIfcGuid(viewpoint.VisualStates.VisbilityExceptionGlobalIds);

            // When Visibility is true, the exception ids are hidden and everything else stays
            // shown; when it is false, only the exception ids stay shown and all other items are
            // hidden.
            if (viewpoint.Visibility)
            {
                doc.Models.SetHidden(mItems, true);
            }
            else
            {
                ShowOnlySelectedItems(mItems, doc);
            }
        }

        private static void ShowOnlySelectedItems(IEnumerable<ModelItem> visibleItems, Document doc)
        {
            var hiddenItems = new ModelItemCollection();
            hiddenItems.AddRange(visibleItems);
            // Invert turns the collection into every other item of the document, and those items
            // are hidden.
            hiddenItems.Invert(doc);
            doc.Models.SetHidden(hiddenItems, true);
        }

        /// <summary>
        /// Selects the elements with the given global ids.
        /// </summary>
        private static void SelectElements(IReadOnlyList<string> globalIds)
        {
            if (globalIds is null || !globalIds.Any())
            {
                return;
            }

            var mItems = NWGetter.GetModelItemsFromIfcGuid(globalIds);
            // The selection is replaced rather than extended, since HighlightComponent clears it
            // first.
            HighlightComponent(mItems);
        }
    }
}
