/*
 * Data shapes for filters. IssueFilterSettingsDto holds optional date bounds and id lists over
 * issue fields. DocumentVersionFilteringSettingsDto holds a single document query string. Neither
 * class has logic.
 */
using System;
using System.Collections.Generic;

namespace Cyritor.Shared.Filters
{
    public class IssueFilterSettingsDto
    {
        /// <summary>
        /// Each date is stored as an After and Before pair. Both are nullable, so any bound can be
        /// left unset.
        /// </summary>
        public DateTime? CreationDateAfter { get; set; }
        public DateTime? CreationDateBefore { get; set; }
        public DateTime? DueDateAfter { get; set; }
        public DateTime? DueDateBefore { get; set; }
        public DateTime? StartDateAfter { get; set; }
        public DateTime? StartDateBefore { get; set; }
        public DateTime? EditDateAfter { get; set; }
        public DateTime? EditDateBefore { get; set; }
        /// <summary>
        /// Multi-valued criteria are lists of ids, while single-valued ones such as PriorityId and
        /// TypeId are single strings.
        /// </summary>
        public List<string> StatusIds { get; set; }
        public string PriorityId { get; set; }
        public string Source { get; set; }
        public string TypeId { get; set; }
        public List<string> BuildingMetaDataIds { get; set; }
        public List<string> FloorMetaDataIds { get; set; }
        public List<string> DisciplineMetaDataIds { get; set; }
        public string WorkPhaseId { get; set; }
        public List<string> TagIds { get; set; }
        public List<string> AssignedCollaboratorIds { get; set; }
        public string ReviewerId { get; set; }
        public string CreateAuthorId { get; set; }
        public string EditAuthorId { get; set; }
        /// <summary>
        /// Ids holds issue ids.
        /// </summary>
        public List<string> Ids { get; set; }
    }

    public class DocumentVersionFilteringSettingsDto
    {
        /// <summary>
        /// CyritorController.GetDocumentVersionDtosAsync posts an instance of this class as the
        /// JSON body.
        /// </summary>
        public string DocumentQuery { get; set; }
    }
}
