// Stand-in for the Revit IFC exporter's configurations (BIM.IFC.Export.UI) used by the CyritorRevit add-in; in memory.
using System.Collections.Generic;

namespace BIM.IFC.Export.UI;

public enum LinkedFileExportAs { DontExport, ExportAsSeparate, ExportSameProject }

public class IFCExportConfiguration
{
    public string Name { get; set; }
    public LinkedFileExportAs ExportLinkedFiles { get; set; }

    public static IFCExportConfiguration GetInSession() => new() { Name = "<In-Session Setup>" };
}

public class IFCExportConfigurationsMap : Dictionary<string, IFCExportConfiguration>
{
    public void AddOrReplace(IFCExportConfiguration configuration) => this[configuration.Name] = configuration;

    // The stand-in's documents hold no saved configurations.
    public void AddSavedConfigurations() { }

    public void AddBuiltInConfigurations()
    {
        foreach (string name in new[] { "IFC2x3 Coordination View 2.0", "IFC4 Reference View", "IFC4 Design Transfer View" })
            AddOrReplace(new IFCExportConfiguration { Name = name });
    }
}
