/*
 * Edits the issue filter; applying it stores it in the page and shows the list again.
 * ODataHelper reads one id of each label, tag and assignee list, so each is picked singly here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Shared;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.Filters;

namespace Cyritor.ViewModels
{
    public class IssueFilterViewModel : BaseViewModel
    {
        private readonly IssuePageViewModel m_parent;

        public IssueFilterSettingsDto Filter { get; private set; }
        public string[] Sources { get; }
        public List<CheckItem> Statuses { get; private set; }
        public IReadOnlyList<LabelDto> Types => m_parent.Types;
        public IReadOnlyList<LabelDto> Priorities => m_parent.Priorities;
        public IReadOnlyList<LabelDto> Tags => m_parent.Tags;
        public IReadOnlyList<LabelDto> Disciplines => m_parent.Disciplines;
        public IReadOnlyList<LabelDto> Buildings => m_parent.Buildings;
        public IReadOnlyList<LabelDto> Floors => m_parent.Floors;
        public IReadOnlyList<CollaboratorDto> Collaborators => m_parent.Collaborators;

        public string TagId
        {
            // Only the first tag id is shown; this is null when no tag filter is set.
            get => Filter.TagIds?.FirstOrDefault();
            // Selecting null clears this part of the filter with a null list instead of storing a
            // list that holds a null entry.
            set => Filter.TagIds = ToList(value);
        }

        public string DisciplineId
        {
            get => Filter.DisciplineMetaDataIds?.FirstOrDefault();
            set => Filter.DisciplineMetaDataIds = ToList(value);
        }

        public string BuildingId
        {
            get => Filter.BuildingMetaDataIds?.FirstOrDefault();
            set => Filter.BuildingMetaDataIds = ToList(value);
        }

        public string FloorId
        {
            get => Filter.FloorMetaDataIds?.FirstOrDefault();
            set => Filter.FloorMetaDataIds = ToList(value);
        }

        public string AssigneeId
        {
            get => Filter.AssignedCollaboratorIds?.FirstOrDefault();
            set => Filter.AssignedCollaboratorIds = ToList(value);
        }

        public ICommand ApplyCommand { get; }
        public ICommand ResetCommand { get; }

        public IssueFilterViewModel(IssueFilterSettingsDto filterData, string queryId, IssuePageViewModel parent, string[] sources)
        {
            m_parent = parent;
            Sources = sources;
            // A null filter starts out empty. A given filter object is edited in place, so the
            // changes reach the page's own filter even before Apply.
            SetFilter(filterData ?? new IssueFilterSettingsDto());

            ApplyCommand = new RelayCommand<object>(Apply);
            // Reset swaps in a new empty filter, which the page receives only on Apply.
            ResetCommand = new RelayCommand<object>(o => SetFilter(new IssueFilterSettingsDto()));
        }

        public void SetStatusValue()
        {
            // The view must call this after the status checks change, because check states are not
            // copied into the filter on their own.
            Filter.StatusIds = CheckItem.CheckedIds(Statuses);
        }

        private void SetFilter(IssueFilterSettingsDto filter)
        {
            Filter = filter;
            // The status rows are rebuilt from the page's statuses and this filter's ids, so they
            // reflect a reset.
            Statuses = CheckItem.Create(m_parent.Statuses, filter.StatusIds);
            // Every binding reads the new filter.
            OnPropertyChanged(null);
        }

        private void Apply(object obj)
        {
            // Hands this filter object to the page and then shows a new list scene under it.
            m_parent.Filter = Filter;
            m_parent.ShowIssueList();
        }

        private static List<string> ToList(string id)
        {
            return id == null ? null : new List<string> { id };
        }
    }
}
