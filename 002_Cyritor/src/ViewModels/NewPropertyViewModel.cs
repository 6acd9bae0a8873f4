/*
 * Holds the name for a new property during an import, starting from the name the import result
 * proposes; every edit of NewProperty raises a change notice so bound views refresh.
 */
using Cyritor.Models;

namespace Cyritor.ViewModels
{
    public class NewPropertyViewModel : BaseViewModel
    {
        private string m_newProperty;

        public NewPropertyViewModel(ImportProcessResult process)
        {
            Process = process;
            NewProperty = process.NewPropertyName;
        }

        public ImportProcessResult Process { get; }

        public string NewProperty
        {
            get => m_newProperty;
            set
            {
                m_newProperty = value;
                OnPropertyChanged(nameof(NewProperty));
            }
        }
    }
}
