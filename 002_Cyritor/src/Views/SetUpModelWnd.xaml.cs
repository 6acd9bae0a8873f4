/*
 * Model setup dialog bound to a SetupModelWndViewModel built on the parent export view model.
 */
using System.Windows;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for SetUpModelWnd.xaml
    /// </summary>
    public partial class SetUpModelWnd : Window
    {
        public SetUpModelWnd(ExportModelViewModel parent)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new SetupModelWndViewModel(parent);
        }

        /// <summary>
        /// Setting DialogResult to true closes a dialog opened with ShowDialog and reports
        /// completion; the settings themselves stay in the bound view model.
        /// </summary>
        private void OnFinish(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
