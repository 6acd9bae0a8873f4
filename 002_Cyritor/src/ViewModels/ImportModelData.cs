/*
 * Holds one import row for a model file. It records the row's position, the file's identity, the
 * chosen discipline, building and floor labels, and a selected version and creation date alongside
 * their option lists. Every bindable property raises PropertyChanged on set so bound views
 * refresh; the file id, URL and extension are plain properties with no notification. A row is
 * usable only once all three labels are chosen, and rows are compared by label ids to detect the
 * same combination.
 */
using System;
using System.ComponentModel;
using Cyritor.Controller;
using Cyritor.Shared.Descriptors;

using System.Collections.ObjectModel;
using System.Windows;

using Cyritor.Shared;

namespace Cyritor.ViewModels
{
    public class ImportModelData : INotifyPropertyChanged
    {
        private ObservableCollection<int> m_versions;
        private int        m_version;
        /// <summary>
        /// Starts Hidden, so a new row shows no updated marker until something sets it.
        /// </summary>
        private Visibility m_updatedVisibility = Visibility.Hidden;

        private LabelDto m_discipline;
        private LabelDto m_building;
        private LabelDto m_floor;

        /// <summary>
        /// These raise no PropertyChanged, so changes made after binding do not reach the view.
        /// </summary>
        public string  FileId         { get; set; }
        public string  FileUrl        { get; set; }
        public string  FileExtension  { get; set; }

        private int m_index;
        /// <summary>
        /// Set first by the constructor; later changes notify bound views.
        /// </summary>
        public int Index
        {
            get => m_index;
            set
            {
                m_index   = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        public Visibility UpdatedVisibility
        {
            get => m_updatedVisibility;
            set
            {
                m_updatedVisibility = value;
                OnPropertyChanged(nameof(UpdatedVisibility));
            }
        }

        public LabelDto Discipline
        {
            get => m_discipline;
            set
            {
                m_discipline = value;
                OnPropertyChanged(nameof(Discipline));
            }
        }

        public LabelDto Building
        {
            get => m_building;
            set
            {
                m_building = value;
                OnPropertyChanged(nameof(Building));
            }
        }

        public LabelDto Floor
        {
            get => m_floor;
            set
            {
                m_floor = value;
                OnPropertyChanged(nameof(Floor));
            }
        }

        public int Version
        {
            get => m_version;
            set
            {
                m_version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        /// <summary>
        /// The option list and the selected Version are independent; nothing here checks that
        /// Version is one of Versions, and the same holds for CreationDate and CreationDates.
        /// </summary>
        public ObservableCollection<int> Versions
        {
            get => m_versions;
            set
            {
                m_versions = value;
                OnPropertyChanged(nameof(Versions));
            }
        }

        private string m_name;
        public string Name
        {
            get => m_name;
            set
            {
                m_name    = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private bool m_isDisciplineAlone;
        /// <summary>
        /// Each of these three flags is stored and notified on its own, with no logic in this
        /// class.
        /// </summary>
        public bool IsDisciplineAlone
        {
            get => m_isDisciplineAlone;
            set
            {
                m_isDisciplineAlone = value;
                OnPropertyChanged(nameof(IsDisciplineAlone));
            }
        }

        private bool m_isBuildingAlone;
        public bool IsBuildingAlone
        {
            get => m_isBuildingAlone;
            set
            {
                m_isBuildingAlone = value;
                OnPropertyChanged(nameof(IsBuildingAlone));
            }
        }

        private bool m_isFloorAlone;
        public bool IsFloorAlone
        {
            get => m_isFloorAlone;
            set
            {
                m_isFloorAlone = value;
                OnPropertyChanged(nameof(IsFloorAlone));
            }
        }
		
		private DateTime m_creationDate;
        public DateTime CreationDate
        {
            get => m_creationDate;
            set
            {
                m_creationDate = value;
                OnPropertyChanged(nameof(CreationDate));
            }
        }

        private ObservableCollection<DateTime> m_creationDates;
        public ObservableCollection<DateTime> CreationDates
        {
            get => m_creationDates;
            set
            {
                m_creationDates = value;
                OnPropertyChanged(nameof(CreationDates));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only Index is set, so all three labels start null and IsAddable stays false until each
        /// one is chosen.
        /// </summary>
        public ImportModelData(int index)
        {
            Index             = index;
        }

        public bool IsAddable()
        {
            // Any missing label among discipline, building and floor makes the row not addable.
            if (Discipline == null || Building == null || Floor == null)
            {
                return false;
            }

            return true;
        }

        public bool IsSameKind(string disciplineId, string buildingId, string floorId)
        {
            // An incomplete row returns false before any Id is read, so a row missing a label
            // never matches.
            if (!IsAddable())
            {
                return false;
            }

            // Ids compare case-insensitively with invariant culture, so a Discipline.Id of "AbC"
            // matches "abc"; all three ids must match for true.
            return Discipline.Id.Equals(disciplineId, StringComparison.InvariantCultureIgnoreCase)
                && Building.Id.Equals(buildingId, StringComparison.InvariantCultureIgnoreCase)
                && Floor.Id.Equals(floorId, StringComparison.InvariantCultureIgnoreCase);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
