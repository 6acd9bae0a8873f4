/*
 * Code-behind for the Revit export page: loads the view, merges the language resources and binds a
 * new ExportRvtViewModel for the parent.
 */
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for ExportRvtPage.xaml
    /// </summary>
    public partial class ExportRvtPage : Page
    {
        public ExportRvtPage(ContainerPageViewModel parent)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new ExportRvtViewModel(parent);
        }
    }
}
