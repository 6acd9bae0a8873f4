/*
 * Reads state from the active Navisworks document and turns it into the add-in's own models.
 * Camera, visibility, selection, colour, transparency, sections and a snapshot become a Viewpoint,
 * and clash tests and results become lists of names, result items and per-clash viewpoints.
 * Component identity comes from GetIfcGuidFromModelItem and GetIfcGuid: they take the nearest node
 * with an instance guid and prefer its Revit IfcGUID property over a converted instance guid.
 * Lookups from an IfcGuid back to ModelItems use AppMain.Instance.ComponentInfos.
 * GetViewpointsFromClash rewrites the live document's selection, hidden items, colours and camera
 * for each clash before capturing it with GetViewpoint.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Clash;
using Autodesk.Navisworks.Api.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using DalnoLor.Entry;
using Cyritor.Helper;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.ViewModels;
using Viewpoint = Cyritor.Models.Viewpoint;

namespace DalnoLor.Utils
{
    /// <summary>
    /// Klasse zum Erhalt verschiedener Daten aus Navisworks
    /// </summary>
    public static class NWGetter
    {
        /// <summary>
        /// Reads the boolean clash display option "tools.clash.displaysettings.hide_other" through
        /// the interop option tree, not through the managed API.
        /// </summary>
        public static bool OptionsToolsClashDisplaySettingsHideOther
        {
            get
            {
                LcUOptionSet options;
                // The option root is read while an LcUOptionLock is held. The using block releases
                // the lock right after the value has been read and returned.
                using (LcUOptionLock optionLock = new LcUOptionLock())
                {
                    options = LcUOption.GetRoot(optionLock);
                    return options.GetBoolean("tools.clash.displaysettings.hide_other");
                }
            }
        }

        /// <summary>
        /// Liefert die Farbe des übergebenen Farbstrings und die Opazität darin.
        /// </summary>
        /// <param name="colorString">Farbstring im RGBA-Format (#RRGGBBAA)</param>
        /// <param name="opacity">Opazität im Farbstring (0 ... 100)</param>
        /// <returns>Farbe</returns>
        public static Color GetNWColor(string colorString, ref double? opacity)
        {
            // Null or empty input gives black and leaves opacity unchanged.
            if (string.IsNullOrEmpty(colorString))
            {
                return Color.Black;
            }

            // The leading '#' is removed before conversion, so both "#FF0000" and "FF0000" give
            // the same bytes.
            var bytes = NWConverter.StringToByteArray(colorString.Replace("#", ""));
            // Three bytes are read as plain RGB, and opacity is not touched.
            if (bytes.Length == 3)
            {
                return Color.FromByteRGB(bytes[0], bytes[1], bytes[2]);
            }
            if (bytes.Length == 4)
            {
                var color = Color.FromByteRGB(bytes[0], bytes[1], bytes[2]);
                // A fourth byte maps linearly from 0..255 to opacity 100..0. For "#FF000033" the
                // fourth byte is 51, so opacity = (255 - 51) / 2.55 = 80.
                opacity = (255 - bytes[3]) / 2.55;
                return color;
            }

            // Any other byte count falls back to black with opacity unchanged.
            return Color.Black;
        }

        /// <summary>
        /// Liefert ModelItems anhand ihrer IfcGuids.
        /// </summary>
        /// <param name="ifcGuids">IfcGuids der zu erhaltenden ModelItems</param>
        /// <returns>ModelItems</returns>
        public static IEnumerable<ModelItem> GetModelItemsFromIfcGuid(IReadOnlyList<string> ifcGuids)
        {
            var modelItems = new List<ModelItem>();
            // Scans every entry of ComponentInfos and collects the value of each pair whose key is
            // one of the requested ids. Results come in ComponentInfos order, and a key found in
            // several entries yields several items.
            AppMain.Instance.ComponentInfos.ForEach(c => modelItems.AddRange(c.Where(i => ifcGuids.Contains(i.Key)).Select(i => i.Value)));

            return modelItems;
        }

        /// <summary>
        /// Liefert die IfcGuid vom ModelItem anhand seiner Eigenschaften.
        /// </summary>
        /// <param name="modelItem">ModelItem</param>
        /// <returns>IfcGuid</returns>
        public static string GetIfcGuidFromProperty(ModelItem modelItem)
        {
            // The category is looked up by its internal name and the property by its display name
            // "IfcGUID". Only a display-string value is accepted, and anything else gives an empty
            // string.
            var propertyCategory = modelItem.PropertyCategories.FindCategoryByName("LcRevitData_Element");
            if (propertyCategory != null)
            {
                var dataProperty = propertyCategory.Properties.FindPropertyByDisplayName("IfcGUID");
                if (dataProperty != null && dataProperty.Value.IsDisplayString)
                {
                    return dataProperty.Value.ToDisplayString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Liefert die IfcGuids der ausgewählten ModelItems.
        /// </summary>
        /// <returns>IfcGuids</returns>
        public static List<string> GetSelectedComponentIds(Document doc)
        {
            // A missing document gives an empty list instead of an exception.
            if (doc == null)
            {
                return Array.Empty<string>().ToList();
            }
            // Each selected item is resolved to its component's IfcGuid, and items without one are
            // dropped. The list is not deduplicated, so two selected parts of the same component
            // give the same id twice.
            return doc.CurrentSelection.SelectedItems.Select(m => GetIfcGuidFromModelItem(m))
                                                     .Where(i => !string.IsNullOrEmpty(i))
                                                     .ToList();
        }

        /// <summary>
        /// Liefert eine Viewpoint mit der aktuellen Sicht und zusätzlichen temporären Zuständen.
        /// </summary>
        /// <param name="doc">Dokument von dem die Sicht abgefragt wird</param>
        /// <returns>Viewpoint</returns>
        public static Viewpoint GetViewpoint(Document doc)
        {
            // Only a 3D sheet can be captured. Otherwise a localized error is shown and null is
            // returned, so callers must handle null.
            if (doc.ActiveSheetType != SheetType.ThreeDimensional)
            {
                var title = CyritorViewModel.LanguageResource["Error"] as string;
                var content = CyritorViewModel.LanguageResource["ErrorMessage"] as string;
                AppMain.Instance.EvsazoMessage(title, content);
                return null;
            }

            // Runs before the camera values are converted with NWConverter.FromInternal in
            // GetInitialCyritorViewpoint.
            NWConverter.GetUnits(doc);

            var viewpoint = GetInitialCyritorViewpoint(doc.CurrentViewpoint.Value);
            var visibleIfcGuids = GetVisibleComponentIds(doc);
            var hiddenIfcGuids = GetHiddenComponentIds(doc);

            // The default visibility follows the larger set, and only the smaller set is stored as
            // exceptions. With 120 visible and 5 hidden ids, Visibility is true and the 5 hidden
            // ids become exceptions. With equal counts, Visibility is false and the visible ids
            // are stored.
            viewpoint.Visibility = visibleIfcGuids.Count() > hiddenIfcGuids.Count();

            viewpoint.VisualStates = new VisualStatesContainer();
            viewpoint.VisualStates.SelectedGlobalIds = GetSelectedComponentIds(doc);
            viewpoint.VisualStates.ColorGroups = GetColorGroups(doc);
            viewpoint.VisualStates.TransparentGlobalIds = GetTransparentComponentIds(doc);
            // Because the exceptions are the opposite of the default, a reader can rebuild the
            // full visibility from Visibility plus this list.
            viewpoint.VisualStates.VisbilityExceptionGlobalIds = viewpoint.Visibility ? hiddenIfcGuids : visibleIfcGuids;

            // Schnitte
            viewpoint.Sections = GetSectionsFromView(doc);

            // Snapshot
            GetNWSnapshot(doc, ref viewpoint);

            return viewpoint;
        }

        /// <summary>
        /// Ermittelt, ob es sich bei einem Objekt um ein IfcOpeningElement handelt
        /// </summary>
        /// <param name="item">Objekt</param>
        /// <returns>True, wenn es sich um ein IfcOpeningElement handelt</returns>
        public static bool IsOpeningElement(ModelItem item)
        {
            // Reads a Revit element property by its internal name and compares its display string
            // with "IfcOpeningElement", ignoring case. A missing category or property, or a value
            // that is not a display string, gives false.
            var propertyCategory = item.PropertyCategories.FindCategoryByName("LcRevitData_Element");
            if (propertyCategory != null)
            {
                var dataProperty = propertyCategory.Properties.FindPropertyByName("lcldrevit_parameter_2595");
                if (dataProperty != null && dataProperty.Value.IsDisplayString)
                {
                    return string.Equals(dataProperty.Value.ToDisplayString(), "IfcOpeningElement", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            return false;
        }

        /// <summary>
        /// Liefert alle Testnamen
        /// </summary>
        /// <returns>Liste aller Testnamen</returns>
        public static List<UniqueData> GetTestNames()
        {
            // Each clash test of the active document becomes one name/guid pair, in the order
            // TestsData lists them.
            return Application.ActiveDocument.GetClash().TestsData.Tests.Select(t => new UniqueData()
            {
                Name = t.DisplayName,
                Guid = t.Guid
            }).ToList();
        }

        /// <summary>
        /// Liefert die Namen der ClashResults von einem Test.
        /// </summary>
        /// <param name="testName">Name des Tests</param>
        /// <returns>Namen</returns>
        public static List<string> GetClashResultNames(string testName)
        {
            // Takes the first test whose display name matches ignoring case, and First throws if
            // none matches. Only direct children are named, so a group gives its own name and not
            // the names of its members.
            return (Application.ActiveDocument.GetClash().TestsData.Tests.First(t => string.Equals(t.DisplayName, testName, StringComparison.InvariantCultureIgnoreCase))
                as ClashTest).Children.Select(c => c.DisplayName).ToList();
        }

        /// <summary>
        /// Liefert die ClashResultItems von einem Test.
        /// </summary>
        /// <param name="testGuid">Guid des Tests</param>
        /// <returns>ClashResultItems</returns>
        public static List<ClashResultItem> GetClashResults(Guid testGuid)
        {
            // First throws if no test has this guid.
            var test = Application.ActiveDocument.GetClash().TestsData.Tests.First(t => t.Guid == testGuid) as ClashTest;

            var clashItems = new List<ClashResultItem>();
            // Each top-level child is converted by GetClashResultItem, and entries for which it
            // returns null are skipped.
            foreach (var clash in test.Children)
            {
                ClashResultItem clashResult = GetClashResultItem(clash);
                if (clashResult != null)
                {
                    clashItems.Add(clashResult);
                }
            }

            return clashItems;
        }

        /// <summary>
        /// Liefert durch die Clash-Ergebnisse ermittelte Ansichten.
        /// </summary>
        /// <param name="testGuid">Guid des Tests</param>
        /// <param name="resultGuids">Guids der zu berücksichtigenden Ergebnisse</param>
        /// <returns>Ansichten der Clash-Ergebnisse</returns>
        public static List<ClashViewpoint> GetViewpointsFromClash(Guid testGuid, IEnumerable<Guid> resultGuids)
        {
            // Only the results selected by resultGuids are processed, filtered by the private
            // GetClashResults overload.
            var results = GetClashResults(Application.ActiveDocument.GetClash().TestsData.Tests.First(t => t.Guid == testGuid) as ClashTest, resultGuids);

            var viewpoints = new List<ClashViewpoint>();
            foreach (var result in results)
            {
                // A single result gives one ClashViewpoint with one viewpoint and the components
                // of both clashing items. It is added only when capture succeeded.
                if (result is ClashResult clash)
                {
                    // Capturing changes the live document (selection, hidden items, colours,
                    // camera). Each call leaves the document in that clash's state.
                    var viewpoint = GetViewpointFromClashResult(clash);
                    if (viewpoint != null)
                    {
                        viewpoints.Add(new ClashViewpoint()
                        {
                            ClashName = clash.DisplayName,
                            Viewpoints = new List<Viewpoint>() { viewpoint },
                            Components = GetComponentsFromClashResult(clash)
                        });
                    }
                }
                else if (result is ClashResultGroup clashGroup)
                {
                    var clashviewpoints = new List<Viewpoint>();
                    // Components from all members of the group are merged in a HashSet, so repeats
                    // are removed as far as Component's equality allows.
                    var components = new HashSet<Component>();
                    foreach (var groupClash in clashGroup.Children)
                    {
                        if (groupClash is ClashResult groupResult)
                        {
                            var viewpoint = GetViewpointFromClashResult(groupResult);
                            if (viewpoint != null)
                            {
                                clashviewpoints.Add(viewpoint);
                                GetComponentsFromClashResult(groupResult).ForEach(c => components.Add(c));
                            }
                        }
                    }

                    // A group always produces an entry, even if none of its members yielded a
                    // viewpoint, in which case its lists are empty.
                    viewpoints.Add(new ClashViewpoint()
                    {
                        ClashName = clashGroup.DisplayName,
                        Viewpoints = clashviewpoints,
                        Components = components.ToList()
                    });
                }
            }

            return viewpoints;
        }

        /// <summary>
        /// Liefert die IfcGuid von einem Bauteil.
        /// </summary>
        /// <param name="item">Bauteil</param>
        /// <returns>IfcGuid</returns>
        public static string GetIfcGuidFromModelItem(ModelItem item)
        {
            // A node without a parent is a root and gets no id.
            if (item.Parent != null)
            {
                // The nearest node, self or ancestor, with an instance guid is treated as the
                // component. Its id comes from GetIfcGuid, which falls back to the converted
                // instance guid.
                var firstItem = item.AncestorsAndSelf.FirstOrDefault(i => i.InstanceGuid != Guid.Empty);
                if (firstItem != null)
                {
                    return GetIfcGuid(firstItem);
                }

                // Used only when no node on the path has an instance guid. It then returns the
                // first IfcGUID property found walking up from the item, or an empty string.
                return item.AncestorsAndSelf.Select(GetIfcGuidFromProperty).FirstOrDefault(g => !string.IsNullOrEmpty(g)) ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Liefert die Schnitte vom Dokument.
        /// </summary>
        /// <param name="doc">Dokument</param>
        /// <returns>Liste von Schnitte</returns>
        private static List<SectionDto> GetSectionsFromView(Document doc)
        {
            var serializer = new JavaScriptSerializer();
            // The view's clipping planes come as a JSON string and are deserialized into
            // ClipPlanes.
            var planes = serializer.Deserialize<ClipPlanes>(doc.ActiveView.GetClippingPlanes());
            // If clipping is disabled for the view, the result is null and not an empty list.
            if (planes.Enabled)
            {
                var sections = new List<SectionDto>();
                foreach (var plane in planes.Planes)
                {
                    // Only enabled planes become sections. Each one keeps its normal and its
                    // location as a VectorD3.
                    if (plane.Enabled)
                    {
                        var section = new SectionDto();
                        section.Normal = plane.GetSectionNormal();
                        var location = plane.GetSectionLocation();
                        section.Location = new VectorD3(location.X, location.Y, location.Z);
                        sections.Add(section);
                    }
                }
                return sections;
            }

            return null;
        }

        /// <summary>
        /// Liefert die gefilterten ergebnisse zum Test
        /// </summary>
        /// <param name="test">Test</param>
        /// <param name="resultGuids">Guids der zu liefernden Ergebnisse</param>
        /// <returns>Liste von Ergebnisse</returns>
        private static List<SavedItem> GetClashResults(ClashTest test, IEnumerable<Guid> resultGuids)
        {
            var items = new List<SavedItem>();
            foreach (var clash in test.Children)
            {
                // A top-level child whose guid is requested is added whole, including a complete
                // group.
                if (resultGuids.Contains(clash.Guid))
                {
                    items.Add(clash);
                }
                else if (clash is ClashResultGroup clashGroup)
                {
                    // For a group that was not requested as a whole, only the direct children with
                    // requested guids are added. Deeper levels are not searched.
                    var filteredResults = clashGroup.Children.Where(i => resultGuids.Contains(i.Guid));
                    items.AddRange(filteredResults);
                }
            }

            return items;
        }

        /// <summary>
        /// Liefert das ClashResultItem des übergebenen SavedItem.
        /// </summary>
        /// <param name="clash">Item</param>
        /// <returns>ClashResultItem</returns>
        private static ClashResultItem GetClashResultItem(SavedItem clash)
        {
            // A single result maps to a leaf item with its name, guid, status text and
            // description.
            if (clash is ClashResult clashResult)
            {
                return new ClashResultItem()
                {
                    Data = new UniqueData()
                    {
                        Name = clashResult.DisplayName,
                        Guid = clashResult.Guid
                    },
                    Status = clashResult.Status.ToString(),
                    Description = clashResult.Description
                };
            }
            else if (clash is ClashResultGroup clashGroup)
            {
                var item = new ClashResultItem()
                {
                    Data = new UniqueData()
                    {
                        Name = clashGroup.DisplayName,
                        Guid = clashGroup.Guid
                    },
                    Status = clashGroup.Status.ToString(),
                    Description = clashGroup.Description
                };

                // A group maps to an item of the same shape. Its children are converted
                // recursively by this same method.
                foreach (var child in clashGroup.Children)
                {
                    item.Children.Add(GetClashResultItem(child));
                }
                return item;
            }

            // Saved items that are neither a result nor a group give null.
            return null;
        }

        /// <summary>
        /// Returns up to two components, one for each clashing item, leaving out items that have no
        /// IfcGuid.
        /// </summary>
        private static List<Component> GetComponentsFromClashResult(ClashResult clash)
        {
            var components = new List<Component>();
            var component1 = GetComponentFromModelItem(clash.Item1);
            var component2 = GetComponentFromModelItem(clash.Item2);
            if (component1 != null)
            {
                components.Add(component1);
            }
            if (component2 != null)
            {
                components.Add(component2);
            }

            return components;
        }

        /// <summary>
        /// A null item or one without an IfcGuid gives null. The name is the display name of the
        /// first ModelItem registered under that IfcGuid in ComponentInfos, or empty if none is
        /// found.
        /// </summary>
        private static Component GetComponentFromModelItem(ModelItem item)
        {
            if (item == null)
            {
                return null;
            }
            var ifcGuid = GetIfcGuidFromModelItem(item);
            if (string.IsNullOrEmpty(ifcGuid))
            {
                return null;
            }

            var modelItems = GetModelItemsFromIfcGuid(new[] { ifcGuid });
            var name = string.Empty;
            if (modelItems.Any())
            {
                name = modelItems.First().DisplayName;
            }

            return new Component()
            {
                IfcGuid = ifcGuid,
                Name = name
            };
        }

        /// <summary>
        /// The Revit IfcGUID property takes priority. Only when it is missing or empty is the
        /// item's instance guid converted with IfcGuid.ToIfcGuid.
        /// </summary>
        private static string GetIfcGuid(ModelItem item)
        {
            var ifcGuid = GetIfcGuidFromProperty(item);
            if (string.IsNullOrEmpty(ifcGuid))
            {
                ifcGuid = IfcGuid.ToIfcGuid(item.InstanceGuid);
            }
            return ifcGuid;
        }

        /// <summary>
        /// Moves up to the nearest node with an instance guid so that the whole component, not a
        /// sub-geometry node, is isolated and coloured. If there is none, the item itself is used.
        /// </summary>
        private static ModelItem GetComponentItem(ModelItem item)
        {
            return item.AncestorsAndSelf.FirstOrDefault(i => i.InstanceGuid != Guid.Empty) ?? item;
        }

        /// <summary>
        /// Stages the document to show one clash in isolation and then captures it. Only the two
        /// components and the tree path to them stay visible, the first item is red and the second
        /// green, and the camera looks from front-right-top.
        /// </summary>
        private static Viewpoint GetViewpointFromClashResult(ClashResult clash)
        {
            var doc = Application.ActiveDocument;

            // Index 0 holds Item1's component and index 1 holds Item2's, and the colour overrides
            // below rely on that order.
            var pairItems = new ModelItemCollection();
            pairItems.Add(GetComponentItem(clash.Item1));
            pairItems.Add(GetComponentItem(clash.Item2));

            // The pair replaces the current selection, and the view is fitted to it.
            doc.CurrentSelection.Clear();
            doc.CurrentSelection.CopyFrom(pairItems);

            doc.ActiveView.FocusOnCurrentSelection();
            // Clears earlier hiding so that only the hiding done below applies.
            doc.Models.ResetAllHidden();

            var hiddenItems = new ModelItemCollection();
            var selectedItems = new ModelItemCollection();
            // The set to keep visible is every selected node plus all its ancestors and
            // descendants, so the path from the root down to the geometry stays shown.
            foreach (var selected in doc.CurrentSelection.SelectedItems)
            {
                if (selected.AncestorsAndSelf != null)
                {
                    selectedItems.AddRange(selected.AncestorsAndSelf);
                }
                if (selected.Descendants != null)
                {
                    selectedItems.AddRange(selected.Descendants);
                }
            }

            // Siblings of each kept node are marked for hiding, and the loop below then removes
            // the kept nodes again. For a path Root > Level > Wall, the other children of Root and
            // of Level end up hidden.
            foreach (var selected in selectedItems)
            {
                if (!NativeHandle.ReferenceEquals(selected.Parent, null))
                {
                    hiddenItems.AddRange(selected.Parent.Children);
                }
            }

            foreach (var selected in selectedItems)
            {
                hiddenItems.Remove(selected);
            }

            doc.Models.SetHidden(hiddenItems, true);
            // Top-level children of every model that are neither kept nor already hidden are
            // hidden as well, so other models disappear too.
            doc.Models.SetHidden(doc.Models.SelectMany(c => c.RootItem.Children).Except(hiddenItems).Except(selectedItems), true);

            // The selection is cleared before capture, so the captured viewpoint's selected ids
            // are normally empty.
            doc.CurrentSelection.Clear();

            // A copy of the current viewpoint with lighting turned off is applied back below.
            // Permanent material overrides are reset first so that only the red/green pair carries
            // overrides.
            var currentView = doc.CurrentViewpoint.Value.CreateCopy();
            currentView.Lighting = ViewpointLighting.None;

            doc.Models.ResetAllPermanentMaterials();

            //Farben einstellung
            doc.CurrentViewpoint.CopyFrom(currentView);
            // The two overrides differ from the items' original colours, so GetColorGroups reports
            // them as two colour groups.
            var colorOne = Color.Red;
            var colorTwo = Color.Green;

            doc.Models.OverridePermanentColor(new ModelItem[] { pairItems[0] }, colorOne);
            doc.Models.OverridePermanentColor(new ModelItem[] { pairItems[1] }, colorTwo);

            // The camera is moved to a fixed front-right-top view and a redraw is requested before
            // GetViewpoint reads the camera and takes the snapshot.
            doc.ActiveView.LookFromFrontRightTop();
            doc.ActiveView.RequestDelayedRedraw(ViewRedrawRequests.Render | ViewRedrawRequests.Overlay);

            return GetViewpoint(doc);
        }

        /// <summary>
        /// Liefert die Farbgruppen fürs Dokument.
        /// </summary>
        /// <param name="doc">Dokument</param>
        /// <returns>Farbgruppen</returns>
        private static List<ComponentsColorGroup> GetColorGroups(Document doc)
        {
            var visibleItems = new List<ModelItem>();
            GetVisibleItems(doc.Models.RootItems, visibleItems);

            // Only visible geometry items whose permanent colour differs from the original take
            // part, but the colour recorded is the active colour.
            var itemsWithColor = visibleItems.Where(m => !m.Geometry.OriginalColor.Equals(m.Geometry.PermanentColor));

            // Maps a converted colour string to the set of IfcGuids shown in that colour. The
            // HashSet merges several geometry nodes of the same component, so one component counts
            // once per colour.
            var ifcGuidColorPair = new Dictionary<string, HashSet<string>>();
            foreach (var item in itemsWithColor)
            {
                var ifcGuid = GetIfcGuidFromModelItem(item);
                if (!string.IsNullOrEmpty(ifcGuid))
                {
                    // Equal colours give equal dictionary keys only through the string that
                    // NWConverter.GetEvsazoColorFromNWColor produces.
                    var color = NWConverter.GetEvsazoColorFromNWColor(item.Geometry.ActiveColor);
                    if (ifcGuidColorPair.ContainsKey(color))
                    {
                        ifcGuidColorPair[color].Add(ifcGuid);
                    }
                    else
                    {
                        var ifcGuids = new HashSet<string>();
                        ifcGuids.Add(ifcGuid);
                        ifcGuidColorPair.Add(color, ifcGuids);
                    }
                }
            }

            // Produces one group for each distinct colour, in dictionary enumeration order.
            var groups = new List<ComponentsColorGroup>();
            foreach (var item in ifcGuidColorPair)
            {
                groups.Add(new ComponentsColorGroup(item.Key, item.Value.ToList()));
            }

            return groups;
        }

        /// <summary>
        /// Liefert die Objektkennungen der sichtbaren Objekte eines Dokuments
        /// </summary>
        /// <param name="doc">Dokument</param>
        /// <returns>Liste der sichtbaren Objektkennungen</returns>
        private static List<string> GetVisibleComponentIds(Document doc)
        {
            var ids = new HashSet<string>();
            var visibleItems = new List<ModelItem>();
            GetVisibleItems(doc.Models.RootItems, visibleItems);

            visibleItems.ForEach(m =>
            {
                // A visible geometry item with its own instance guid is used directly. Otherwise
                // its nearest ancestor with one is used, and if there is none the item adds
                // nothing.
                if (m.InstanceGuid != Guid.Empty)
                {
                    ids.Add(GetIfcGuid(m));
                }
                else
                {
                    var ancestor = m.Ancestors.FirstOrDefault(i => i.InstanceGuid != Guid.Empty);
                    if (ancestor != null)
                    {
                        ids.Add(GetIfcGuid(ancestor));
                    }
                }
            });

            return ids.ToList();
        }

        /// <summary>
        /// Sammelt alle sichtbaren Elemente.
        /// </summary>
        /// <param name="modelItems">ModelItems</param>
        /// <param name="visibileItems">Sichtbare Items</param>
        private static void GetVisibleItems(ModelItemEnumerableCollection modelItems, List<ModelItem> visibileItems)
        {
            // Walks the tree depth-first. Hidden nodes are skipped with their whole subtree, and
            // descent stops at the first visible node that has geometry, so nested geometry below
            // it is not collected.
            foreach (ModelItem item in modelItems)
            {
                if (!item.IsHidden)
                {
                    if (item.HasGeometry)
                    {
                        visibileItems.Add(item);
                    }
                    else
                    {
                        GetVisibleItems(item.Children, visibileItems);
                    }
                }
            }
        }

        /// <summary>
        /// Liefert die Objektkennungen der nicht sichtbaren Objekte eines Dokuments
        /// </summary>
        /// <param name="shownElementIds">Objektkennungen der sichbaren Objekte</param>
        /// <returns>Liste der verborgenen Objektkennungen</returns>
        private static List<string> GetHiddenComponentIds(List<string> shownElementIds)
        {
            // Collects every key in ComponentInfos that is not in the given list, dropping empty
            // keys. A key present in several entries appears several times.
            var items = new List<string>();
            AppMain.Instance.ComponentInfos.ForEach(i => items.AddRange(i.Keys.Where(k => !shownElementIds.Contains(k))));

            return items.Where(i => !string.IsNullOrEmpty(i)).ToList();
        }

        /// <summary>
        /// Liefert die Objektkennungen der nicht sichtbaren Objekte eines Dokuments
        /// </summary>
        /// <param name="doc">Dokument</param>
        /// <returns>Liste der verborgenen Objektkennungen</returns>
        private static List<string> GetHiddenComponentIds(Document doc)
        {
            // Ids are gathered in a HashSet, so a component reached through several hidden nodes
            // appears once.
            var ids = new HashSet<string>();
            var hiddenItems = new List<ModelItem>();
            GetHiddenItems(doc.Models.RootItems, hiddenItems);

            hiddenItems.ForEach(m =>
            {
                // A hidden node with an instance guid gives its own id. A hidden node without one,
                // such as a container, gives the ids of all descendants that have an instance
                // guid.
                if (m.InstanceGuid != Guid.Empty)
                {
                    ids.Add(GetIfcGuid(m));
                }
                else
                {
                    var descendants = m.Descendants.Where(i => i.InstanceGuid != Guid.Empty);
                    if (descendants != null && descendants.Any())
                    {
                        foreach (var descendant in descendants)
                        {
                            ids.Add(GetIfcGuid(descendant));
                        }
                    }
                }
            });

            return ids.ToList();
        }

        /// <summary>
        /// Sammelt alle unsichtbaren Elemente.
        /// </summary>
        /// <param name="modelItems">ModelItems</param>
        /// <param name="hiddenItems">Verborgende Items</param>
        private static void GetHiddenItems(ModelItemEnumerableCollection modelItems, List<ModelItem> hiddenItems)
        {
            // Recursion stops at the first hidden node on each branch. Its children are not
            // visited, and the caller expands them where needed.
            foreach (ModelItem item in modelItems)
            {
                if (item.IsHidden)
                {
                    hiddenItems.Add(item);

                }
                else
                {
                    GetHiddenItems(item.Children, hiddenItems);
                }
            }
        }

        /// <summary>
        /// Liefert die IfcGuids von den transparenten Komponenten.
        /// </summary>
        /// <param name="doc">Dokument</param>
        /// <returns>IfcGuid Liste</returns>
        private static List<string> GetTransparentComponentIds(Document doc)
        {
            var visibleItems = new List<ModelItem>();
            GetVisibleItems(doc.Models.RootItems, visibleItems);

            // Keeps visible geometry whose permanent transparency differs from its original
            // transparency, resolves each one to its component IfcGuid and removes empty and
            // repeated ids.
            return visibleItems.Where(v => v.Geometry.OriginalTransparency != v.Geometry.PermanentTransparency)
                               .Select(s => GetIfcGuidFromModelItem(s))
                               .Where(i => !string.IsNullOrEmpty(i)).ToHashSet().ToList();
        }

        /// <summary>
        /// Liefert einen initialen VisopalanViewpoint.
        /// </summary>
        /// <param name="nwViewpoint">NWViewpoint</param>
        /// <returns>CyritorViewpoint</returns>
        private static Viewpoint GetInitialCyritorViewpoint(Autodesk.Navisworks.Api.Viewpoint nwViewpoint)
        {
            var viewpoint = new Viewpoint();

            // The creating tool is taken from AppMain.Instance.Source, and the direction and up
            // vectors come from the viewpoint's rotation quaternion.
            viewpoint.CreatingTool = AppMain.Instance.Source;

            viewpoint.CameraDirection = GetDirectionVector(nwViewpoint);
            viewpoint.CameraUpVector = GetUpVector(nwViewpoint);

            // The position is converted from internal units with NWConverter.FromInternal and
            // stored as float, so each axis is narrowed from double.
            viewpoint.CameraViewpoint = new System.Numerics.Vector3((float)NWConverter.FromInternal(nwViewpoint.Position.X),
                                                                    (float)NWConverter.FromInternal(nwViewpoint.Position.Y),
                                                                    (float)NWConverter.FromInternal(nwViewpoint.Position.Z));

            if (nwViewpoint.Projection == ViewpointProjection.Perspective)
            {
                viewpoint.CameraType = Cyritor.Shared.CameraType.Perspective;
                // For perspective views, the camera factor is HeightField passed through
                // NWConverter.Rad2Deg and then multiplied by AspectRatio.
                viewpoint.CameraFactor = NWConverter.Rad2Deg(nwViewpoint.HeightField) * nwViewpoint.AspectRatio;
            }
            else
            {
                viewpoint.CameraType = Cyritor.Shared.CameraType.Orthogonal;
                // For orthographic views, the camera factor is the vertical extent at the focal
                // distance, converted from internal units.
                viewpoint.CameraFactor = NWConverter.FromInternal(nwViewpoint.VerticalExtentAtFocalDistance);
            }

            return viewpoint;
        }

        /// <summary>
        /// Aktualisiert die Cyritor Ansicht mit der NW Ansicht.
        /// </summary>
        /// <param name="doc">NW Dokument</param>
        /// <param name="viewpoint">CyritorViewpoint</param>
        private static void GetNWSnapshot(Document doc, ref Viewpoint viewpoint)
        {
            try
            {
                // Each snapshot gets a random file name in a "Cyritor" folder under the user's
                // temp path. Creating the folder does nothing if it already exists.
                var path = Path.Combine(Path.GetTempPath(), "Cyritor", Path.GetRandomFileName() + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var view = doc.ActiveView;
                // Renders the active view at its current pixel size in Spartan style and saves the
                // image as PNG. The using block disposes the bitmap after saving.
                using (var image = view.GenerateImage(ImageGenerationStyle.Spartan, view.Width, view.Height, true))
                {
                    image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                }
                // The file path is stored, not the image data, so the file must still exist when
                // the viewpoint is used.
                viewpoint.SnapShot = path;
            }
            catch (Exception ex)
            {
                // Any failure is reported with a localized title and the exception message.
                // SnapShot then keeps its earlier value and the viewpoint is still returned.
                string title = CyritorViewModel.LanguageResource["Error"] as string;
                AppMain.Instance.EvsazoMessage(title, ex.Message);
            }
        }

        /// <summary>
        /// Liefert den Onscreenvektor aus einem NW viewpoint.
        /// </summary>
        /// <param name="nwViewpoint">NW viewpoint</param>
        /// <returns>Onscreenvektor</returns>
        private static System.Numerics.Vector3 GetDirectionVector(Autodesk.Navisworks.Api.Viewpoint nwViewpoint)
        {
            var r = nwViewpoint.Rotation;
            // The camera looks along local -Z, written as the pure quaternion (0,0,-1) with scalar
            // 0. Computing r·v·r⁻¹ in two products rotates that vector into world space.
            var Q = MultiplyRotation3D(new Rotation3D(0, 0, -1, 0), r.Invert()); // 3D Vektor in negativer z-Richtung
            // The vector part A,B,C of the product is the world direction. It is normalized before
            // conversion to a System.Numerics vector.
            var Qp = MultiplyRotation3D(r, Q);
            return NWConverter.GetVector(new Vector3D(Qp.A, Qp.B, Qp.C).Normalize());
        }

        /// <summary>
        /// Liefert den Upvektor aus einem NW viewpoint.
        /// </summary>
        /// <param name="nwViewpoint">NW viewpoint</param>
        /// <returns>Upvektor</returns>
        private static System.Numerics.Vector3 GetUpVector(Autodesk.Navisworks.Api.Viewpoint nwViewpoint)
        {
            var r = nwViewpoint.Rotation;
            // The local up axis is +Y, written as the pure quaternion (0,1,0) with scalar 0, and
            // it is rotated by r·v·r⁻¹ exactly like the direction vector.
            var Q = MultiplyRotation3D(new Rotation3D(0, 1, 0, 0), r.Invert()); // 3D Vektor in y-Richtung
            var Qp = MultiplyRotation3D(r, Q);
            return NWConverter.GetVector(new Vector3D(Qp.A, Qp.B, Qp.C).Normalize());
        }

        /// <summary>
        /// Multiplikation zweier Rotationen.
        /// </summary>
        /// <param name="rot1">Erste Rotation</param>
        /// <param name="rot2">Zweite Rotation</param>
        /// <returns>Ergebnis der Multiplikation der zwei Rotationen</returns>
        private static Rotation3D MultiplyRotation3D(Rotation3D rot1, Rotation3D rot2)
        {
            // Hamilton product with A,B,C as the vector part and D as the scalar. The new vector
            // is d1·v2 + d2·v1 + v1×v2 and the new scalar is d1·d2 − v1·v2, and the result is
            // normalized. Example: (0,0,-1,0) times the identity (0,0,0,1) gives (0,0,-1,0).
            return new Rotation3D(rot1.D * rot2.A + rot1.A * rot2.D + rot1.B * rot2.C - rot1.C * rot2.B,
                                    rot1.D * rot2.B + rot1.B * rot2.D + rot1.C * rot2.A - rot1.A * rot2.C,
                                    rot1.D * rot2.C + rot1.C * rot2.D + rot1.A * rot2.B - rot1.B * rot2.A,
                                    rot1.D * rot2.D - rot1.A * rot2.A - rot1.B * rot2.B - rot1.C * rot2.C).Normalize();
        }
    }
}
