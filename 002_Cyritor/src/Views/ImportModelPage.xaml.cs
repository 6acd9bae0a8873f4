/*
 * Code-behind for the model import page: loads the view, merges the language resources and binds a
 * new ImportModelViewModel for the parent.
 */
using System.Windows;
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for ImportModelPage.xaml
    /// </summary>
    public partial class ImportModelPage : Page
    {
        public ImportModelPage(ContainerPageViewModel parent)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new ImportModelViewModel(parent);
        }
    }
}
