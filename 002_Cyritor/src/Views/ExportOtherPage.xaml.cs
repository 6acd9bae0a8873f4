/*
 * Code-behind for the other-files export page: loads the view, merges the language resources and
 * binds a new ExportOtherViewModel. OnDispose disposes it.
 */
using System.Windows;
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for ExportOtherPage.xaml
    /// </summary>
    public partial class ExportOtherPage : Page
    {
        public ExportOtherPage(ContainerPageViewModel parent)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new ExportOtherViewModel(parent);
        }

        /// <summary>
        /// Routed event handler that expects DataContext to still be the ExportOtherViewModel
        /// assigned in the constructor.
        /// </summary>
        private void OnDispose(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ExportOtherViewModel;
            vm.Dispose();
        }
    }
}
