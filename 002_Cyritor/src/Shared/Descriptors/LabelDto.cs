/*
 * A label's id and name, and the kinds of label used in label queries.
 */
namespace Cyritor.Shared.Descriptors
{
    public class LabelDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public enum LabelType { Discipline, Building, Floor, Tag, IssueStatus, IssueType, IssuePriority }
}
