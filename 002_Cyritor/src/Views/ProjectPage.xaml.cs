/*
 * Project list page bound to a ProjectListViewModel created from the parent view model; unloading
 * the page disposes that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    public partial class ProjectPage : Page
    {
        public ProjectPage(CyritorViewModel parent)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            
            DataContext = new ProjectListViewModel(parent);

            // The view model is released when the page leaves the visual tree.
            this.Unloaded += OnDispose;
        }

        private void OnDispose(object sender, RoutedEventArgs e)
        {
            (DataContext as ProjectListViewModel).Dispose();
        }
    }
}
