/*
 * Issue page root: loads its XAML and the shared language resources, then binds an
 * IssuePageViewModel created from the top-level CyritorViewModel.
 */
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    public partial class IssuePage : Page
    {
        public IssuePage(CyritorViewModel parent)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new IssuePageViewModel(parent);
        }
    }
}
