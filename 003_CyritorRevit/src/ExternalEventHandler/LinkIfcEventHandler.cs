/*
 * Converts a list of IFC files to Revit models and links them together. The first file is
 * converted if needed, opened and made the active host document, and is then removed from the
 * list. Each remaining file is converted to its own .rvt cache and linked into the host inside one
 * transaction, and the sync service reconnects afterwards. IfcFiles and SyncService must be set
 * before Execute runs, and Execute consumes the first entry of IfcFiles.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using Cyritor.Interface;
using Cyritor.Shared.Classes;

namespace Cyritor.Revit.ExternalEventHandler
{
    public class LinkIfcEventHandler : IExternalEventHandler
    {
        public List<string> IfcFiles { get; set; }

        public ISyncService SyncService { get; set; } 
        public void Execute(UIApplication app)
        {
            // The first entry becomes the host: main=true swaps the extension, so "C:\p\a.ifc"
            // becomes "C:\p\a.rvt", and that model is opened and activated. An empty list throws
            // here.
            OpenIfcRvtFile(IfcFiles[0], app, true);
            // Removing the host entry means the loop below only links the other files.
            IfcFiles.RemoveAt(0);
            var doc = app.ActiveUIDocument.Document;
            if (doc == null)
                return;

            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Link ifc file");
                try
                {
                    // Each file has its own try, so a file that fails is logged and skipped while
                    // the others are still linked in the same transaction.
                    IfcFiles.ForEach(f => {
                        try
                        {
                            var rvtFile = OpenIfcRvtFile(f, app);
                            LinkIfcFile(f, rvtFile, doc);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message);
                        }

                    });
                    transaction.Commit();
                    // Reconnection only happens after a successful commit.
                    SyncService.ReconnectProjectRelatedHub();
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    // A rollback is attempted only while the transaction is still open. If the
                    // exception came from ReconnectProjectRelatedHub, the commit has already
                    // happened.
                    if (transaction.GetStatus() == TransactionStatus.Started)
                        transaction.RollBack();
                }
            }
        }

        private void LinkIfcFile(string ifcFile, string rvtFile, Document doc)
        {
            RevitLinkOptions revitLinkOptions = new RevitLinkOptions(true);
            LinkLoadResult loadResult = RevitLinkType.CreateFromIFC(doc, ifcFile, rvtFile, true, revitLinkOptions);
            // Places one instance of the newly created link type into the host.
            RevitLinkInstance.Create(doc, loadResult.ElementId);
        }

        private string OpenIfcRvtFile(string path, UIApplication app, bool main = false)
        {
            // Linked files keep their extension and gain ".rvt" ("b.ifc" becomes "b.ifc.rvt"), so
            // they never share a cache path with the host's "b.rvt".
            string modelPath = GetIfcRvtFilePath(path, main);
            // An existing converted file is reused, so the IFC is only converted the first time.
            if (!File.Exists(modelPath))
            {
                try
                {
                    Document document = app.Application.OpenIFCDocument(path);
                    document.SaveAs(modelPath);
                    document.Close(false);
                }
                catch (Exception ex)
                {
                    // After a failed conversion the path is still returned, even though nothing
                    // was saved there.
                    Log.Error(ex.Message);
                }
            }
            if (main)
                app.OpenAndActivateDocument(modelPath);
            return modelPath;
        }

        private string GetIfcRvtFilePath(string modelPath, bool main = false)
        {
            if (!main)
                return modelPath + ".rvt";
            return Path.ChangeExtension(modelPath, ".rvt");
        }

        public string GetName()
        {
            return "Link the IFC files";
        }
    }
}
