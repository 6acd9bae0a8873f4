/*
 * Code-behind for the archive page: loads its XAML, merges the shared language resources and binds
 * a new ArchivPageViewModel for the given parent.
 */
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for ArchivPage.xaml
    /// </summary>
    public partial class ArchivPage : Page
    {
        public ArchivPage(ContainerPageViewModel parent)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new ArchivPageViewModel(parent);
        }
    }
}
