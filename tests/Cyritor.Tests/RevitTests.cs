// The Revit add-in's parts that run without WPF: LinkIfcEventHandler, RevitGetter's document methods and
// RevitConverter, on documents of the Revit stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Cyritor.Controller;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Revit.ExternalEventHandler;
using Cyritor.Revit.General;
using Cyritor.Shared;
using Xunit;

namespace Cyritor.Tests
{
    /// <summary>
    /// Each test builds its own Document and UIApplication, so no state carries over between tests.
    /// Elements are tagged through an 'IfcGUID' parameter, which is what the getter methods look
    /// up.
    /// </summary>
    public class RevitTests
    {
        /// <summary>
        /// Four distinct 22-character IFC GUIDs. Storey is given to a Level, and LinkedWall appears
        /// only in the linked file.
        /// </summary>
        private const string WallA = "0A1aaaaaaaaaaaaaaaaaaa";
        private const string WallB = "0B1bbbbbbbbbbbbbbbbbbb";
        private const string Storey = "0S1sssssssssssssssssss";
        private const string LinkedWall = "0L1lllllllllllllllllll";

        [Fact]
        public void LinkIfcOpensTheFirstFileAndLinksTheOthers()
        {
            // A fresh directory per run keeps the written .ifc files, and the .rvt files produced
            // beside them, apart from those of other runs.
            string dir = Path.Combine(Path.GetTempPath(), "cyritor-revit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string main = WriteIfc(dir, "Main.ifc", $"#1=IFCWALL('{WallA}',$,'Wall A',$);");
            string linked = WriteIfc(dir, "Linked.ifc", $"#1=IFCWALL('{LinkedWall}',$,'Linked wall',$);");
            string other = WriteIfc(dir, "Other.ifc", $"#1=IFCSLAB('{WallB}',$,'Slab',$);");
            var app = new UIApplication(new Application());
            var sync = new FakeSyncService();

            // The order of IfcFiles matters: the first file is opened as the host document and
            // every following file is linked into it.
            new LinkIfcEventHandler { IfcFiles = new List<string> { main, linked, other }, SyncService = sync }.Execute(app);

            Document doc = app.ActiveUIDocument.Document;
            // The host is saved next to its IFC file under the same name with the .rvt extension.
            Assert.Equal(Path.Combine(dir, "Main.rvt"), doc.PathName);
            Assert.Equal(new[] { "Wall A" }, doc.Elements.Where(e => e.LookupParameter("IfcGUID") != null).Select(e => e.Name));
            // Links keep the order of the file list, and the last element of each link document
            // carries the GUID from that file's only entity.
            Assert.Equal(new[] { LinkedWall, WallB }, new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>().Select(l => l.GetLinkDocument().Elements.Last().LookupParameter("IfcGUID").AsString()));
            Assert.Equal(new[] { "Linked.ifc", "Other.ifc" }, RevitGetter.GetLinkedFileInfos(doc).Select(i => i.Name));
            // A linked file is converted to a .rvt named by appending the extension to the full
            // .ifc name, here Linked.ifc.rvt.
            Assert.True(File.Exists(linked + ".rvt"));
            // After linking, the sync service's project hub is reconnected exactly once.
            Assert.Equal(1, sync.Reconnects);
        }

        [Fact]
        public void GetterFindsSelectsAndNamesComponentsByIfcGuid()
        {
            var doc = new Document("Model");
            Element wallA = AddElement(doc, "Wall A", WallA, BuiltInCategory.OST_GenericModel);
            Element wallB = AddElement(doc, "Wall B", WallB, BuiltInCategory.OST_GenericModel);
            Element storey = AddElement(doc, "Level 1", Storey, BuiltInCategory.OST_Levels);
            var app = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };

            // Element ids come back in the order of the GUIDs requested. The unknown GUID finds
            // nothing and the level's GUID is skipped, so four inputs give two ids.
            Assert.Equal(new[] { wallB.Id, wallA.Id }, RevitGetter.GetElementIds(new[] { WallB, "unknown", WallA, Storey }, doc));

            // The selection holds a wall and the level, yet only the wall's GUID is reported.
            app.ActiveUIDocument.Selection.SetElementIds(new[] { wallA.Id, storey.Id });
            Assert.Equal(new[] { WallA }, RevitGetter.GetSelectedComponentIds(app));
            // Highlighting replaces the current selection with the elements matching the given
            // GUIDs.
            RevitGetter.HighlightComponents(new[] { WallB }, app);
            Assert.Equal(new[] { wallB.Id }, app.ActiveUIDocument.Selection.GetElementIds());

            // SetComponentNames fills Name from the matching element. The level is not matched, so
            // its component keeps a null Name.
            var components = new HashSet<Component> { new() { IfcGuid = WallB }, new() { IfcGuid = Storey } };
            RevitGetter.SetComponentNames(components, doc);
            Assert.Equal(new[] { "Wall B", null }, components.Select(c => c.Name));

            // The IFC export configurations begin with the in-session setup, there are four in
            // all, and none is set to export linked files.
            IReadOnlyList<IfcConfigInfo> configs = RevitGetter.GetIFCExportConfigurationInfos();
            Assert.Equal("<In-Session Setup>", configs[0].Name);
            Assert.Equal(4, configs.Count);
            Assert.All(configs, c => Assert.False(c.ExportLinkedFiles));
        }

        [Fact]
        public void HighlightingSkipsComponentsWhoseIfcGuidHasNoValue()
        {
            var doc = new Document("Model");
            Element wallA = AddElement(doc, "Wall A", WallA, BuiltInCategory.OST_GenericModel);
            // This element's IfcGUID parameter exists but holds null.
            Element material = AddElement(doc, "Material", null, BuiltInCategory.OST_GenericModel);
            var app = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
            app.ActiveUIDocument.Selection.SetElementIds(new[] { material.Id });

            // The selected material yields no usable GUID. After WallA is appended and the list
            // highlighted, only wall A ends up selected, so a component without a GUID value is
            // passed over rather than matched.
            RevitGetter.HighlightComponents(RevitGetter.GetSelectedComponentIds(app).Append(WallA).ToList(), app);

            Assert.Equal(new[] { wallA.Id }, app.ActiveUIDocument.Selection.GetElementIds());
        }

        [Fact]
        public void ConverterMovesByTheBasePointAndConvertsUnitsBothWays()
        {
            var doc = new Document("Model");
            // Worked example: the viewpoint (0.3048, -3.048, 1.524) m is (1, -10, 5) ft, and
            // adding the project base point (10, 20, 0) puts the eye at (11, 10, 5). Direction
            // vectors pass through unscaled and unshifted.
            BasePoint.GetProjectBasePoint(doc).Position = new XYZ(10, 20, 0);
            var viewpoint = new VectorD3(0.3048, -3.048, 1.524);

            ViewOrientation3D inRevit = RevitConverter.ConvertBasePoint(doc, viewpoint.GetRevitXYZ(),
                new Vector3(0, 0, -1).GetRevitXYZ(), new Vector3(0, 1, 0).GetRevitXYZ());
            Assert.Equal((11, 10, 5), (Math.Round(inRevit.EyePosition.X, 9), Math.Round(inRevit.EyePosition.Y, 9), Math.Round(inRevit.EyePosition.Z, 9)));
            Assert.Equal(-1, inRevit.ForwardDirection.Z);

            // Passing false runs the conversion the other way: the base point is subtracted and
            // the result turned back into metres, which restores the original eye position and up
            // vector.
            ViewOrientation3D back = RevitConverter.ConvertBasePoint(doc, inRevit.EyePosition, inRevit.ForwardDirection, inRevit.UpDirection, false);
            VectorD3 eye = RevitConverter.GetVectorD3(back.EyePosition);
            Assert.Equal((0.3048, -3.048, 1.524), (Math.Round(eye.X, 9), Math.Round(eye.Y, 9), Math.Round(eye.Z, 9)));
            Assert.Equal(new Vector3(0, 1, 0), RevitConverter.GetVector(back.UpDirection));
            // ToFeet and ToMeters are inverses, and 0.3048 m is exactly one foot.
            Assert.Equal(2, RevitConverter.ToMeters(2.0.ToFeet()), 9);
            Assert.Equal(1, 0.3048.ToFeet(), 9);

            // GetRevitColor reads the hex pairs as bytes, so FF, 80 and 00 become 255, 128 and 0.
            Color colour = "#FF8000".GetRevitColor();
            Assert.Equal((255, 128, 0), (colour.Red, colour.Green, colour.Blue));
        }

        /// <summary>
        /// Levels are created as Level and get false as the Category's second argument; every other
        /// element is a plain Element. The 'IfcGUID' parameter is added even when ifcGuid is null,
        /// and doc.Add returns the element whose Id the tests compare.
        /// </summary>
        private static Element AddElement(Document doc, string name, string ifcGuid, BuiltInCategory category)
        {
            Element element = category == BuiltInCategory.OST_Levels ? new Level() : new Element();
            element.Name = name;
            element.Category = new Category(category, category != BuiltInCategory.OST_Levels);
            element.Parameters.Add(new Parameter("IfcGUID", ifcGuid));
            return doc.Add(element);
        }

        /// <summary>
        /// Writes a minimal ISO-10303-21 text whose DATA section holds a single entity line, and
        /// returns the file's full path.
        /// </summary>
        private static string WriteIfc(string dir, string name, string entity)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, new[] { "ISO-10303-21;", "DATA;", entity, "ENDSEC;", "END-ISO-10303-21;" });
            return path;
        }

        /// <summary>
        /// Counts calls to ReconnectProjectRelatedHub; every other member completes at once and
        /// does nothing.
        /// </summary>
        private class FakeSyncService : ISyncService
        {
            public int Reconnects { get; private set; }
            public UserDto CurrentUser { get; set; }
            public ProjectDto CurrentProject { get; set; }
            public CyritorController Controller { get; set; }

            public Task SetCurrentProjectAsync(ProjectDto project) => Task.CompletedTask;
            public Task InitUserAsync() => Task.CompletedTask;
            public void ReconnectProjectRelatedHub() => Reconnects++;
        }
    }
}
