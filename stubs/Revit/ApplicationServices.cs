// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices) used by the CyritorRevit add-in; in memory, no rendering.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices;

public enum LanguageType { English_USA, German, French }

public class ControlledApplication
{
    public LanguageType Language { get; set; }
}

public class Application
{
    public string VersionName => "Revit stand-in";

    public Document OpenDocumentFile(string modelPath) => Document.Open(modelPath, modelPath);

    public Document OpenIFCDocument(string fileName) => Document.Open(fileName, string.Empty);
}
