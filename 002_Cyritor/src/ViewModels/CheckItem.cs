/*
 * Check-box rows built from labels, and the checked ids read back from those rows.
 */
using System.Collections.Generic;
using System.Linq;
using Cyritor.Shared.Descriptors;

namespace Cyritor.ViewModels
{
    /// <summary>
    /// A row of a check-box list (statuses, assignees, tags, labels).
    /// </summary>
    public class CheckItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }

        public static List<CheckItem> Create(IEnumerable<LabelDto> labels, ICollection<string> checkedIds)
        {
            // A null checkedIds leaves every item unchecked, and the items keep the order of the
            // labels.
            return labels.Select(l => new CheckItem { Id = l.Id, Name = l.Name, IsChecked = checkedIds?.Contains(l.Id) == true }).ToList();
        }

        public static List<string> CheckedIds(IEnumerable<CheckItem> items)
        {
            // Returns an empty list, never null, when nothing is checked.
            return items.Where(i => i.IsChecked).Select(i => i.Id).ToList();
        }
    }
}
