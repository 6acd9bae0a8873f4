/*
 * Loads the container page's XAML, merges the shared language resources and binds a
 * ContainerPageViewModel built from the parent view model and project.
 */
using System.Windows.Controls;
using Cyritor.ViewModels;
using Cyritor.Shared;

namespace Cyritor.Views
{
    public partial class ContainerPage : Page
    {
        public ContainerPage(CyritorViewModel parent, ProjectDto project)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new ContainerPageViewModel(parent, project);
        }
    }
}
