// Does Revit's part and no more: starts the Cyritor add-in, opens a document (an IFC file if one is given)
// and shows the Cyritor pane.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Cyritor.Revit.Entry;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var uiApp = new UIApplication(new Application());
            UIApplication.Current = uiApp;
            var controlled = new UIControlledApplication(uiApp);
            controlled.ControlledApplication.Language = LanguageType.English_USA;

            IExternalApplication addIn = new AppMain();
            addIn.OnStartup(controlled);

            Document doc = args.Length > 0 ? uiApp.Application.OpenIFCDocument(args[0]) : new Document("Model");
            uiApp.ActiveUIDocument = new UIDocument(doc);
            controlled.GetDockablePane(AppMain.PaneId).Show();
            Console.WriteLine($"Cyritor pane shown for {doc.Title}.");
        }
    }
}
