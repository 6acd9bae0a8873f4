/*
 * Describes one model file version with its discipline, building and floor keys, and a revision
 * that points to the file it changed.
 */
using System;

namespace Cyritor.Shared
{
    public class ModelFilePreviewDto
    {
        public string Name { get; set; }
        public string FileId { get; set; }
        public string FileUrl { get; set; }
        public string FileName { get; set; }
        public DateTime CreationDate { get; set; }
        public int VersionNumber { get; set; }
        public string Discipline { get; set; }
        public string Building { get; set; }
        public string Floor { get; set; }

        /// <summary>
        /// All three keys must match, ignoring case under invariant culture; two nulls count as
        /// equal, so a file with no floor matches only a null floorId.
        /// </summary>
        public bool IsSameKind(string disciplineId, string buildingId, string floorId)
        {
            return string.Equals(Discipline, disciplineId, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(Building, buildingId, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(Floor, floorId, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    public class RevisionDto
    {
        public ModelFilePreviewDto ChangedFile { get; set; }
    }
}
