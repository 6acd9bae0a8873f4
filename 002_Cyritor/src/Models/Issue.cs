/*
 * Holds an issue exchanged as JSON with the server. IssueId maps to the JSON field "id". The list
 * properties start as empty lists. Nullable dates allow due and starting dates to be absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyritor.Models
{
    /// <summary>
    /// An issue as the server stores it; label, status, type, priority, tag and collaborator
    /// values are ids.
    /// </summary>
    public class Issue
    {
        /// <summary>
        /// This property is written and read under the JSON name "id" rather than a name derived
        /// from the property.
        /// </summary>
        [JsonProperty("id")]
        public string IssueId { get; set; }
        public string ProjectId { get; set; }
        public int IssueNumber { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string IssueStatus { get; set; }
        public string IssueType { get; set; }
        public string IssuePriority { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// These two dates are not nullable, so a missing value deserializes to DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public DateTime EditDate { get; set; }
        /// <summary>
        /// These two dates may be absent. They are null when the issue has none.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public DateTime? StartingDate { get; set; }
        public string CreateAuthorId { get; set; }
        public string EditAuthorId { get; set; }
        /// <summary>
        /// Each list starts empty, so a new Issue serializes as an empty array unless a list is set
        /// to null. A JSON null from the server also sets it to null.
        /// </summary>
        public List<string> AssignedCollaboratorIds { get; set; } = new List<string>();
        public List<string> Tags { get; set; } = new List<string>();
        public List<string> Disciplines { get; set; } = new List<string>();
        public List<string> Buildings { get; set; } = new List<string>();
        public List<string> Floors { get; set; } = new List<string>();
        /// <summary>
        /// Components compare by IfcGuid, so Contains and Distinct on this list treat two entries
        /// with the same IfcGuid as one.
        /// </summary>
        public List<Component> Components { get; set; } = new List<Component>();
        public List<Viewpoint> Viewpoints { get; set; } = new List<Viewpoint>();
    }
}
