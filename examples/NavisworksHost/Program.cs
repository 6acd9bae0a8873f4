// Does Navisworks' part for the DalnoLor plug-in, through the Navisworks stand-in: loads the plug-ins,
// opens a document with the IFC files named on the command line, and opens the Cyritor pane
// through the ribbon command.
using System;
using System.IO;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;

namespace NavisworksHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Plugins.AddPluginAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", "DalnoLor", "DalnoLor.dll"));

            var document = new Document();
            Application.SetActiveDocument(document);
            if (args.Length > 0)
            {
                document.TryAppendFiles(args);
            }

            var command = (CommandHandlerPlugin)Application.Plugins.FindPlugin("DalnoLor.Cyritor").LoadPlugin();
            command.ExecuteCommand("ID_CyritorBtn");

            // The pane's window is the main window: closing it ends the program.
            System.Windows.Forms.Application.Run(System.Windows.Forms.Application.OpenForms[0]);
        }
    }
}
