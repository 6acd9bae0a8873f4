/*
 * Code-behind for the IFC export page: loads the view, merges the language resources and binds a
 * new ExportModelViewModel. OnDispose disposes that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for ExportModelPage.xaml
    /// </summary>
    public partial class ExportModelPage : Page
    {
        public ExportModelPage(ContainerPageViewModel parent)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new ExportModelViewModel(parent);
        }

        /// <summary>
        /// Routed event handler that expects DataContext to still be the ExportModelViewModel
        /// assigned in the constructor.
        /// </summary>
        private void OnDispose(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ExportModelViewModel;
            vm.Dispose();
        }
    }
}
