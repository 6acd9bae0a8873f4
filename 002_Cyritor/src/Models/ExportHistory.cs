/*
 * Two plain data holders: an export's name, version and time, and a document's id, name, version
 * number and creation time.
 */
using System;

namespace Cyritor.Models
{
    public class ExportHistory
    {
        public string Name { get; set; }
        public int Version { get; set; }
        public DateTime ExportedDate { get; set; }
    }

    public class DocData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int VersionNumber { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
