/*
 * Login page that loads its XAML and the shared language resources, then binds a LoginViewModel
 * created from the parent view model.
 */
using System.Windows.Controls;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    public partial class LoginPage : Page
    {
        public LoginPage(CyritorViewModel parentViewModel)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new LoginViewModel(parentViewModel);
        }

    }
}
