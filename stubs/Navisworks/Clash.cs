// Stand-in for the Navisworks .NET API (Autodesk.Navisworks.Api.*) used by the DalnoLor plug-in; in memory, no rendering.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Autodesk.Navisworks.Api.Clash
{
    public static class DocumentExtensions
    {
        private static readonly ConditionalWeakTable<Document, DocumentClash> s_clashes = new ConditionalWeakTable<Document, DocumentClash>();

        public static DocumentClash GetClash(this Document document) => s_clashes.GetOrCreateValue(document);
    }

    public class DocumentClash
    {
        public DocumentClashTests TestsData { get; } = new DocumentClashTests();
    }

    /// <summary>The tests are filled by the host; nothing runs them here.</summary>
    public class DocumentClashTests
    {
        public List<SavedItem> Tests { get; } = new List<SavedItem>();
    }

    public enum ClashResultStatus { New, Active, Reviewed, Approved, Resolved }

    public class ClashTest : GroupItem
    {
    }

    public class ClashResultGroup : GroupItem
    {
        public ClashResultStatus Status { get; set; }

        public string Description { get; set; }
    }

    public class ClashResult : SavedItem
    {
        public ClashResultStatus Status { get; set; }

        public string Description { get; set; }

        public ModelItem Item1 { get; set; }

        public ModelItem Item2 { get; set; }
    }
}
