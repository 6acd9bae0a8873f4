/*
 * Dialog for naming a new property during import, bound to a NewPropertyViewModel that wraps the
 * given ImportProcessResult.
 */
using System.Windows;
using Cyritor.Models;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for NewPropertyWnd.xaml
    /// </summary>
    public partial class NewPropertyWnd : Window
    {
        public NewPropertyWnd(ImportProcessResult process)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new NewPropertyViewModel(process);
        }

        /// <summary>
        /// Copies the entered name into the shared process object before setting DialogResult, so
        /// the caller reads the result from that object after the dialog closes.
        /// </summary>
        private void OnCreate(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as NewPropertyViewModel;
            vm.Process.NewPropertyName = vm.NewProperty;
            DialogResult = true;
        }
    }
}
