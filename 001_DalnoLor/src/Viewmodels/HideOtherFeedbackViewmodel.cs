/*
 * Backs a WPF view with a sample picture and a detail toggle: the command flips IsExpanded, whose
 * setter refreshes the caption and raises change notices for both properties. The picture path is
 * fixed once, at construction, from the current language.
 */
using System.ComponentModel;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.ViewModels;

namespace DalnoLor.Viewmodels
{
    /// <summary>Shows an image describing a feedback to the user about hiding other elements</summary>
    public class HideOtherFeedbackViewmodel : INotifyPropertyChanged
    {
        private bool m_isExpanded;
        private string m_detailText;

        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand DetailCommand { get; }

        public string SampleImage { get; }


        public string DetailText
        {
            get => m_detailText;
            private set
            {
                m_detailText = value;
                OnPropertyChanged(nameof(DetailText));
            }
        }

        public bool IsExpanded
        {
            get => m_isExpanded;
            set
            {
                m_isExpanded = value;
                // Every change of the flag, including the constructor's initial false, goes
                // through here, so the caption always matches the state.
                SetDetailText();
                OnPropertyChanged(nameof(IsExpanded));
            }
        }


        public HideOtherFeedbackViewmodel()
        {
            DetailCommand = new RelayCommand<object>(OnClickDetail);

            IsExpanded = false;

            // Any language other than English gets the German picture; being set only here, it
            // raises no change notice.
            SampleImage = CyritorViewModel.Language == Cyritor.Models.Language.English
                ? "/DalnoLor;component/Resources/Clash Detective-en.png"
                : "/DalnoLor;component/Resources/Clash Detective-de.png";
        }

        private void OnClickDetail(object obj)
        {
            IsExpanded = !IsExpanded;
        }

        private void SetDetailText()
        {
            // The caption names the next action, HideDetail when expanded and ShowDetail when
            // collapsed; a missing or non-string resource gives null.
            DetailText = IsExpanded
                ? CyritorViewModel.LanguageResource["HideDetail"] as string
                : CyritorViewModel.LanguageResource["ShowDetail"] as string;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
